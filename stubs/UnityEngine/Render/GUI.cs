// Stand-ins for UnityEngine's IMGUI (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent, RectOffset and the text enums): values held, nothing drawn.
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, LowerCenter = 7, LowerRight = 8 }
	public enum TextClipping { Overflow = 0, Clip = 1 }
	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1 }

	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
		internal RectOffset copy() => new RectOffset(left, right, top, bottom);
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
		internal GUIStyleState copy() => new GUIStyleState { background = background, textColor = textColor };
	}

	public class GUIContent
	{
		public GUIContent() : this("", null, "") { }
		public GUIContent(string text) : this(text, null, "") { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = other.normal.copy(); hover = other.hover.copy(); active = other.active.copy(); focused = other.focused.copy();
			border = other.border.copy(); padding = other.padding.copy(); margin = other.margin.copy();
			font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
			wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; contentOffset = other.contentOffset;
		}

		public GUIStyleState normal { get; } = new GUIStyleState();
		public GUIStyleState hover { get; } = new GUIStyleState();
		public GUIStyleState active { get; } = new GUIStyleState();
		public GUIStyleState focused { get; } = new GUIStyleState();
		public RectOffset border { get; set; } = new RectOffset();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public TextClipping clipping { get; set; }
		public Vector2 contentOffset { get; set; }

		public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }

		// Estimated from the glyph width table of Font: the widest line, and one line height per line.
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : font != null ? font.fontSize : 13;
			string[] lines = (content.text ?? "").Split('\n');
			int width = 0;
			foreach (string line in lines)
			{
				int lineWidth = 0;
				foreach (char ch in line) lineWidth += Font.advance(ch, size, fontStyle);
				width = Math.Max(width, lineWidth);
			}
			return new Vector2(width + padding.horizontal, (int)Math.Ceiling(size * 1.15f) * lines.Length + padding.vertical);
		}
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle label { get; } = new GUIStyle();
		public GUIStyle button { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle textField { get; } = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; } = new GUISkin();
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static bool enabled { get; set; } = true;
		public static string tooltip { get; } = "";

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		// No control is ever clicked or edited here: buttons answer false, fields keep their value.
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static bool Button(Rect position, Texture image, GUIStyle style) => false;
		public static bool Button(Rect position, GUIContent content, GUIStyle style) => false;
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
		public static string TextField(Rect position, string text, GUIStyle style) => text;
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
	}
}
