// Stand-in for UnityEngine's Color (the Unity engine is the host and is not rebuilt).
using System;

namespace UnityEngine
{
	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) {}

		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Color yellow => new Color(1f, 235f / 255f, 4f / 255f, 1f);

		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		// sRGB transfer curves; alpha is kept.
		public Color gamma => new Color(toGamma(r), toGamma(g), toGamma(b), a);
		public Color linear => new Color(toLinear(r), toLinear(g), toLinear(b), a);
		static float toGamma(float v) => v <= 0.0031308f ? v * 12.92f : 1.055f * (float) Math.Pow(v, 1.0 / 2.4) - 0.055f;
		static float toLinear(float v) => v <= 0.04045f ? v / 12.92f : (float) Math.Pow((v + 0.055) / 1.055, 2.4);

		public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
		// Compared approximately as Unity does (through Vector4).
		public static bool operator ==(Color x, Color y)
		{
			float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-5f * 1e-5f;
		}
		public static bool operator !=(Color x, Color y) => !(x == y);
		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

		public override bool Equals(object o) => o is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}
}
