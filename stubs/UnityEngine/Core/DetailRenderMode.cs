// Stand-in for UnityEngine's DetailRenderMode (Unity's values).
namespace UnityEngine
{
	public enum DetailRenderMode
	{
		GrassBillboard = 0,
		VertexLit = 1,
		Grass = 2
	}
}
