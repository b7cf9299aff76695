using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DawnOfMan;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Unity's part, and no more: the scene's object with GameBehaviour, the frame loop that sends the
	/// scripts their messages, and the player's input, given as typed commands.
	/// </summary>
	public class Player
	{
		public const float FrameTime = 0.02f;

		private readonly TextWriter mOutput;
		private readonly List<UnityEngine.Event> mEvents = new List<UnityEngine.Event>();
		private readonly List<GUI.Drawn> mDrawn = new List<GUI.Drawn>();

		public bool Ended { get; private set; }

		public Player(TextWriter output)
		{
			mOutput = output;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The game keeps its files under the user's Documents folder, which the desktops it was
			// made for always have; .NET names no such folder where it doesn't exist.
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
			// What the scene holds.
			new GameObject("Game").AddComponent<GameBehaviour>();
			send("OnApplicationFocus", true);
		}

		// One frame in Unity's order: fixed update, update, the cameras' post render, one GUI pass per
		// input event and the repaint, then the end of the frame.
		public void runFrame()
		{
			Time.deltaTime = FrameTime;
			Time.unscaledDeltaTime = FrameTime;
			Time.time += FrameTime;
			Time.fixedTime += FrameTime;

			send("FixedUpdate");
			send("Update");
			foreach (Camera camera in UnityEngine.Object.FindObjectsOfType<Camera>())
			{
				if (camera.enabled)
				{
					foreach (MonoBehaviour behaviour in camera.gameObject.GetComponents<MonoBehaviour>())
						call(behaviour, "OnPostRender");
				}
			}
			mEvents.Add(new UnityEngine.Event { type = EventType.Repaint });
			foreach (UnityEngine.Event guiEvent in mEvents)
			{
				guiEvent.mousePosition = guiMouse();
				guiEvent.shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
				guiEvent.control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
				guiEvent.alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
				gui(new UnityEngine.Event { type = EventType.Layout, mousePosition = guiEvent.mousePosition });
				if (guiEvent.type == EventType.Repaint)
					GUI.drawn.Clear();
				gui(guiEvent);
			}
			mEvents.Clear();
			mDrawn.Clear();
			mDrawn.AddRange(GUI.drawn);

			MonoBehaviour.StepCoroutines();
			UnityEngine.Object.ProcessDestroyed();
			Input.NextFrame();
			if (Application.quitRequested)
				end();
		}

		private void gui(UnityEngine.Event guiEvent)
		{
			UnityEngine.Event.current = guiEvent;
			foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				GUI.BeginOnGUI();
				call(behaviour, "OnGUI");
			}
		}

		private void send(string message, params object[] args)
		{
			foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (behaviour.enabled)
					call(behaviour, message, args);
			}
		}

		// As Unity does, an exception in a script is logged and the frame goes on.
		private void call(MonoBehaviour behaviour, string message, params object[] args)
		{
			try
			{
				behaviour.SendMessage(message, args);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}

		// The program ends as a Unity player does: the scripts hear OnApplicationQuit.
		private void end()
		{
			if (!Ended)
			{
				send("OnApplicationQuit");
				Ended = true;
			}
		}

		private static Vector2 guiMouse() => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

		private void moveMouse(float x, float y)
		{
			Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
		}

		private void press(KeyCode key, bool down)
		{
			Input.SetKey(key, down);
			bool mouse = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
			mEvents.Add(new UnityEngine.Event
			{
				type = mouse ? (down ? EventType.MouseDown : EventType.MouseUp) : (down ? EventType.KeyDown : EventType.KeyUp),
				keyCode = mouse ? KeyCode.None : key,
				button = mouse ? key - KeyCode.Mouse0 : 0,
			});
		}

		private void frames(int count)
		{
			for (int i = 0; i < count && !Ended; i++)
				runFrame();
		}

		/// <summary>
		/// Carries out one typed command; a command that can't be read is answered with a line that says why.
		/// </summary>
		public void execute(string line)
		{
			string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				return;
			string argument = words.Length > 1 ? words[1].Trim() : "";
			try
			{
				run(words[0], argument);
			}
			catch (FormatException)
			{
				mOutput.WriteLine("? " + line);
			}
			catch (ArgumentException)
			{
				mOutput.WriteLine("? " + line);
			}
			catch (IndexOutOfRangeException)
			{
				mOutput.WriteLine("? " + line);
			}
		}

		private void run(string command, string argument)
		{
			string[] args = argument.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length == 0 && command != "wait" && command != "show" && command != "quit")
				throw new ArgumentException(command);
			switch (command)
			{
				case "click":
				case "rclick":
					Vector2 point;
					if (args.Length == 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out point.x)
						&& float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out point.y))
					{
						click(point, command == "click" ? KeyCode.Mouse0 : KeyCode.Mouse1);
					}
					else
					{
						GUI.Drawn control = find(argument);
						if (control == null)
							mOutput.WriteLine("no control: " + argument);
						else
							click(control.rect.position + control.rect.size * 0.5f, command == "click" ? KeyCode.Mouse0 : KeyCode.Mouse1);
					}
					break;
				case "drag":
					drag(number(args[0]), number(args[1]), number(args[2]), number(args[3]), args.Length > 4 ? int.Parse(args[4]) : 0);
					break;
				case "move":
					moveMouse(number(args[0]), number(args[1]));
					frames(1);
					break;
				case "wheel":
					// One notch towards the player is +1: content scrolls down, the camera zooms out.
					float notches = number(args[0]);
					mEvents.Add(new UnityEngine.Event { type = EventType.ScrollWheel, delta = new Vector2(0f, notches) });
					Input.SetAxis("Zoom", -notches);
					frames(1);
					break;
				case "down":
				case "up":
					press(key(argument), command == "down");
					frames(1);
					break;
				case "key":
					press(key(argument), true);
					frames(1);
					press(key(argument), false);
					frames(1);
					break;
				case "type":
					foreach (char c in argument)
						mEvents.Add(new UnityEngine.Event { type = EventType.KeyDown, character = c, keyCode = characterKey(c) });
					Input.inputString = argument;
					frames(1);
					break;
				case "wait":
					frames(args.Length > 0 ? int.Parse(args[0]) : 1);
					break;
				case "until":
					// As a player waits for something to show (the loading's end, a message).
					string awaited = argument;
					int limit = 1000000;
					int space = argument.LastIndexOf(' ');
					if (space > 0 && int.TryParse(argument.Substring(space + 1), out int given))
					{
						awaited = argument.Substring(0, space);
						limit = given;
					}
					for (int i = 0; i < limit && !Ended && find(awaited) == null; i++)
						runFrame();
					if (find(awaited) == null)
						mOutput.WriteLine("not drawn: " + awaited);
					break;
				case "show":
					show();
					break;
				case "quit":
					end();
					break;
				default:
					mOutput.WriteLine("? " + command + " (click, rclick, drag, move, wheel, down, up, key, type, wait, until, show, quit)");
					break;
			}
		}

		private static float number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

		private static KeyCode key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

		private static KeyCode characterKey(char c)
		{
			if (char.IsLetter(c) && c < 128)
				return KeyCode.A + (char.ToLowerInvariant(c) - 'a');
			if (char.IsDigit(c))
				return KeyCode.Alpha0 + (c - '0');
			return c == ' ' ? KeyCode.Space : KeyCode.None;
		}

		// Press in one frame, release in the next, as a quick click arrives.
		private void click(Vector2 point, KeyCode button)
		{
			moveMouse(point.x, point.y);
			press(button, true);
			frames(1);
			press(button, false);
			frames(1);
		}

		private void drag(float x1, float y1, float x2, float y2, int button)
		{
			const int Steps = 5;
			moveMouse(x1, y1);
			press(KeyCode.Mouse0 + button, true);
			frames(1);
			for (int i = 1; i <= Steps; i++)
			{
				Vector2 previous = guiMouse();
				moveMouse(x1 + (x2 - x1) * i / Steps, y1 + (y2 - y1) * i / Steps);
				mEvents.Add(new UnityEngine.Event { type = EventType.MouseDrag, button = button, delta = guiMouse() - previous });
				frames(1);
			}
			press(KeyCode.Mouse0 + button, false);
			frames(1);
		}

		// The last drawn control (the one on top) with that text; else with that tooltip or image.
		private GUI.Drawn find(string text)
		{
			foreach (Func<GUI.Drawn, bool> match in new Func<GUI.Drawn, bool>[] { d => d.text == text && d.kind != "image", d => d.tooltip == text, d => d.text == text })
			{
				for (int i = mDrawn.Count - 1; i >= 0; i--)
				{
					if (match(mDrawn[i]))
						return mDrawn[i];
				}
			}
			return null;
		}

		private void show()
		{
			foreach (GUI.Drawn control in mDrawn)
			{
				Rect r = control.rect;
				mOutput.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} [{1:0},{2:0} {3:0}x{4:0}] \"{5}\"{6}{7}", control.kind, r.x, r.y, r.width, r.height,
					control.text.Replace("\n", "\\n"), control.tooltip.Length > 0 ? " tooltip \"" + control.tooltip.Replace("\n", "\\n") + "\"" : "", control.enabled ? "" : " disabled"));
			}
		}
	}
}
