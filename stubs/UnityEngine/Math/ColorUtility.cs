// Stand-in for UnityEngine's ColorUtility (the Unity engine is the host and is not rebuilt).
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		// Reads "#RGB", "#RGBA", "#RRGGBB" and "#RRGGBBAA"; a missing alpha is opaque.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color();
			if (htmlString == null || htmlString.Length < 2 || htmlString[0] != '#')
				return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4) {
				string wide = "";
				foreach (char c in hex)
					wide += new string(c, 2);
				hex = wide;
			}
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
				return false;
			if (hex.Length == 6)
				v = v << 8 | 0xff;
			color = new Color32((byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v);
			return true;
		}
	}
}
