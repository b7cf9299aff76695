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

		// Intersects a local-space ray (origin o, direction d) with a box (entry and exit); the ray parameter is the
		// world distance because the local ray is the affine image of the world one.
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
