// Stand-in for UnityEngine's MeshCollider, only as on Unity's Quad primitive: a 1x1 quad in the local XY
// plane, hit from the side its normal (-Z) faces.
namespace UnityEngine
{
	public sealed class MeshCollider : Collider
	{
		internal override bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformVector(ray.direction);
			if (o.z < 0f && d.z > 0f)
			{
				float distance = -o.z / d.z;
				Vector3 p = o + d * distance;
				if (distance <= maxDistance && System.Math.Abs(p.x) <= 0.5f && System.Math.Abs(p.y) <= 0.5f)
					return makeHit(ray, distance, t.TransformDirection(new Vector3(0f, 0f, -1f)), out hit);
			}
			hit = new RaycastHit();
			return false;
		}
	}
}
