// Stand-in for UnityEngine's Color32 (the Unity engine is the host and is not rebuilt).
namespace UnityEngine
{
	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		// Rounded to the nearest byte: 0.5 gives 128.
		public static implicit operator Color32(Color c) => new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		static byte toByte(float v) => (byte) Mathf.Round(Mathf.Clamp01(v) * 255f);
	}
}
