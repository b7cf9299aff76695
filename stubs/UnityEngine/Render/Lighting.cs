// Stand-ins for UnityEngine's Light, RenderSettings and their enums (UnityEngine.Rendering too): values held, nothing lit.
namespace UnityEngine
{
	public enum LightType { Directional = 1, Point = 2 }
	/// <summary>
	/// Unity also has None (0) and Hard (1); shadows below starts at that unnamed 0 here.
	/// </summary>
	public enum LightShadows { Soft = 2 }
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static Color ambientLight { get; set; }
		public static Rendering.AmbientMode ambientMode { get; set; }
	}
}

namespace UnityEngine.Rendering
{
	public enum AmbientMode { Flat = 3 }
	public enum ShadowCastingMode { Off = 0, On = 1 }
}
