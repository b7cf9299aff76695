using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Half ellipsoid resting on its base at mPosition, with radius in x and z and height along +y.
	/// </summary>
	public class BoundingHemiSphere : BoundingVolume
	{
		private Vector3 mPosition;
		private float mRadius;
		private float mHeight;

		public BoundingHemiSphere(Vector3 position, float radius)
		{
			mPosition = position;
			mRadius = radius;
			mHeight = radius;
		}

		public BoundingHemiSphere(Vector3 position, float baseRadius, float height)
		{
			mPosition = position;
			mRadius = baseRadius;
			mHeight = height;
		}

		public override BoundingVolume clone ()
		{
			return new BoundingHemiSphere(mPosition, mRadius, mHeight);
		}

		public override bool intersectsRay (Ray ray, out float distance)
		{
			// Scale away the eccentricity of the default primitive shape:
			Vector3 origin = ray.origin - mPosition;
			Vector3 direction = ray.direction;
			// Stretching y by radius/height turns the ellipsoid into a sphere of mRadius; e.g.
			// radius 2, height 1 doubles y.
			float heightScale = mRadius/mHeight;
			origin.y *= heightScale;
			direction.y *= heightScale;

			// Solve for t^2:
			float a = Vector3.Dot(origin, origin);
			float b = Vector3.Dot(origin, direction);
			float c = Vector3.Dot(direction, direction);
			float d = b*b - c*(a - mRadius*mRadius);

			if (d < 0.0)
			{
				distance = 0.0f;
				return false;
			}

			// Solve for t:
			d = Mathf.Sqrt(d);
			// Assumes a nonzero direction; a zero direction makes c zero and the division yields
			// infinity or NaN.
			float t1 = (-b - d) / c;

			//2 possible intersections with an arbitrary-radius sphere:
			// solve for y(t) on the semi-sphere:
			float y1 = direction.y*t1 + origin.y;

			// for the sphere:
			if (y1 >= 0.0f && t1 >= 0.0f)
			{
				// hit the front half:
				Vector3 hit3 = direction*t1;
				hit3.y /= heightScale;
				// Length of the local offset direction*t1, not measured from the ray origin.
				distance = hit3.magnitude;
				return true;
			}

			// if we're inside the sphere, and the back half is in front of us, then
			// we've hit the front half at the earlier intersection point:
			float t2 = (-b + d) / c;
			float y2 = direction.y*t2 + origin.y;
			if (y2 >= 0.0f && t2 >= 0.0f)
			{
				// hitting the back half is the same as hitting the front half
				// so long as we're within the sphere:
				Vector3 hit;

				if (Mathf.Abs(direction.y) <= float.Epsilon)
				{
					hit = direction*t2;
				}
				else
				{
					// When the far hit is above the base, the ray is taken to enter through the
					// flat base at y = 0.
					hit = direction*(-origin.y/direction.y);
					hit.y /= heightScale;
				}
				distance = hit.magnitude;
				return true;
			}

			// the ray doesn't intersect us
			distance = 0;
			return false;
		}

		public override bool contains (Vector3 position)
		{
			// check sphere boundary:
			Vector3 relative = Vector3.Scale(position - mPosition, new Vector3(mHeight, mRadius, mHeight));

			// if we're not above the top half return false
			if (relative.y < 0.0f)
			{
				return false;
			}

			// if the radius is greater than the sphere, return false
			// (we know it's not negative because we're above the base):
			return relative.sqrMagnitude < (mRadius*mRadius*mHeight*mHeight);
		}

		public override GameObject createDebugMesh()
		{
			GameObject hemisphere = Object.Instantiate<GameObject>(Resources.Load<GameObject>("Main/Primitives/PrefabHemisphere"));
			hemisphere.name = "BoundingHemiSphere";
			hemisphere.transform.localScale = new Vector3(mRadius, mHeight, mRadius)*2f;
			hemisphere.transform.localPosition = mPosition;
			hemisphere.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();

			Object.Destroy(hemisphere.GetComponent<Collider>());

			return hemisphere;
		}

		/// <summary>
		/// Box around the hemisphere, centred half its height above the base.
		/// </summary>
		private Bounds getBounds()
		{
			Vector3 center = mPosition;
			center.y += mHeight*0.5f;

			Bounds bounds = new Bounds(center, new Vector3(mRadius*2f, mHeight, mRadius*2f));
			return bounds;
		}

		public override void setPosition (Vector3 position)
		{
			mPosition = position;
		}

		public override void setSize (Vector3 size)
		{
			// Stays circular by using the larger of x and z as the diameter.
			mRadius = Mathf.Max(size.x, size.z)*0.5f;
			mHeight = size.y;
		}

		public override Vector3 getCenter ()
		{
			Vector3 center = mPosition;
			center.y += mHeight*0.333f;
			return center;
		}

		public override Vector3 getSize ()
		{
			return new Vector3(mRadius*2f, mHeight, mRadius*2f);
		}

		public override Vector3 getPosition ()
		{
			return mPosition;
		}
	}
}
