/*
 * Holds the shared look of the interface as inspector-editable fields: text and icon colors, tech
 * panel and bar colors, selection outline settings, Primal Vision overlay colors, and fonts. The
 * field defaults are fallbacks, and the values actually used come from the component stored on a
 * prefab. Instance loads that prefab on first access and hands the same component to every caller
 * afterwards.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class GuiSettings : MonoBehaviour {
		private static GuiSettings mGuiSettings;

		/// <summary>
		/// An alpha of 150 out of 255 makes the Primal Vision default colors about 59% opaque.
		/// </summary>
		private const int ColorAlpha = 150;

		/// <summary>
		/// Header attributes only group these fields in the Unity inspector. All text and icon
		/// colors default to white until set on the prefab.
		/// </summary>
		[Header("General UI colors")]
		public Color32 TextColor = Constants.ColorWhite;
		public Color32 TextColorDark = Constants.ColorWhite;
		public Color32 TextColorTitles = Constants.ColorWhite;
		public Color32 TextColorBright = Constants.ColorWhite;
		public Color32 TextColorSelectedLocation = Constants.ColorWhite;
		public Color32 IconColor = Constants.ColorWhite;
		public Color32 ButtonIconColor = Constants.ColorWhite;
		public Color32 ButtonTextColor = Constants.ColorWhite;
		public Color32 ButtonTextColorHover = Constants.ColorWhite;

		[Header("Specific UI colors")]
		public Color32 StatIconColor = Constants.ColorWhite;		
		public Color32 MessageTextColor = Constants.ColorWhite;
		public Color32 MessageIconColor = Constants.ColorWhite;

		[Header("Techs Panel")]
		public Color32 TechPanelTextUnlockedColor = Constants.ColorWhite;
		public Color32 TechPanelTextCurrentColor = Constants.ColorWhite;
		public Color32 TechPanelTextLockedColor = Constants.ColorWhite;
		public Color32 TechPanelIconUnlockedColor = Constants.ColorWhite;
		public Color32 TechPanelIconLockedColor = Constants.ColorWhite;
		public Color32 TechPanelKnowledgeIconColor = Constants.ColorWhite;
		public Color32 TechPanelKnowledgeTextColor = Constants.ColorWhite;

		[Header("Bar colors")]
		public Color32 BarNeutral = Constants.ColorWhite;
		public Color32 BarBlue = Constants.ColorCyan;
		public Color32 BarGreen = Constants.ColorGreen;
		public Color32 BarRed = Constants.ColorRed;
		public Color32 BarOrange = Constants.ColorOrange;
		public Color32 BarYellow = Constants.ColorYellow;

		[Header ("Selection")]
		public float SelectionOutlineWidth = 0.25f;
		public float SelectionCircleWidth = 0.4f;
		/// <summary>
		/// Both outline colors share one RGB value. Work-area objects use alpha 32 instead of 96,
		/// so their outline is fainter.
		/// </summary>
		public Color32 SelectionOutlineColor = new Color32(208, 189, 50, 96);
		public Color32 SelectionOutlineWorkAreaObjects = new Color32(208, 189, 50, 32);
		/// <summary>
		/// These three lines rely on Unity's implicit conversion from Color to Color32.
		/// </summary>
		public Color32 MarkerColor = Color.yellow;
		public Color32 DirectTaskColor = Color.white;
		public Color32 HighPriorityTaskColor = new Color32(255, 128, 0, 255);
		public Color32 InvalidTaskColor = Color.red;

        [Header ("Primal Vision")]
		public Color[] EntityDangerColors = new Color[5];
		public Color32 ResidentColor = new Color32(128, 255, 255, ColorAlpha);
		public Color32 ResourceColor = new Color32(128, 255, 255, ColorAlpha);
		public Color32 TreeColor = new Color32(128, 255, 255, ColorAlpha);
		public Color32 WorkAreaColor = new Color32(139, 69, 19, ColorAlpha);
		public Color32 WorkAreaSecondaryColor = new Color32(255, 255, 128, ColorAlpha);

		[Header("Fonts")]
		public FontDefinition TitleFont = null;
		public FontDefinition MainFont = null;
		public FontDefinition MainFontBold = null;
		public FontDefinition MainFontItalic = null;
		public FontDefinition SmallFont = null;

		/// <summary>
		/// Loads the prefab from Resources on first access and caches its GuiSettings component.
		/// The component is read from the prefab asset itself, with no scene instance created. If
		/// that lookup yields null, the next access tries the load again.
		/// </summary>
		public static GuiSettings Instance {
			get {
				if (mGuiSettings == null) {
					string prefabName = "Gui/PrefabGuiSettings";
					GameObject prefab = ResourceUtil.load<GameObject>(prefabName);
					mGuiSettings = prefab.GetComponent<GuiSettings>();
				}
				return mGuiSettings;
			}
		}
	}
}
