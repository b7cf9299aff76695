// Stand-in for UnityEngine's Collider: the base of the shapes Physics.Raycast tests.
namespace UnityEngine
{
	public class Collider : Component
	{
		// A world-space ray (unit direction) against this shape, nearer than maxDistance.
		internal virtual bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}

		internal bool makeHit(Ray ray, float distance, Vector3 normal, out RaycastHit hit)
		{
			hit = new RaycastHit();
			hit.point = ray.origin + ray.direction * distance;
			hit.normal = normal.normalized;
			hit.distance = distance;
			return true;
		}
	}
}
