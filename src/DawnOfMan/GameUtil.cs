using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Game-wide helpers: terrain projection, the game-action key checks and small text helpers.
	/// </summary>
	public static class GameUtil
	{
		/// <summary>
		/// Rays start this high and reach twice as far down, so they span any terrain height.
		/// </summary>
		private const float FloorRayHeight = 1000.0f;

		/// <summary>
		/// The point on the terrain straight below or above position. Where no terrain is hit,
		/// the position is returned unchanged.
		/// </summary>
		public static Vector3 floorPosition(Vector3 position)
		{
			Vector3 normal;
			return floorPosition(position, out normal);
		}

		/// <summary>
		/// Also gives the terrain normal there, or up where no terrain is hit.
		/// </summary>
		public static Vector3 floorPosition(Vector3 position, out Vector3 normal)
		{
			RaycastHit hitInfo;
			if (Physics.Raycast(new Vector3(position.x, FloorRayHeight, position.z), Constants.Vector3Down,
				out hitInfo, FloorRayHeight * 2.0f, TerrainConstants.TerrainLayerMask))
			{
				normal = hitInfo.normal;
				return hitInfo.point;
			}
			normal = Constants.Vector3Up;
			return position;
		}

		/// <summary>
		/// True on the frame a key bound to the action is pressed.
		/// </summary>
		public static bool isGameActionActive(GameAction gameAction)
		{
			return Singleton<Settings>.Instance.getBinding(gameAction).isActive();
		}

		/// <summary>
		/// True while a key bound to the action is held.
		/// </summary>
		public static bool isGameActionDown(GameAction gameAction)
		{
			return Singleton<Settings>.Instance.getBinding(gameAction).isDown();
		}

		/// <summary>
		/// -1, 0 or 1 from the keys held for the two actions.
		/// </summary>
		public static float getInputAxis(GameAction negative, GameAction positive)
		{
			Settings settings = Singleton<Settings>.Instance;
			return Binding.getAxis(settings.getBinding(negative), settings.getBinding(positive));
		}

		/// <summary>
		/// The action's keys in highlighted brackets, for tooltips, e.g. "(Space)".
		/// </summary>
		public static string createShortcutText(GameAction gameAction)
		{
			return Util.createShortcutText(Singleton<Settings>.Instance.getBinding(gameAction));
		}

		public static string highlightText(string text)
		{
			return "<color=" + GuiConstants.HighlightColorHex + ">" + text + "</color>";
		}

		public static string getSavesFolder()
		{
			return Util.getFilesFolder() + "/Saves";
		}
	}
}
