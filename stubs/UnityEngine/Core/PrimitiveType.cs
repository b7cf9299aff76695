// Stand-in for UnityEngine's PrimitiveType (the members used, at Unity's values).
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Cube = 3,
		Quad = 5
	}
}
