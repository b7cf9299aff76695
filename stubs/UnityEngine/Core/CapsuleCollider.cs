// Stand-in for UnityEngine's CapsuleCollider: its shape is read into bounding volumes; raycasts do not test it.
namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; }
		public float radius { get; } = 0.5f;
		public float height { get; } = 2f;
	}
}
