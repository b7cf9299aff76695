// Stand-in for UnityEngine's Physics: raycasts against the colliders of active objects, honouring layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		// Every layer but Unity's "Ignore Raycast" (2).
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly HashSet<Collider> mColliders = new HashSet<Collider>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

		// The nearest hit; a ray that starts inside a collider does not hit it, as in Unity.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider collider in mColliders)
			{
				GameObject gameObject = collider.gameObject;
				if ((layerMask & (1 << gameObject.layer)) == 0 || !gameObject.activeInHierarchy)
					continue;
				if (collider.raycast(ray, found ? hitInfo.distance : maxDistance, out RaycastHit hit))
				{
					hit.collider = collider;
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
	}
}
