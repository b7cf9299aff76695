// Stand-in for UnityEngine's CapsuleCollider: its shape is read into bounding volumes; raycasts do not test it.
namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}
}
