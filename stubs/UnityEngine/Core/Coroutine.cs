// Stand-in for UnityEngine's Coroutine: the handle StartCoroutine returns.
namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
	}
}
