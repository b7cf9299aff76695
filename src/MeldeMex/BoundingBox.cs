/*
 * Axis-aligned box bounding volume backed by a Unity Bounds; ray, containment and resize calls
 * forward to it, and position and center both mean the Bounds center.
 */
using UnityEngine;

namespace MeldeMex
{
	public class BoundingBox : BoundingVolume
	{
		private Bounds mBounds;

		public BoundingBox(Vector3 position, Vector3 size)				{ mBounds = new Bounds(position, size); }
		public BoundingBox (Bounds bounds)								{ mBounds = bounds; }

		public override BoundingVolume clone ()
		{
			return new BoundingBox(mBounds);
		}

		public override bool intersectsRay (Ray ray, out float distance)
		{
			return mBounds.IntersectRay(ray, out distance);
		}

		public override bool contains (Vector3 position)
		{
			return mBounds.Contains(position);
		}

		public override GameObject createDebugMesh()
		{
			GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
			box.name = "BoundingBox";
			box.transform.localPosition = mBounds.center;
			box.transform.localScale = mBounds.size;
			box.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();

			// The cube primitive comes with a collider; removing it leaves a purely visual marker
			// that physics queries will not hit.
			Object.Destroy(box.GetComponent<Collider>());

			return box;
		}

		public override void setPosition (Vector3 position)
		{
			mBounds.center = position;
		}

		public override void setSize (Vector3 size)
		{
			// Bounds keeps its center when size changes, so the box grows or shrinks around the
			// same point.
			mBounds.size = size;
		}
	
		public override Vector3 getPosition ()
		{
			return mBounds.center;
		}

		public override Vector3 getCenter ()
		{
			return mBounds.center;
		}

		public override Vector3 getSize ()
		{
			return mBounds.size;
		}
	}
}
