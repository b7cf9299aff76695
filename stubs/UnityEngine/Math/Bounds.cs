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

		// Slab test; the distance is where the ray enters (negative when it starts inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 o = ray.origin - center, d = ray.direction, e = extents;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			distance = 0f;
			if (!slab(o.x, d.x, e.x, ref near, ref far) || !slab(o.y, d.y, e.y, ref near, ref far) || !slab(o.z, d.z, e.z, ref near, ref far) || far < 0f)
				return false;
			distance = near;
			return true;
		}

		static bool slab(float o, float d, float e, ref float near, ref float far)
		{
			if (d == 0f)
				return o >= -e && o <= e;
			float t1 = (-e - o) / d, t2 = (e - o) / d;
			near = System.Math.Max(near, System.Math.Min(t1, t2));
			far = System.Math.Min(far, System.Math.Max(t1, t2));
			return near <= far;
		}
	}
}
