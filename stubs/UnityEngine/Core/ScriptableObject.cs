// Stand-in for UnityEngine's ScriptableObject: the base of data assets such as GUISkin.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
