// Stand-ins for UnityEngine's Font and CharacterInfo: glyph advances estimated from an Arial-like width table.
using System;

namespace UnityEngine
{
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public struct CharacterInfo
	{
		public int advance { get; set; }
	}

	public class Font : Object
	{
		public int fontSize { get; } = 16;
		public int lineHeight { get; } = 18;

		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo { advance = advance(ch, size > 0 ? size : fontSize, style) };
			return true;
		}

		// Width of a glyph in ems, roughly as in Arial; bold glyphs are a little wider.
		internal static int advance(char ch, int size, FontStyle style)
		{
			float em = "il.,:;'|!".IndexOf(ch) >= 0 ? 0.25f : "fjtrI()[] ".IndexOf(ch) >= 0 ? 0.3f
				: "mwMW".IndexOf(ch) >= 0 ? 0.85f : char.IsUpper(ch) ? 0.67f : 0.55f;
			return (int)Math.Round(size * em * (style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 1.07f : 1f));
		}
	}
}
