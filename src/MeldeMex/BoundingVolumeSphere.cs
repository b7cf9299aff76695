/*
 * Sphere volume given by a center and radius, tested against rays with the quadratic for |o +
 * t·d|² = r² and against points by squared distance.
 */
using UnityEngine;

namespace MeldeMex
{
	public class BoundingVolumeSphere : BoundingVolume
	{
		private Vector3 mPosition;
		private float mRadius;

		public BoundingVolumeSphere(Vector3 position, float radius)
		{
			mPosition = position;
			mRadius = radius;
		}

		public override BoundingVolume clone ()
	{
		return new BoundingVolumeSphere(mPosition, mRadius);
	}

	public override bool intersectsRay (Ray ray, out float distance)
	{
		Vector3 origin = ray.origin - mPosition;
		Vector3 direction = ray.direction;

		float a = Vector3.Dot(direction, direction);
		float b = Vector3.Dot(origin, direction);
		float c = Vector3.Dot(origin, origin);
		// Discriminant of a·t² + 2b·t + c − r² = 0; for origin (0,0,−5), direction (0,0,1) and
		// radius 1 this gives a=1, b=−5, c=25, temp=1, far root 6, near root 4 and distance 4.
		float temp = b*b - a*(c - mRadius*mRadius);

		// Requiring the far root to be non-negative drops spheres lying wholly behind the ray
		// origin.
		if (temp >= 0.0 && (-b + Mathf.Sqrt(temp))/a >= 0.0)
		{
			// two solutions are t1 = (-b - sqrt(temp))/a and t2 = (-b + sqrt(temp))/a, but t1 is the closer one, so:
			float t = (-b - Mathf.Sqrt(temp))/a;

			// Multiplying by the direction length turns t into a length when the direction is not
			// unit-sized.
			distance = t*direction.magnitude;
			return true;
		}

		distance = 0;
		return false;
	}

	public override bool contains (Vector3 position)
	{
		// The comparison is strict, so points exactly on the surface are outside.
		return (mPosition - position).sqrMagnitude < (mRadius*mRadius);
	}

	public override GameObject createDebugMesh ()
	{
		GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		sphere.name = "BoundingSphere";
		sphere.transform.localScale = new Vector3(mRadius, mRadius, mRadius) * 2.0f;
		sphere.transform.localPosition = mPosition;
		sphere.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();

		Object.Destroy(sphere.GetComponent<Collider>());

		return sphere;
	}

	public override void setPosition (Vector3 position)
	{
		mPosition = position;
	}

	public override void setSize (Vector3 size)
	{
		// Only the x extent sets the radius; y and z are ignored.
		mRadius = size.x * 0.5f;
	}

	public override Vector3 getPosition ()
	{
		return mPosition;
	}

	public override Vector3 getCenter ()
	{
		return mPosition;
	}

	public override Vector3 getSize ()
	{
		return new Vector3(mRadius, mRadius, mRadius) * 2;
	}
	}
}
