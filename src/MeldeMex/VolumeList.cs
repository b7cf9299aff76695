/*
 * Group of oriented volumes answering ray and point queries as a union: either succeeds as soon as
 * any member does, and the debug mesh collects every member under one parent.
 */
using UnityEngine;

namespace MeldeMex
{
	public class VolumeList
	{
		private OrientedVolume[] mPrimitives;

		public VolumeList(OrientedVolume primitive)
		{
			mPrimitives = new OrientedVolume[]{primitive};
		}

		public VolumeList(OrientedVolume[] primitives)
		{
			mPrimitives = primitives;
		}

		public bool intersectsRay (Ray ray)
		{
			int count = mPrimitives.Length;
			for (int i = 0; i < count; i++)
			{
				// Only whether something was hit is reported; the hit distance is not kept.
				if (mPrimitives[i].intersectsRay(ray))
				{
					return true;
				}
			}

			return false;
		}

		public bool contains (Vector3 position)
		{
			int count = mPrimitives.Length;
			for (int i = 0; i < count; i++)
			{
				if (mPrimitives[i].contains(position))
				{
					return true;
				}
			}

			return false;
		}

		public GameObject createDebugMesh()
		{
			GameObject parent = new GameObject();
			parent.name = "SelectionPrimitives";

			int count = mPrimitives.Length;
			for (int i = 0; i < count; i++)
			{
				GameObject primitive = mPrimitives[i].createDebugMesh();
				// Setting parent this way keeps each holder's world pose.
				primitive.transform.parent = parent.transform;
			}

			return parent;
		}
	}
}
