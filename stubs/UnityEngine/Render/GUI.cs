// Stand-ins for UnityEngine's IMGUI (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent, RectOffset and the text enums):
// controls act on the current Event as Unity's do; nothing is drawn, but what a Repaint pass would draw is kept for the host.
using System;
using System.Collections.Generic;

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

		public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { GUI.record("box", position, null, normal.background); }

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
		// What a Repaint pass drew: the host prints it and finds controls in it by their text.
		public class Drawn
		{
			public string kind, text, tooltip;
			public Rect rect;
			public bool enabled;
		}

		static readonly List<Drawn> mDrawn = new List<Drawn>();
		// Per open scroll view: where its content's origin is on the screen, and the part of the screen it shows.
		static readonly List<Vector2> mClipOffsets = new List<Vector2>();
		static readonly List<Rect> mClipRects = new List<Rect>();
		static readonly Dictionary<string, Rect> mNamedControls = new Dictionary<string, Rect>();
		static Rect? mHotControl, mKeyboardControl;
		static string mNextControlName, mFocusName;
		// A field given the keyboard by name has all its text selected, as in Unity: typing replaces it.
		static bool mSelectAll;

		public static GUISkin skin { get; } = new GUISkin();
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static bool enabled { get; set; } = true;
		public static string tooltip { get; set; } = "";

		// Host hook: the host empties it before a frame's Repaint pass and reads it after.
		public static List<Drawn> drawn => mDrawn;

		// Host hook: Unity resets this state before every OnGUI call.
		public static void BeginOnGUI()
		{
			color = new Color(1f, 1f, 1f, 1f);
			contentColor = new Color(1f, 1f, 1f, 1f);
			enabled = true;
			tooltip = "";
			mClipOffsets.Clear();
			mClipRects.Clear();
		}

		// The offset of the current clip (a scroll view's content) on the screen.
		internal static Vector2 clipOffset => mClipOffsets.Count > 0 ? mClipOffsets[mClipOffsets.Count - 1] : new Vector2(0f, 0f);

		static Rect toScreen(Rect position) => new Rect(position.position + clipOffset, position.size);

		// Inside the rect and inside every scroll view around it.
		static bool isUnderMouse(Rect screenRect)
		{
			Vector2 mouse = Event.current.screenMousePosition;
			return screenRect.Contains(mouse) && mClipRects.TrueForAll(clip => clip.Contains(mouse));
		}

		internal static void record(string kind, Rect position, GUIContent content, Texture image)
		{
			Rect screenRect = toScreen(position);
			string text = content != null && !string.IsNullOrEmpty(content.text) ? content.text : image != null ? image.name : "";
			if (Event.current.type == EventType.Repaint && mClipRects.TrueForAll(clip => clip.Overlaps(screenRect)))
			{
				mDrawn.Add(new Drawn { kind = kind, rect = screenRect, text = text, tooltip = content?.tooltip ?? "", enabled = enabled });
				if (content != null && !string.IsNullOrEmpty(content.tooltip) && isUnderMouse(screenRect))
					tooltip = content.tooltip;
			}
		}

		public static void DrawTexture(Rect position, Texture image) { record("image", position, null, image); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { record("image", position, null, image); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { record("image", position, null, image); }
		public static void Label(Rect position, string text, GUIStyle style) { record("label", position, new GUIContent(text), null); }
		public static void Label(Rect position, GUIContent content) { record("label", position, content, content.image); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { record("label", position, content, content.image); }

		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
		public static bool Button(Rect position, Texture image, GUIStyle style) => Button(position, new GUIContent("", image, ""), style);

		// As in Unity: the press inside the rect makes it the hot control, and the release inside it
		// is the click (of any mouse button; the caller reads Event.current.button).
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			record("button", position, content, content.image);
			Event current = Event.current;
			Rect screenRect = toScreen(position);
			if (!enabled)
				return false;
			if (current.type == EventType.MouseDown && isUnderMouse(screenRect))
			{
				mHotControl = screenRect;
				current.Use();
			}
			else if (current.type == EventType.MouseUp && mHotControl == screenRect)
			{
				mHotControl = null;
				current.Use();
				return isUnderMouse(screenRect);
			}
			return false;
		}

		// A press or drag inside the rect sets the value from the mouse's place along it.
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			record("slider", position, new GUIContent(value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)), null);
			Event current = Event.current;
			Rect screenRect = toScreen(position);
			if (!enabled)
				return value;
			bool press = current.type == EventType.MouseDown && isUnderMouse(screenRect);
			if (press)
				mHotControl = screenRect;
			if (press || (current.type == EventType.MouseDrag && mHotControl == screenRect))
			{
				current.Use();
				float t = Mathf.Clamp01((current.screenMousePosition.x - screenRect.x) / Math.Max(1f, screenRect.width));
				return leftValue + (rightValue - leftValue) * t;
			}
			if (current.type == EventType.MouseUp && mHotControl == screenRect)
			{
				mHotControl = null;
				current.Use();
			}
			return value;
		}

		// A press inside gives it the keyboard; while it has it, typed characters are added and
		// Backspace takes the last one off.
		public static string TextField(Rect position, string text, GUIStyle style)
		{
			record("textfield", position, new GUIContent(text), null);
			Event current = Event.current;
			Rect screenRect = toScreen(position);
			if (mNextControlName != null)
			{
				mNamedControls[mNextControlName] = screenRect;
				if (mNextControlName == mFocusName)
					giveKeyboard(screenRect);
				mNextControlName = null;
			}
			if (!enabled)
				return text;
			if (current.type == EventType.MouseDown && isUnderMouse(screenRect))
			{
				mKeyboardControl = screenRect;
				mFocusName = null;
				mSelectAll = false;
				current.Use();
			}
			else if (current.type == EventType.KeyDown && mKeyboardControl == screenRect)
			{
				if (mSelectAll && (current.keyCode == KeyCode.Backspace || (current.character != '\0' && !char.IsControl(current.character))))
					text = "";
				if (current.keyCode == KeyCode.Backspace)
				{
					if (text.Length > 0)
						text = text.Substring(0, text.Length - 1);
					mSelectAll = false;
					current.Use();
				}
				else if (current.character != '\0' && !char.IsControl(current.character))
				{
					text += current.character;
					mSelectAll = false;
					current.Use();
				}
			}
			return text;
		}

		// The content is laid out from the view's origin; the wheel over the view scrolls it.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Event current = Event.current;
			Rect screenRect = toScreen(position);
			if (current.type == EventType.ScrollWheel && isUnderMouse(screenRect))
			{
				float max = Math.Max(0f, viewRect.height - position.height);
				scrollPosition = new Vector2(scrollPosition.x, Mathf.Clamp(scrollPosition.y + current.delta.y * 20f, 0f, max));
				current.Use();
			}
			mClipRects.Add(screenRect);
			mClipOffsets.Add(screenRect.position - scrollPosition - viewRect.position);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			mClipOffsets.RemoveAt(mClipOffsets.Count - 1);
			mClipRects.RemoveAt(mClipRects.Count - 1);
		}

		public static void SetNextControlName(string name) { mNextControlName = name; }

		// The named control takes the keyboard when it is next drawn.
		public static void FocusControl(string name)
		{
			mFocusName = name;
			if (name != null && mNamedControls.TryGetValue(name, out Rect rect))
				giveKeyboard(rect);
		}

		static void giveKeyboard(Rect rect)
		{
			if (mKeyboardControl != rect)
			{
				mKeyboardControl = rect;
				mSelectAll = true;
			}
		}
	}
}
