/*
 * Shows one scenario's details and collects the settings needed to start it. init derives
 * localization keys and a map image path from the scenario name and path, then lays out the map
 * beside the description. It adds a settlement-name box, a location selector and a game-mode
 * selector only when the metadata allows them. A location pin click and a location selector change
 * both go through onLocationSelected, which rebuilds the map layer and syncs the selector. onPlay
 * packs the choices into GameParameters for TitleStateStartGame, and onBack returns to scenario
 * selection in the same category.
 */
using System;
using System.IO;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TitleStateScenarioDetails : TitleState
	{
		private const int DescriptionFontSize = 19;
		private const float LabelWidth = 220;
		/// <summary>
		/// Selector and text box widths are this many times their own height.
		/// </summary>
		private const float SelectorRatio = 10.0f;
		/// <summary>
		/// Base width, before adjustment, shared by the description labels and the map image.
		/// </summary>
		private const float TextWidth = 520.0f;

		private ScenarioCategory mScenarioCategory;
		private Texture2D mMap;
		private GuiFrameLayout mLocationLayout;
		
		private GuiSelector mGameModeSelector;
		private GuiSelector mLocationSelector;
		private GuiTextBox mTextBox;

		/// <summary>
		/// Index into mScenarioMetadata.Locations. It stays 0 unless the scenario has more than one
		/// location.
		/// </summary>
		private int mSelectedLocation = 0;

		private ScenarioMetadata mScenarioMetadata;
		private string mRelativePath;

		private string mName;
		
		/// <summary>
		/// The category is kept only so onBack can reopen scenario selection in it.
		/// </summary>
		public TitleStateScenarioDetails(string relativePath, string name, ScenarioMetadata metadata, ScenarioCategory scenarioCategory) {
			mRelativePath = relativePath;
			mName = name;
			mScenarioCategory = scenarioCategory;
			mScenarioMetadata = metadata;
		}
		
		public override void init() {

			///////////// create details /////////////

			//background
			GuiGridLayout backgroundGridLayout = new GuiGridLayout(1);
			backgroundGridLayout.setOuterMargin(0.0f);

			//base layout
			GuiGridLayout baseGridLayout = new GuiGridLayout(2, GuiFlags.Background);
			baseGridLayout.setInnerMargin(GuiConstants.getMargin() * 3.0f);

			// get sizes
			float textWidth = GuiConstants.getAdjustedSize(TextWidth);

			// get ids
			string scenarioId = Util.camelCaseToLowerCase(mName);
			// The map image is expected next to the scenario resource, named map_ followed by the
			// id.
			string mapPath = Path.GetDirectoryName(mRelativePath) + "/" + "map_" + scenarioId;
			string scenarioName = StringList.get("scenario_" + scenarioId);
			string scenarioDescription = StringList.get("scenario_" + scenarioId + "_description");
			string scenarioContext = StringList.get("scenario_" + scenarioId + "_context");

			// get map
			mMap = ResourceUtil.tryLoad<Texture2D>(mapPath);
			// If no map image exists, the same path is retried with image in place of map; a black
			// texture is the last fallback, so mMap is never null afterwards.
			if(mMap == null) {
				mapPath = mapPath.Replace("map", "image");
				mMap = ResourceUtil.tryLoad<Texture2D>(mapPath);
			}
			if(mMap == null) {
				mMap = Constants.getBlackTexture();
			}

			// create details grid
			float gridMargin = GuiConstants.getMargin();
			GuiGridLayout detailsGridLayout = new GuiGridLayout(1);
			detailsGridLayout.setOuterMargin(gridMargin * 0.5f);
			detailsGridLayout.setInnerMargin(gridMargin * 0.5f);

			// name
			detailsGridLayout.add(GuiUtil.createMenuSubtitle(scenarioName, GuiFlags.AutoSize));

			// add separator
			detailsGridLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.LocationSelectSeparator), GuiConstants.getAdjustedSize(4.0f), GuiFlags.None));

			// add space
			detailsGridLayout.add(new GuiSpacing(GuiConstants.getMargin(), 1.0f));

			// description
			GuiLabel descriptionLabel = new GuiLabel(scenarioDescription, GuiElementSize.Small, GuiFlags.AutoHeight, textWidth);
			descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			descriptionLabel.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(DescriptionFontSize)));
			detailsGridLayout.add(descriptionLabel);

			//context
			GuiLabel contextLabel = new GuiLabel(scenarioContext, GuiElementSize.Small, GuiFlags.AutoHeight, textWidth);
			contextLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			contextLabel.setSkinFont(SkinFont.Normal);
			detailsGridLayout.add(contextLabel);

			// add settings
			detailsGridLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.LocationSelectSeparator), GuiConstants.getAdjustedSize(4.0f), GuiFlags.None));
			detailsGridLayout.add(createTextBoxLayout());

			// The location selector, and a random starting location from 0 to Length-1, apply only
			// when there are at least two locations.
			if (mScenarioMetadata.Locations != null && mScenarioMetadata.Locations.Length > 1) {
				mSelectedLocation = Singleton<RandomGenerator>.Instance.range(0, mScenarioMetadata.Locations.Length);
				detailsGridLayout.add(createLocationSelectorLayout());
			}

			// Without the hardcore flag no selector is made, and getSelectedGameModeType falls
			// back to Normal.
			if (mScenarioMetadata.HardcoreModeAllowed) {
				detailsGridLayout.add(createGameModeLayout());
			}

			mLocationLayout = new GuiFrameLayout();
			mLocationLayout.setMargin(0.0f);
			// This must run after createLocationSelectorLayout. The selector starts at index 0,
			// and this call moves it to the randomly chosen location.
			updateLocations();

			// add layouts
			baseGridLayout.add(mLocationLayout);
			baseGridLayout.add(detailsGridLayout);

			// create main layout
			GuiGridLayout mainGridLayout = new GuiGridLayout(2, GuiFlags.CenterHorizontally);
			mainGridLayout.setInnerMargin(GuiConstants.getMargin() * 2.0f);
			mainGridLayout.add(GuiUtil.createBackButton(new VoidCallback(onBack)));
			mainGridLayout.add(GuiUtil.createMenuButton(StringList.get("menu_start"), new VoidCallback(onPlay)));

			// build structure
			backgroundGridLayout.add(baseGridLayout);
			backgroundGridLayout.add(mainGridLayout);

			GuiGridLayout gridLayout = new GuiGridLayout(1);
			gridLayout.setMargin(0.0f);
			// Picks the title key: select_location when there are several locations,
			// scenario_details otherwise, including when Locations is null.
			string titleId = mScenarioMetadata.Locations == null || mScenarioMetadata.Locations.Length <= 1 ? "scenario_details" : "select_location";
			gridLayout.add(GuiUtil.createMenuTitle(StringList.get(titleId), GuiFlags.AutoSize));

			GuiGridLayout layout = new GuiGridLayout(1);
			layout.add(gridLayout);
			layout.add(backgroundGridLayout);
			layout.setInnerMargin(GuiConstants.getMargin());

			// show ui
			GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.None, GuiPanelFlags.None);
			panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
		}

		/// <summary>
		/// Rebuilds the map layer from scratch: the framed map image, then one pin button per
		/// location when there are several. The pin at the selected index uses the selected icon.
		/// Finally, the selector is moved to the same index if one exists.
		/// </summary>
		private void updateLocations() {

			mLocationLayout.clear();

			GuiFrameLayout imageFrameLayout = new GuiFrameLayout(GuiFlags.None);
			imageFrameLayout.setMargin(1.0f);
			float textWidth = GuiConstants.getAdjustedSize(TextWidth);
			// The image keeps a 3:2 ratio; with an adjusted width of 520 it is about 346.7 high.
			imageFrameLayout.setElement(new GuiImage(mMap, textWidth, textWidth / 1.5f, GuiFlags.None));

			mLocationLayout.add(imageFrameLayout);
			mLocationLayout.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame), BackgroundType.Mosaic);
			
			if (mScenarioMetadata.Locations != null && mScenarioMetadata.Locations.Length > 1) {
				
				for(int i = 0; i < mScenarioMetadata.Locations.Length; i++) {
					
					// get location
					ScenarioLocation location = mScenarioMetadata.Locations[i];

					// create button
					string buttonText = StringList.get(location.Id);
					Icon icon = (mSelectedLocation == i) ? Icon.LocationSelected : Icon.LocationCircle;
					// Each pin passes its index i as the tag, which onLocationSelected reads back
					// as the new selection.
					GuiButton locationButton = new GuiButton(null, buttonText, GuiElementSize.Medium, new VoidParameterCallback(onLocationSelected), i, 0.0f, GuiFlags.AutoHeight | GuiFlags.Centered);
					locationButton.setBackground(GlobalResources.getIcon(icon));
					locationButton.setHoverBackground(GlobalResources.getIcon(Icon.LocationHover));
					locationButton.setActiveBackground(GlobalResources.getIcon(Icon.LocationActive));

					// create layout
					Vector2 locationOffset = Vector2.Scale(location.MapLocation, mLocationLayout.getSize());
					mLocationLayout.add(new GuiOffsetLayout(locationButton, locationOffset));
				}
			}

			if (mLocationSelector != null) {
				mLocationSelector.setSelectedOptionIndex(mSelectedLocation);
			}
		}

		/// <summary>
		/// Always returns a layout, empty when custom names are not allowed. In that case mTextBox
		/// stays null and launchScenario sends an empty name.
		/// </summary>
		private GuiGridLayout createTextBoxLayout() {

			GuiGridLayout layout = new GuiGridLayout(-1);
			layout.setOuterMargin(0.0f);

			if (mScenarioMetadata.CustomSettlementNameAllowed) {

				// title
				GuiLabel titleLabel = new GuiLabel(StringList.get("settlement_name"), GuiElementSize.Small, GuiFlags.ShadowWhite | GuiFlags.AutoSize, GuiConstants.getAdjustedSize(LabelWidth));
				titleLabel.setTextColor(GuiSettings.Instance.TextColor);
				layout.add(titleLabel);

				// text box
				mTextBox = new GuiTextBox(Singleton<NameGenerator>.Instance.generateSettlement(), GuiElementSize.Small, GuiFlags.ShadowDark);
				mTextBox.setTextColor(GuiSettings.Instance.TextColor);
				mTextBox.setMaxCharacters(20);
				mTextBox.setWidth(mTextBox.getHeight() * SelectorRatio);
				layout.add(mTextBox);
			}

			return layout;
		}

		/// <summary>
		/// Builds the game-mode label and selector, then sets the tooltip. updateGameModeLabel
		/// needs mGameModeSelector, so it is called only after the selector exists.
		/// </summary>
		private GuiGridLayout createGameModeLayout() {

			GuiGridLayout layout = new GuiGridLayout(-1);
			layout.setOuterMargin(0.0f);

			// label
			GuiLabel titleLabel = new GuiLabel(StringList.get("game_mode"), GuiElementSize.Small, GuiFlags.ShadowWhite | GuiFlags.AutoHeight, GuiConstants.getAdjustedSize(LabelWidth));
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(titleLabel);

			// difficulty selector
			string[] options = new string[2];
			for (int i = 0; i < options.Length; i++) {
				var option = (GameModeType)i;
				var optionId = "game_mode_" + Util.camelCaseToLowerCase(option.ToString());
				options[i] = StringList.get(optionId);
			}
			mGameModeSelector = new GuiSelector(options, 0, GuiElementSize.Small, GuiFlags.None, new MeldeMex.SelectorChangedCallback(onGameModeUpdated));
			mGameModeSelector.setArrowColor(GuiSettings.Instance.TextColorDark);
			mGameModeSelector.setTextColor(GuiSettings.Instance.TextColor);
			mGameModeSelector.setWidth(mGameModeSelector.getHeight() * SelectorRatio);
			layout.add(mGameModeSelector);

			updateGameModeLabel();

			return layout;
		}

		/// <summary>
		/// Only called when Locations has more than one entry; each option is the localized
		/// location id, in the same order as the map pins.
		/// </summary>
		private GuiGridLayout createLocationSelectorLayout() {

			GuiGridLayout layout = new GuiGridLayout(-1);
			layout.setOuterMargin(0.0f);

			// label
			GuiLabel titleLabel = new GuiLabel(StringList.get("location"), GuiElementSize.Small, GuiFlags.ShadowWhite | GuiFlags.AutoHeight, GuiConstants.getAdjustedSize(LabelWidth));
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(titleLabel);

			// location selector
			string[] options = new string[mScenarioMetadata.Locations.Length];
			for (int i = 0; i < options.Length; i++) {
				options[i] = StringList.get(mScenarioMetadata.Locations[i].Id);
			}
			mLocationSelector = new GuiSelector(options, 0, GuiElementSize.Small, GuiFlags.None, new MeldeMex.SelectorChangedCallback(onLocationSelectorSelected));
			mLocationSelector.setArrowColor(GuiSettings.Instance.TextColorDark);
			mLocationSelector.setTextColor(GuiSettings.Instance.TextColor);
			mLocationSelector.setWidth(mLocationSelector.getHeight() * SelectorRatio);
			layout.add(mLocationSelector);

			return layout;
		}
		
		public override void destroy() {

			Singleton<GuiManager>.Instance.clear();
		}

		public void onPlay() {

			launchScenario();
		}

		private void launchScenario() {

			// Stays empty when no text box was created because the scenario does not allow custom
			// names.
			string settlementName = "";
			if (mTextBox != null) {
				settlementName = mTextBox.getText();
			}

			setState(new TitleStateStartGame(new GameParameters(mRelativePath, mSelectedLocation, settlementName, getSelectedGameModeType(), mScenarioMetadata.LoadingScreens)));
		}
						
		public void onBack() {
			setState(new TitleStateSelectScenario(mScenarioCategory));
		}

		private void onLocationSelected(object tag) {

			// The tag is cast straight to int, so callers must pass a location index;
			// updateLocations then redraws the pins and syncs the selector.
			mSelectedLocation = (int)tag;
			updateLocations();
		}

		/// <summary>
		/// Routes selector changes through the pin handler so both controls share one selected
		/// index.
		/// </summary>
		private void onLocationSelectorSelected(GuiSelector selector, object tag, int value) {

			onLocationSelected(value);
		}
		
		private GameModeType getSelectedGameModeType() {

			if (mGameModeSelector != null) {
				return (GameModeType) mGameModeSelector.getSelectedOption();
			} else {
				return GameModeType.Normal;
			}
		}

		/// <summary>
		/// Only the tooltip depends on the mode; the selection itself is read when the game is
		/// launched.
		/// </summary>
		private void onGameModeUpdated(GuiSelector selector, object tag, int value) {

			updateGameModeLabel();
		}

		private void updateGameModeLabel() {

			// The key is built from the selected mode in the same way as the option labels, with
			// _description appended.
			string key = "game_mode_" + Util.camelCaseToLowerCase(getSelectedGameModeType().ToString()) + "_description";
			mGameModeSelector.setTooltip(StringList.get(key));
		}
	}
}
