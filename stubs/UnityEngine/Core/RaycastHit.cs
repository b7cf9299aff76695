// Stand-in for UnityEngine's RaycastHit: where and what a Physics.Raycast hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}
}
