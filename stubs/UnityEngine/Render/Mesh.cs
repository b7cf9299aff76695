// Stand-ins for UnityEngine's Mesh and MeshFilter: vertex, normal and per-submesh triangle arrays with their bounds.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
		int[][] mSubMeshes = { new int[0] };

		public Bounds bounds { get; set; }
		public Vector3[] vertices { get => (Vector3[])mVertices.Clone(); set => mVertices = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])mNormals.Clone(); set => mNormals = (Vector3[])value.Clone(); }
		/// <summary>
		/// Write-only here, while Unity's triangles can be read too.
		/// </summary>
		public int[] triangles { set { mSubMeshes = new[] { (int[])value.Clone() }; RecalculateBounds(); } }
		public int subMeshCount
		{
			get => mSubMeshes.Length;
			set { int[][] subMeshes = new int[value][]; for (int i = 0; i < value; i++) subMeshes[i] = i < mSubMeshes.Length ? mSubMeshes[i] : new int[0]; mSubMeshes = subMeshes; }
		}

		public int[] GetTriangles(int submesh) => (int[])mSubMeshes[submesh].Clone();
		public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(mSubMeshes[submesh]); }
		public void SetTriangles(int[] triangles, int submesh)
		{
			int[][] subMeshes = (int[][])mSubMeshes.Clone();
			subMeshes[submesh] = (int[])triangles.Clone();
			mSubMeshes = subMeshes;
			RecalculateBounds();
		}
		public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }

		public void RecalculateBounds() { bounds = mVertices.Length == 0 ? new Bounds() : Bounds.enclose(mVertices); }

		internal Mesh copy() => new Mesh { name = name, bounds = bounds, mVertices = mVertices, mNormals = mNormals, mSubMeshes = mSubMeshes };
	}

	public class MeshFilter : Component
	{
		Mesh mMesh;
		bool mOwnMesh;

		public Mesh sharedMesh { get => mMesh; set { mMesh = value; mOwnMesh = false; } }
		// As in Unity, reading mesh gives this filter its own copy of a shared mesh.
		public Mesh mesh
		{
			// With no mesh set this gives null, whereas Unity makes and assigns a new empty mesh.
			get { if (!mOwnMesh && mMesh != null) { mMesh = mMesh.copy(); mOwnMesh = true; } return mMesh; }
			set { mMesh = value; mOwnMesh = true; }
		}

		internal override Object memberwiseCopy()
		{
			MeshFilter copy = (MeshFilter)base.memberwiseCopy();
			copy.mOwnMesh = false;
			return copy;
		}
	}
}
