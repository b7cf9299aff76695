// Stand-in for UnityEngine's Bounds (the Unity engine is the host and is not rebuilt).
namespace UnityEngine
{
	public struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 center { get; set; }
		public Vector3 extents { get; set; }
		public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }

		public bool Contains(Vector3 p)
		{
			Vector3 d = p - center, e = extents;
			return d.x >= -e.x && d.x <= e.x && d.y >= -e.y && d.y <= e.y && d.z >= -e.z && d.z <= e.z;
		}

		public bool Intersects(Bounds o)
		{
			Vector3 d = o.center - center, e = o.extents + extents;
			return d.x <= e.x && d.x >= -e.x && d.y <= e.y && d.y >= -e.y && d.z <= e.z && d.z >= -e.z;
		}

		public bool IntersectRay(Ray ray) => IntersectRay(ray, out float distance);

		// The distance is where the ray enters (negative when it starts inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			if (raycastBox(ray.origin - center, ray.direction, -extents, extents, out distance, out float far, out _) && far >= 0f)
				return true;
			distance = 0f;
			return false;
		}

		// Slab test of a ray (origin o, direction d) against the box min..max: entry and exit parameters, and the
		// entry face as a signed axis (±1..3). Colliders pass a local-space ray, whose parameter is the world distance.
		internal static bool raycastBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out float exit, out int axis)
		{
			enter = float.NegativeInfinity;
			exit = float.PositiveInfinity;
			axis = 0;
			for (int i = 0; i < 3; i++)
			{
				float origin = i == 0 ? o.x : i == 1 ? o.y : o.z, direction = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float low = i == 0 ? min.x : i == 1 ? min.y : min.z, high = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if (direction == 0f)
				{
					if (origin < low || origin > high)
						return false;
					continue;
				}
				float t0 = (low - origin) / direction, t1 = (high - origin) / direction;
				int side = direction > 0f ? -(i + 1) : i + 1;
				if (t0 > t1)
				{
					float t = t0;
					t0 = t1;
					t1 = t;
				}
				if (t0 > enter)
				{
					enter = t0;
					axis = side;
				}
				exit = System.Math.Min(exit, t1);
			}
			return enter <= exit;
		}

		// The smallest box around the points (at least one).
		internal static Bounds enclose(Vector3[] points)
		{
			Vector3 min = points[0], max = points[0];
			foreach (Vector3 p in points)
			{
				min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
				max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
