// Stand-in for UnityEngine's Input: key, mouse and axis state that the host sets each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> mHeld = new HashSet<KeyCode>(), mDown = new HashSet<KeyCode>(), mUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> mAxes = new Dictionary<string, float>();

		// Bottom-left origin, as in Unity.
		public static Vector3 mousePosition { get; set; }
		// Keys and mouse buttons alike, as in Unity.
		public static bool anyKey => mHeld.Count > 0;
		// The characters typed this frame.
		public static string inputString { get; set; } = "";
		public static bool GetKey(KeyCode key) => mHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => mDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => mUp.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => mAxes.TryGetValue(axisName, out float value) ? value : 0f;

		// Host side: press or release a key (mouse buttons are KeyCode.Mouse0..Mouse6), set an axis for this frame
		// (the project's input settings name the mouse wheel "Zoom"), end the frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down ? mHeld.Add(key) : mHeld.Remove(key))
				(down ? mDown : mUp).Add(key);
		}
		public static void SetAxis(string axisName, float value) { mAxes[axisName] = value; }
		public static void NextFrame() { mDown.Clear(); mUp.Clear(); mAxes.Clear(); inputString = ""; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}
}
