/*
 * Places one or more bounding volumes in the world through either a live Transform or a fixed
 * matrix, turning rays and points into local space before asking each volume. Ray queries keep the
 * nearest hit, containment stops at the first volume that holds the point, and debug meshes hang
 * under one holder placed at the same pose. With neither a transform nor a matrix set, inputs are
 * used unchanged.
 */
using UnityEngine;

namespace MeldeMex
{
	public class OrientedVolume
	{
		private Transform mTransform;
		/// <summary>
		/// Nullable so that queries can tell an unset matrix from any real one.
		/// </summary>
		private Matrix4x4? mMatrix;

		private BoundingVolume[] mVolumes;

		public OrientedVolume(Transform transform, BoundingVolume volume)
		{
			mTransform = transform;
			mVolumes = new BoundingVolume[]{volume};
		}

		public OrientedVolume(Transform transform, BoundingVolume[] volumes)
		{
			mTransform = transform;
			mVolumes = volumes;
		}

		public OrientedVolume(Matrix4x4 matrix, BoundingVolume volume)
		{
			mMatrix = matrix;
			mVolumes = new BoundingVolume[]{volume};
		}
		
		public OrientedVolume(Matrix4x4 matrix, BoundingVolume[] volumes)
		{
			mMatrix = matrix;
			mVolumes = volumes;
		}

		public OrientedVolume(Vector3 position, Quaternion rotation, Vector3 scale, BoundingVolume volume)
		{
			mMatrix = Matrix4x4.TRS(position, rotation, scale);
			mVolumes = new BoundingVolume[]{volume};
		}

		/// <summary>
		/// Leaves the volume array null; set must be called before any query or debug mesh call.
		/// </summary>
		public OrientedVolume()
		{
		}

		public void set(Matrix4x4 matrix, BoundingVolume volume)
		{
			mMatrix = matrix;

			// Reuses an existing one-element array and allocates only when the length differs.
			if (mVolumes == null  ||  mVolumes.Length != 1)
				mVolumes = new BoundingVolume[1];
			mVolumes[0] = volume;
		}

		public bool intersectsRay (Ray ray)
		{
			float dummy = 0;
			return intersectsRay(ray, out dummy);
		}
	
		public bool intersectsRay (Ray ray, out float distance)
		{
			Ray local = inverseTransformRay(ray);

			// float.MaxValue marks no hit so far; the smallest distance over all volumes wins.
			float minDistance = float.MaxValue;
			int count = mVolumes.Length;
			for (int i = 0; i < count; i++)
			{
				if (mVolumes[i].intersectsRay(local, out distance))
				{
					if (distance < minDistance)
						minDistance = distance;
				}
			}

			if (minDistance != float.MaxValue)
			{
				distance = minDistance;
				return true;
			}

			distance = 0;
			return false;
		}

		public bool contains (Vector3 position)
		{
			Vector3 local = inverseTransformPosition(position);

			int count = mVolumes.Length;
			for (int i = 0; i < count; i++)
			{
				if (mVolumes[i].contains(local))
				{
					return true;
				}
			}

			return false;
		}

		public GameObject createDebugMesh()
		{
			GameObject holder = new GameObject();
			holder.name = "OrientatedPrimitive";

			// When both a transform and a matrix are set, the matrix block runs second and decides
			// the holder pose.
			if (mTransform != null)
			{
				// the transform is only copied on creation, not tracked afterwards
				holder.transform.position = mTransform.position;
				holder.transform.rotation = mTransform.rotation;
				holder.transform.localScale = mTransform.lossyScale;
			}

			if (mMatrix != null)
			{
				// Column 3 of a TRS matrix holds the translation.
				holder.transform.position = mMatrix.Value.GetColumn(3);
				holder.transform.rotation = mMatrix.Value.rotation;
				holder.transform.localScale = mMatrix.Value.lossyScale;
			}

			int count = mVolumes.Length;
			for (int i = 0; i < count; i++)
			{	
				GameObject volume = mVolumes[i].createDebugMesh();
				// Passing false for worldPositionStays keeps each volume mesh's local pose, so it
				// lines up with the volume's local-space shape.
				volume.transform.SetParent(holder.transform, false);
			}

			return holder;
		}

		public Vector3 getCenter()
		{
			// Uses only the first volume.
			if (mTransform != null)
				return mTransform.TransformPoint(mVolumes[0].getCenter());

			if (mMatrix != null)
				return mMatrix.Value.MultiplyPoint(mVolumes[0].getCenter());

			return mVolumes[0].getCenter();
		}

		/// <summary>
		/// Returns the first volume's size in local units, without the transform or matrix scale.
		/// </summary>
		public Vector3 getSize()
		{
			return mVolumes[0].getSize();
		}

		public Vector3 getScale()
		{
			if (mTransform != null)
				return mTransform.lossyScale;

			if (mMatrix != null)
				return mMatrix.Value.lossyScale;

			return Constants.Vector3One;
		}

		public void setTransform (Transform transform)
		{
			mTransform = transform;
		}

		public void setMatrix (Matrix4x4 matrix)
		{
			mMatrix = matrix;
		}

		private Ray inverseTransformRay (Ray ray)
		{
 			// In queries a transform takes precedence over a matrix, the reverse of the order in
 			// createDebugMesh.
 			if (mTransform != null)
			{
				return new Ray(mTransform.InverseTransformPoint(ray.origin), mTransform.InverseTransformVector(ray.direction));
			}

			if (mMatrix != null)
			{
				// The inverse is rebuilt on every call.
				Matrix4x4 inv = mMatrix.Value.inverse;
				return new Ray(inv.MultiplyPoint(ray.origin), inv.MultiplyVector(ray.direction));
			}
	
			return ray;
		}

		private Vector3 inverseTransformPosition (Vector3 position)
		{
			if (mTransform != null)
			{
				return mTransform.InverseTransformPoint(position);
			}

			if (mMatrix != null)
			{
				return mMatrix.Value.inverse.MultiplyPoint(position);
			}
			
			return position;
		}
	}
}
