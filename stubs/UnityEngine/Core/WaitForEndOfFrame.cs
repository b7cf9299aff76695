// Stand-in for UnityEngine's WaitForEndOfFrame: a coroutine yields it to resume at the end of the frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
