/*
 * Models one shoreline stretch bounded by two Hermite splines. It tracks fish and mud amounts,
 * both kept within 0 to 1 and stored in a small nested state that is serialized compactly. The
 * bank's position is the midpoint of the two spline centers. Distance, normal and tangent queries
 * are read from the splines. The selection mesh is a set of flat strips drawn just above water
 * along each spline, plus two end strips that close the outline. isModified reports banks below
 * full so that only those need saving.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class Bank : SelfSerializable
	{
		const float SelectionLineWidth = 0.25f;

		/// <summary>
		/// Only this nested state is written by serialize and read by deserialize; the splines,
		/// position and lake center are not.
		/// </summary>
		class SaveState
		{
			public int Index;
			public float FishAmount;
			public float MudAmount;
		}
		SaveState mSaveState = new SaveState();

		public HermiteSpline mSpline1;
		public HermiteSpline mSpline2;
		public Vector3 mPosition;
		public Vector3? mLakeCenter;

		public Bank() {}

		/// <summary>
		/// A new bank starts full. Its position averages the two spline points at parameter 0.5.
		/// </summary>
		public Bank(int index, HermiteSpline spline1, HermiteSpline spline2, Vector3? lakeCenter)
		{
			mSaveState.FishAmount = 1f;
			mSaveState.MudAmount = 1f;

			mSaveState.Index = index;

			mSpline1 = spline1;
			mSpline2 = spline2;
			mLakeCenter = lakeCenter;
			mPosition = (mSpline1.calculatePosition(0.5f) + mSpline2.calculatePosition(0.5f)) * 0.5f;
		}

		/// <summary>
		/// Copies only the fish and mud amounts from the other bank, not its index or geometry.
		/// </summary>
		public void initState(Bank bank)
		{
			mSaveState.FishAmount = bank.mSaveState.FishAmount;
			mSaveState.MudAmount = bank.mSaveState.MudAmount;
		}

		public float getFishAmount()
		{
			return mSaveState.FishAmount;
		}

		public float getMudAmount()
		{
			return mSaveState.MudAmount;
		}

		/// <summary>
		/// Clamps at 0, e.g. 0.2 minus 0.5 leaves 0 rather than -0.3.
		/// </summary>
		public void decreaseFishAMount(float amount)
		{
			mSaveState.FishAmount -= amount;
			if(mSaveState.FishAmount < 0f)
			{
				mSaveState.FishAmount = 0f;
			}
		}

		/// <summary>
		/// Clamps at 1, so repeated refills cannot overfill.
		/// </summary>
		public void increaseFishAmount(float amount)
		{
			mSaveState.FishAmount += amount;
			if(mSaveState.FishAmount > 1f)
			{
				mSaveState.FishAmount = 1f;
			}
		}

		public void decreaseMudAMount(float amount)
		{
			mSaveState.MudAmount -= amount;
			if(mSaveState.MudAmount < 0f)
			{
				mSaveState.MudAmount = 0f;
			}
		}

		public void increaseMudAmount(float amount)
		{
			mSaveState.MudAmount += amount;
			if(mSaveState.MudAmount > 1f)
			{
				mSaveState.MudAmount = 1f;
			}
		}

		public int getIndex()
		{
			return mSaveState.Index;
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serializeCondensed(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserializeCondensed(mSaveState, deserializerState);
		}

		/// <summary>
		/// True once either amount drops below 1. A full bank matches its freshly built state and
		/// needs no saving.
		/// </summary>
		public bool isModified()
		{
			return mSaveState.MudAmount < 1f ||
				mSaveState.FishAmount < 1f;

		}

		/// <summary>
		/// Two splines of 50 points each give 200 vertices and 588 indices; the two end strips add
		/// 8 vertices and 12 indices. The list capacities are only initial sizes.
		/// </summary>
		public Mesh createSelectionMesh()
		{
			int pointCount = 50;

			Mesh objectMesh = new Mesh();
			List<Vector3> vertices = new List<Vector3>(pointCount * 4);
			List<int> indices = new List<int>(pointCount * 12 + 6);

			addData(mSpline1, vertices, indices);
			addData(mSpline2, vertices, indices);

			// These strips join the start points and then the end points of both splines, closing
			// the outline into a loop.
			addSegment(mSpline1.calculatePosition(0), mSpline2.calculatePosition(0), vertices, indices);
			addSegment(mSpline1.calculatePosition(1), mSpline2.calculatePosition(1), vertices, indices);

			objectMesh.vertices = vertices.ToArray();
			objectMesh.triangles = indices.ToArray();

			return objectMesh;
		}

		/// <summary>
		/// Builds one quad 2 × SelectionLineWidth wide around the line from point1 to point2. Its
		/// side offset is horizontal because right is perpendicular to world up.
		/// </summary>
		void addSegment(Vector3 point1, Vector3 point2, List<Vector3> vertices, List<int> indices)
		{
			// The quad is placed 0.1 above the water height so it sits flat on the water surface.
			float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 0.1f;

			int baseIndex = vertices.Count;

			Vector3 forward = (point2 - point1).normalized;
			Vector3 right = Vector3.Cross(Constants.Vector3Up, forward).normalized;
			
			Vector3 point1Left = point1 - right * SelectionLineWidth;
			Vector3 point1Right = point1 + right * SelectionLineWidth;

			Vector3 point2Left = point2 - right * SelectionLineWidth;
			Vector3 point2Right = point2 + right * SelectionLineWidth;

			point1Left.y = waterHeight;
			point1Right.y = waterHeight;
			point2Left.y = waterHeight;
			point2Right.y = waterHeight;

			vertices.Add(point1Left);
			vertices.Add(point1Right);
			vertices.Add(point2Left);
			vertices.Add(point2Right);

			// Two triangles, (1,0,2) and (1,2,3), cover the quad formed by the four new vertices.
			indices.Add(baseIndex + 1);
			indices.Add(baseIndex + 0);
			indices.Add(baseIndex + 2);

			indices.Add(baseIndex + 1);
			indices.Add(baseIndex + 2);
			indices.Add(baseIndex + 3);
		}

		/// <summary>
		/// Samples 50 points at parameter i/49, covering 0 to 1 inclusive, and emits a left/right
		/// vertex pair at each one.
		/// </summary>
		void addData(HermiteSpline spline, List<Vector3> vertices, List<int> indices)
		{
			float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 0.1f;
			int pointCount = 50;

			int baseIndex = vertices.Count;

			Vector3 forward = Vector3.zero;
			Vector3 right = Vector3.zero;
			for(int i = 0; i < pointCount; ++i)
			{
				float percent = i / ((float)pointCount - 1);
				Vector3 baseLinePoint = spline.calculatePosition(percent);

				// The direction at each point uses the tangent at the next sample. The last point
				// has no next sample, so it reuses the previous direction.
				if(i < pointCount - 1)
				{
					float nextPercent = (i+1) / ((float)pointCount - 1);
					forward = spline.calculateTangent(nextPercent).normalized;
					right = Vector3.Cross(forward, Vector3.up);
				}

				Vector3 linePoint1 = baseLinePoint + right * SelectionLineWidth;
				Vector3 linePoint2 = baseLinePoint - right * SelectionLineWidth;

				linePoint1.y = waterHeight;
				linePoint2.y = waterHeight;

				vertices.Add(linePoint1);
				vertices.Add(linePoint2);
			}

			// The 50 pairs give 49 quads. i steps by 2 up to 96, so the last quad reaches vertex
			// 99.
			int indexCount = (pointCount * 2) - 2;
			for(int i = 0; i < indexCount; i += 2)
			{
				indices.Add(baseIndex + i + 1);
				indices.Add(baseIndex + i + 0);
				indices.Add(baseIndex + i + 2);

				indices.Add(baseIndex + i + 1);
				indices.Add(baseIndex + i + 2);
				indices.Add(baseIndex + i + 3);
			}
		}

		public GameObject createSelectionObject()
		{
			return createSelectionObject(GuiSettings.Instance.SelectionOutlineColor, "Selection Object");
		}

		/// <summary>
		/// Reading renderer.material gives the renderer its own material instance. That instance
		/// and the mesh are handed to CleanupBehaviour along with the object.
		/// </summary>
		public GameObject createSelectionObject(Color color, string name = "Selection Object")
		{
			Mesh mesh = createSelectionMesh();

			GameObject obj = new GameObject();
			obj.name = name;
			
			MeshFilter filter = obj.AddComponent<MeshFilter>();
			filter.mesh = mesh;

			MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
			renderer.material = GlobalResources.getMaterial(GlobalMaterial.SelectionCircle);
			renderer.material.color = color;

			CleanupBehaviour cleanup = obj.AddComponent<CleanupBehaviour>();
			cleanup.addMaterial(renderer.material);
			cleanup.addMesh(mesh);

			return obj;
		}

		public bool validate()
		{
			return true;
		}

		public Vector3 getPosition()
		{
			return mPosition;
		}

		/// <summary>
		/// Projects refPosition onto the chord of spline1 to get a clamped parameter. It then takes
		/// the horizontal perpendicular of the tangent at that parameter and flips it to point
		/// toward the lake center, or toward the bank position when there is no lake center.
		/// </summary>
		public Vector3 getNormal(Vector3 refPosition)
		{
			float dist = Vector3.Distance(mSpline1.getPoint2(), mSpline1.getPoint1());
			// E.g. a chord of length 10 with a projection of 4 gives 0.4. Projections past either
			// end clamp to 0 or 1.
			float percent = Mathf.Clamp01(Vector3.Dot((mSpline1.getPoint2() - mSpline1.getPoint1()).normalized, refPosition - mSpline1.getPoint1()) / dist);
			Vector3 normal = Vector3.Cross(mSpline1.calculateTangent(percent), Constants.Vector3Up);

			Vector3 dirToCenter = mLakeCenter != null ? (mLakeCenter.Value - refPosition).normalized : (mPosition - refPosition).normalized;

			if(Vector3.Dot(dirToCenter, normal) < 0)
				normal = -normal;

			return normal;
		}

		public Vector3 getTangent()
		{
            return (mSpline1.calculateTangent(0.5f) + mSpline2.calculateTangent(0.5f)).normalized;
		}

		/// <summary>
		/// An approximation: the nearest of six samples (start, middle and end of each spline).
		/// Squared distances are compared, and a single square root is taken at the end.
		/// </summary>
		public float calculateDistance(Vector3 position)
		{
			float dist = (position - mSpline1.calculatePosition(0)).sqrMagnitude;

			dist = Mathf.Min(dist, (position - mSpline1.calculatePosition(0.5f)).sqrMagnitude);
			dist = Mathf.Min(dist, (position - mSpline1.calculatePosition(1)).sqrMagnitude);

			dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(0)).sqrMagnitude);
			dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(0.5f)).sqrMagnitude);
			dist = Mathf.Min(dist, (position - mSpline2.calculatePosition(1)).sqrMagnitude);

			return Mathf.Sqrt(dist);
		}
	}
}
