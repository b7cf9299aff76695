/*
 * Abstract shape in local space that subclasses implement for ray hits, point containment,
 * resizing and a debug mesh; intersects calls intersectsRay and discards the hit distance.
 */
using UnityEngine;

namespace MeldeMex
{
	public abstract class BoundingVolume
	{
		/// <summary>
		/// One material shared by every debug mesh of every subclass, created on first request and
		/// reused afterwards.
		/// </summary>
		private static Material mDebugMeshMaterial;

		public abstract BoundingVolume clone ();

		public abstract bool intersectsRay(Ray ray, out float distance);

		public bool intersects(Ray ray)
		{
			float distance = 0;
			return intersectsRay(ray, out distance);
		}

		public abstract bool contains(Vector3 vector3);

		public abstract GameObject createDebugMesh();

		public abstract void setPosition(Vector3 position);
		public abstract void setSize(Vector3 position);

		public abstract Vector3 getPosition();

		public abstract Vector3 getCenter ();

		public abstract Vector3 getSize();

		protected Material getDebugMeshMaterial()
		{
			if (mDebugMeshMaterial == null)
			{
				mDebugMeshMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));
				mDebugMeshMaterial.color = new Color(0.2f, 0.2f, 1, 0.5f);
			}

			return mDebugMeshMaterial;
		}
	}
}
