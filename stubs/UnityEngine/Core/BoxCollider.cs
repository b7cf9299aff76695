// Stand-in for UnityEngine's BoxCollider: a box in its object's local space, oriented by the transform.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			Transform t = transform;
			Vector3 half = size * 0.5f;
			if (Bounds.raycastBox(t.InverseTransformPoint(ray.origin), t.InverseTransformVector(ray.direction), center - half, center + half, out float distance, out _, out int axis)
				&& distance >= 0f && distance <= maxDistance)
			{
				float sign = axis > 0 ? 1f : -1f;
				int i = System.Math.Abs(axis);
				return makeHit(ray, distance, t.TransformDirection(new Vector3(i == 1 ? sign : 0f, i == 2 ? sign : 0f, i == 3 ? sign : 0f)), out hit);
			}
			hit = new RaycastHit();
			return false;
		}
	}
}
