/*
 * Builds the title menu and routes each choice to a new title state. init assembles one centered
 * column over a full-height background image: the logo, the main buttons, icon buttons for credits
 * and achievements, and the version, build and studio labels. It then shows this as a panel
 * shifted right by a margin. Continue and Load are disabled when the save manager reports no
 * latest save. Every handler either calls setState with a newly built state or quits, and destroy
 * clears the GUI manager's panels.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TitleStateMain : TitleState
	{
		public TitleStateMain() {
		}
      
        public override void init() {
           
			// create main layout
			GuiFrameLayout mainLayout = new GuiFrameLayout(GuiFlags.None);

			// create layout for buttons
			GuiGridLayout buttonsGridLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
			buttonsGridLayout.setOuterMargin(GuiConstants.getMargin() * 2.00f);
			buttonsGridLayout.setInnerMargin(0.0f);

			// A null latest save means there is nothing to continue or load; this flag disables
			// those two buttons below.
			bool hasSavegames = Singleton<SavegameManager>.Instance.getLatestSave() != null;

			// get logo
			Texture2D gameLogo = GlobalResources.getImage(GlobalImage.GameLogo);
			// Column width and horizontal margin both follow the screen: the width comes from
			// GuiConstants' adjusted size, and the margin is 2.5% of the screen height, e.g. 27
			// pixels at 1080.
			float paddedWidth = GuiConstants.getAdjustedSize(648.0f);
			float horMargin = Screen.height * 0.025f;

			// set grid width and margin
			buttonsGridLayout.setWidth(paddedWidth);

			// add space
			buttonsGridLayout.add(new GuiSpacing(1.0f, Screen.height * 0.05f));
			
			// add logo
			buttonsGridLayout.add(new GuiImage(GlobalResources.getImage(GlobalImage.GameLogo), GuiConstants.getAdjustedSize(gameLogo.height), GuiFlags.CenterHorizontally));

			// add space
			buttonsGridLayout.add(new GuiSpacing(GuiElementSize.Medium));

			// add separator
			buttonsGridLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.TitleSeparator), GuiConstants.getAdjustedSize(4.0f), GuiFlags.CenterHorizontally));

			// add space
			buttonsGridLayout.add(new GuiSpacing(GuiElementSize.Medium));

			// add main menu options
			addMainOption(buttonsGridLayout, "menu_new_game", new MeldeMex.VoidCallback(onNewGame), true);
			addMainOption(buttonsGridLayout, "menu_continue", new MeldeMex.VoidCallback(onContinue), hasSavegames);
			addMainOption(buttonsGridLayout, "menu_load", new MeldeMex.VoidCallback(onLoad), hasSavegames);
			addMainOption(buttonsGridLayout, "menu_tutorial", new MeldeMex.VoidCallback(onTutorial), true);
			addMainOption(buttonsGridLayout, "menu_settings", new MeldeMex.VoidCallback(onSettings), true);
			addMainOption(buttonsGridLayout, "menu_quit", new MeldeMex.VoidCallback(onQuit), true);

			// add space
			buttonsGridLayout.add(new GuiSpacing(GuiElementSize.Medium));

			// add separator
			buttonsGridLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.TitleSeparator), GuiConstants.getAdjustedSize(4.0f), GuiFlags.CenterHorizontally));

			// add Settings and credits menus
			buttonsGridLayout.add(new GuiSpacing(GuiElementSize.Large));
			// Holds the credits and achievements buttons together as one element of the main
			// column.
			GuiGridLayout secondaryOptions = new GuiGridLayout(-1, GuiFlags.CenterHorizontally);
			secondaryOptions.setOuterMargin(GuiConstants.getMargin() * 2.00f);
			addSecondaryOption(secondaryOptions, "menu_credits", Icon.Credits, new MeldeMex.VoidCallback(onCredits), true);
			addSecondaryOption(secondaryOptions, "menu_achievements", Icon.Achievements, new MeldeMex.VoidCallback(onAchievements), true);

			buttonsGridLayout.add(secondaryOptions);

			// add space
			buttonsGridLayout.add(new GuiSpacing(GuiElementSize.Medium));

			GuiLabel gameVersion = new GuiLabel("0.5.2", GuiElementSize.Small, GuiFlags.Shadow);
			gameVersion.setTextColor(GuiSettings.Instance.TextColorDark);
			buttonsGridLayout.add(gameVersion);

			GuiLabel buildLabel = new GuiLabel(Util.getBuildDateString(), GuiElementSize.VerySmall, GuiFlags.Shadow);
			buildLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			buttonsGridLayout.add(buildLabel);

			GuiLabel studio = new GuiLabel(GameApi.Instance.getName(), GuiElementSize.VerySmall, GuiFlags.Shadow);
			studio.setTextColor(GuiSettings.Instance.TextColorDark);
			buttonsGridLayout.add(studio);


			// add to main
			mainLayout.setMargin(0.0f);
			// The background image is sized to the full screen height, and the button column is
			// added on top of it in the same frame layout.
			mainLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.TitleBackground), Screen.height, GuiFlags.None));
			mainLayout.add(buttonsGridLayout);
		
			// show ui
			GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(mainLayout, null, AlignmentFlags.None, GuiPanelFlags.NoBackground);
			// Shifts the whole menu right by horMargin from the screen's left edge.
			panel.setPosition(new Vector2(horMargin, 0.0f));
		}

		/// <summary>
		/// Creates a large, left-aligned text button with hover colors and an enter sound. A
		/// disabled option is still added, but wrapped in a GuiModifier with enabled set to false,
		/// so the menu keeps its layout either way.
		/// </summary>
		private void addMainOption(GuiGridLayout gridLayout, string id, VoidCallback callback, bool enabled = true) {

			GuiButton button = new GuiButton(StringList.get(id), GuiElementSize.Large, callback, 0.0f, GuiFlags.CenterHorizontally);
			button.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
			button.setSkinFont(SkinFont.Normal);
			button.setTextColor(GuiSettings.Instance.ButtonTextColor);
			button.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
			button.setTextAlignment(TextAnchor.MiddleLeft);
			button.setTextOffset(Mathf.Round(GuiConstants.getAdjustedSize(32)));
			button.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(22)));
			if (enabled) {
				gridLayout.add(button);
			} else {
				gridLayout.add(new GuiModifier(button, false));
			}
		}

		/// <summary>
		/// Creates a small icon-and-text button on a black background. It is always wrapped in a
		/// GuiModifier that applies the icon color and the enabled flag.
		/// </summary>
		private void addSecondaryOption(GuiGridLayout gridLayout, string id, Icon icon, VoidCallback callback, bool enabled = true) {

			GuiButton button = new GuiButton(GlobalResources.getIcon(icon), StringList.get(id), GuiElementSize.Small, callback, 0.0f, GuiFlags.None);
			button.setBackground(Texture2D.blackTexture);
			gridLayout.add(new GuiModifier(button, enabled, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
		}

        public override void destroy() {
            Singleton<GuiManager>.Instance.clear();
        }
		
		public void onNewGame() {

			// Scenario selection opens directly once the tutorial is done or the profile has at
			// least 3 normal-mode milestones. Otherwise a confirm dialog advising the tutorial is
			// shown, offering onTutorial and setStateScenarioSelect as its two callbacks.
			if (Singleton<Profile>.Instance.isTutorialCompleted() || Singleton<Profile>.Instance.getTotalMilestones(GameModeType.Normal) >= 3) {
				setStateScenarioSelect();
			} else {
				new GuiConfirmDialog(StringList.get("tutorial_advice"), onTutorial, setStateScenarioSelect);
			}
		}
		
		private void setStateScenarioSelect() {
			// A new game always opens scenario selection in the Freeplay category.
			setState(new TitleStateSelectScenario(ScenarioCategory.Freeplay));
		}
		
        public void onContinue() {

            // Only reachable with the Continue button enabled, which requires a non-null latest
            // save.
            setState(new TitleStateStartGame(new GameParameters(Singleton<SavegameManager>.Instance.getLatestSave())));
        }
		
		public void onLoad() {
			setState(new TitleStateLoad());
		}
		
		public void onTutorial() {
			// Starts the tutorial scenario directly at location 0 in normal mode, with a localized
			// settlement name and null for the final argument, skipping the details screen.
			setState(new TitleStateStartGame(new GameParameters(Scenario.TutorialPath, 0, StringList.get("tutorial_settlement_name"), GameModeType.Normal, null)));
		}
		
		public void onSettings() {
			setState(new TitleStateSettings());
		}

		public void onCredits() {
			setState(new TitleStateCredits());
		}
		
		public void onAchievements() {
            setState(new TitleStateAchievements());
		}
		
		public void onQuit() {
			Util.quitApplication();
		}
	}
}
