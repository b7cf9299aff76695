// Stand-in for UnityEngine's TerrainCollider: raycasts march over the TerrainData height field and refine.
namespace UnityEngine
{
	/// <summary>
	/// Finds where the ray first passes from above the height field to on or below it, by stepping
	/// along it and then bisecting, and takes the normal from height differences around that point.
	/// </summary>
	public sealed class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }

		internal override bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			TerrainData data = terrainData;
			Vector3 size = data.size, o = ray.origin - transform.position, d = ray.direction;
			if (!Bounds.raycastBox(o, d, Vector3.zero, size, out float enter, out float exit, out _))
				return false;
			exit = System.Math.Min(exit, maxDistance);
			enter = System.Math.Max(enter, 0f);
			if (enter > exit)
				return false;
			// Steps of half a heightmap cell along the ground, so a crossing is not stepped over.
			float cell = System.Math.Min(size.x, size.z) / System.Math.Max(data.heightmapResolution - 1, 1);
			float horizontal = (float)System.Math.Sqrt(d.x * d.x + d.z * d.z);
			float step = horizontal > 1e-6f ? 0.5f * cell / horizontal : exit - enter;
			float before = enter, above = heightAbove(o, d, enter);
			while (before < exit)
			{
				float after = System.Math.Min(before + System.Math.Max(step, 1e-4f), exit), next = heightAbove(o, d, after);
				if (above > 0f && next <= 0f)
				{
					for (int i = 0; i < 24; i++)
					{
						float middle = (before + after) * 0.5f;
						if (heightAbove(o, d, middle) > 0f)
							before = middle;
						else
							after = middle;
					}
					Vector3 p = o + d * after;
					float e = cell * 0.5f;
					Vector3 normal = new Vector3(data.interpolateHeight(p.x - e, p.z) - data.interpolateHeight(p.x + e, p.z), 2f * e,
						data.interpolateHeight(p.x, p.z - e) - data.interpolateHeight(p.x, p.z + e));
					return makeHit(ray, after, normal, out hit);
				}
				before = after;
				above = next;
			}
			return false;
		}

		float heightAbove(Vector3 o, Vector3 d, float t)
		{
			Vector3 p = o + d * t;
			return p.y - terrainData.interpolateHeight(p.x, p.z);
		}
	}
}
