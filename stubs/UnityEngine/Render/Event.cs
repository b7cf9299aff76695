// Stand-in for UnityEngine's Event (IMGUI): the host sets Event.current before each OnGUI pass.
namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

	public class Event
	{
		public static Event current { get; set; } = new Event();

		Vector2 mMousePosition;

		public EventType type { get; set; } = EventType.Layout;
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		// In the coordinates of the current GUI clip (a scroll view's content), as in Unity.
		public Vector2 mousePosition { get => mMousePosition - GUI.clipOffset; set => mMousePosition = value; }
		internal Vector2 screenMousePosition => mMousePosition;
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
		public bool alt { get; set; }
		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
		public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

		// A control that has acted on the event takes it, so that no other control acts on it too.
		public void Use() { type = EventType.Used; }
	}
}
