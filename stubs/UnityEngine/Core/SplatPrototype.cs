// Stand-in for UnityEngine's SplatPrototype: a terrain texture layer; values are only held.
namespace UnityEngine
{
	public sealed class SplatPrototype
	{
		public Texture2D texture { get; set; }
		public Texture2D normalMap { get; set; }
		public Vector2 tileSize { get; set; }
		public float metallic { get; set; }
	}
}
