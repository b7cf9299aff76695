// Stand-in for UnityEngine's TreeInstance: one tree on a terrain (position normalised to the terrain).
namespace UnityEngine
{
	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public float rotation;
		public Color32 color;
		public int prototypeIndex;
	}
}
