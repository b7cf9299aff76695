// Stand-in for UnityEngine's TreePrototype: the prefab a terrain draws for a tree kind.
namespace UnityEngine
{
	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}
}
