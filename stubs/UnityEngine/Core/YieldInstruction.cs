// Stand-in for UnityEngine's YieldInstruction: the base of what a coroutine yields.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
