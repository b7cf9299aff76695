// Stand-in for UnityEngine's Rigidbody: only named as a component type to remove from models.
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
	}
}
