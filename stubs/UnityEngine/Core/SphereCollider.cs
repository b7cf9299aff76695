// Stand-in for UnityEngine's SphereCollider: a sphere in its object's local space, scaled by the largest scale axis.
namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		/// <summary>
		/// Center stays at the origin and radius at 0.5 in this stub; Unity lets both be set.
		/// </summary>
		public Vector3 center { get; }
		public float radius { get; } = 0.5f;

		internal override bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			Vector3 scale = transform.lossyScale;
			float r = radius * System.Math.Max(System.Math.Abs(scale.x), System.Math.Max(System.Math.Abs(scale.y), System.Math.Abs(scale.z)));
			Vector3 c = transform.TransformPoint(center), o = ray.origin - c;
			float b = Vector3.Dot(o, ray.direction), q = o.sqrMagnitude - r * r, disc = b * b - q;
			float distance = -b - (float)System.Math.Sqrt(disc);
			if (q > 0f && disc >= 0f && distance >= 0f && distance <= maxDistance)
				return makeHit(ray, distance, ray.origin + ray.direction * distance - c, out hit);
			hit = new RaycastHit();
			return false;
		}
	}
}
