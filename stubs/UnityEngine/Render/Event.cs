// Stand-in for UnityEngine's Event (IMGUI): the host sets Event.current before each OnGUI pass.
namespace UnityEngine
{
	public enum EventType { MouseDown = 0, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

	public class Event
	{
		public static Event current { get; set; } = new Event();

		public EventType type { get; set; } = EventType.Layout;
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }
		public int button { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
	}
}
