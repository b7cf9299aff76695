// Stand-in for UnityEngine's DetailPrototype: how a terrain draws a detail (grass) layer; values are only held.
namespace UnityEngine
{
	public sealed class DetailPrototype
	{
		public GameObject prototype { get; set; }
		public Texture2D prototypeTexture { get; set; }
		public bool usePrototypeMesh { get; set; }
		public DetailRenderMode renderMode { get; set; }
		public Color healthyColor { get; set; }
		public Color dryColor { get; set; }
		public float minWidth { get; set; }
		public float maxWidth { get; set; }
		public float minHeight { get; set; }
		public float maxHeight { get; set; }
		public float noiseSpread { get; set; }
		public float bendFactor { get; set; }
	}
}
