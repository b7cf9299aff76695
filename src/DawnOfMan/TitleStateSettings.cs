/*
 * init builds a two-column grid of labels and controls, each control starting from the current
 * Settings value. Every callback writes its value into the Settings singleton. onBack finishes the
 * state: it saves, applies the video settings, reloads the language, then moves to the main title
 * state. onControls moves to the controls state without those steps. destroy clears every
 * GuiManager panel.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Title state for the video, sound and language settings. Vsync, the frame limit,
	/// anti-aliasing and the volumes apply as they change; quality, resolution and language when
	/// leaving, which also saves them.
	/// </summary>
	public class TitleStateSettings : TitleState
	{
		/// <summary>
		/// 0 leaves the frame rate to the platform.
		/// </summary>
		private static readonly int[] FpsLimits = new int[] { 0, 30, 60, 120 };

		/// <summary>
		/// Taken from Screen.resolutions in init; onResolutionChanged indexes this array with the
		/// selector index, so options and array must keep the same order.
		/// </summary>
		private Resolution[] mResolutions;

		public override void init()
		{
			Settings settings = Settings.Instance;

			GuiGridLayout settingsLayout = new GuiGridLayout(2);
			settingsLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			settingsLayout.setOuterMargin(GuiConstants.getMargin());

			// The quality levels are named by their extra quality settings, one per level.
			ExtraQualitySettings[] qualities = ExtraQualitySettingsBehaviour.Instance.Settings;
			string[] qualityOptions = new string[qualities.Length];
			for (int i = 0; i < qualities.Length; i++)
			{
				qualityOptions[i] = qualities[i].Name;
			}
			// The selector index is passed as the quality level, so level i must match
			// qualities[i].
			addRow(settingsLayout, "settings_quality", createSelector(qualityOptions, settings.getQualityLevel(), onQualityChanged));

			mResolutions = Screen.resolutions;
			Vector2i resolution = settings.getResolution();
			string[] resolutionOptions = new string[mResolutions.Length];
			// If the saved resolution matches none of the listed ones, the selector starts on
			// entry 0 without changing the setting; for a saved 1366 x 768 that isn't listed, the
			// first resolution is shown.
			int resolutionIndex = 0;
			for (int i = 0; i < mResolutions.Length; i++)
			{
				resolutionOptions[i] = mResolutions[i].width + " x " + mResolutions[i].height;
				if (mResolutions[i].width == resolution.x && mResolutions[i].height == resolution.y)
				{
					resolutionIndex = i;
				}
			}
			addRow(settingsLayout, "settings_resolution", createSelector(resolutionOptions, resolutionIndex, onResolutionChanged));

			addRow(settingsLayout, "settings_vsync", createToggle(settings.getVSync(), onVSyncChanged));

			string[] fpsOptions = new string[FpsLimits.Length];
			// Same fallback: a saved limit of 60 selects index 2, while a limit not in FpsLimits
			// shows index 0, the no-limit entry.
			int fpsIndex = 0;
			for (int i = 0; i < FpsLimits.Length; i++)
			{
				// The 0 entry gets the localised no-limit text instead of a number.
				fpsOptions[i] = FpsLimits[i] > 0 ? FpsLimits[i].ToString() : StringList.get("settings_no_limit");
				if (FpsLimits[i] == settings.getFpsLimit())
				{
					fpsIndex = i;
				}
			}
			addRow(settingsLayout, "settings_fps_limit", createSelector(fpsOptions, fpsIndex, onFpsLimitChanged));

			addRow(settingsLayout, "settings_anti_aliasing", createToggle(settings.getAntiAliasing(), onAntiAliasingChanged));
			addRow(settingsLayout, "settings_music_volume", createSlider(settings.getMusicVolume(), settings.setMusicVolume));
			addRow(settingsLayout, "settings_sfx_volume", createSlider(settings.getSfxVolume(), settings.setSfxVolume));

			string[] languages = Settings.DefaultLanguages;
			string[] languageOptions = new string[languages.Length];
			// A saved language that isn't in DefaultLanguages falls back to the first one.
			int languageIndex = 0;
			for (int i = 0; i < languages.Length; i++)
			{
				// Each option is localised through a key built from the code, "language_" plus the
				// language name.
				languageOptions[i] = StringList.get("language_" + languages[i]);
				if (languages[i] == settings.getLanguage())
				{
					languageIndex = i;
				}
			}
			addRow(settingsLayout, "settings_language", createSelector(languageOptions, languageIndex, onLanguageChanged));

			GuiGridLayout layoutOuter = new GuiGridLayout(1);
			layoutOuter.add(settingsLayout);
			layoutOuter.add(GuiUtil.createMenuButton(StringList.get("controls"), new VoidCallback(onControls)));
			layoutOuter.add(GuiUtil.createBackButton(new VoidCallback(onBack)));

			GuiPanel panel = GuiManager.Instance.createPanel(layoutOuter, StringList.get("menu_settings"), AlignmentFlags.None);
			panel.setTitleSize(GuiElementSize.Huge);
			panel.setTitleColor(GuiSettings.Instance.TextColorTitles);
		}

		private void addRow(GuiLayout layout, string id, GuiElement control)
		{
			GuiLabel label = new GuiLabel(StringList.get(id), GuiElementSize.Medium);
			// The label column is 30% of the screen height wide, so it scales with the resolution.
			label.setWidth(Screen.height * 0.3f);
			label.setTextColor(GuiSettings.Instance.TextColorDark);
			layout.add(label);
			layout.add(control);
		}

		private GuiElement createSelector(string[] options, int selectedOption, SelectorChangedCallback callback)
		{
			GuiSelector selector = new GuiSelector(options, selectedOption, GuiElementSize.Small, GuiFlags.None, callback);
			selector.setArrowColor(GuiSettings.Instance.TextColorDark);
			selector.setTextColor(GuiSettings.Instance.TextColor);
			return selector;
		}

		private GuiElement createToggle(bool value, ToggleCallback callback)
		{
			GuiToggle toggle = new GuiToggle(GuiElementSize.Medium, callback);
			toggle.setValue(value);
			return toggle;
		}

		private GuiElement createSlider(float value, FloatParameterCallback callback)
		{
			GuiSlider slider = new GuiSlider(callback, GuiElementSize.Small);
			slider.setValue(value);
			return slider;
		}

		public override void destroy()
		{
			// Clears all panels, this state's included.
			GuiManager.Instance.clear();
		}

		private void onQualityChanged(GuiSelector selector, object tag, int value)
		{
			Settings.Instance.setQualityLevel(value);
		}

		private void onResolutionChanged(GuiSelector selector, object tag, int value)
		{
			Settings.Instance.setResolution(new Vector2i(mResolutions[value].width, mResolutions[value].height));
		}

		private void onVSyncChanged(object tag, bool active)
		{
			Settings.Instance.setVSync(active);
		}

		private void onFpsLimitChanged(GuiSelector selector, object tag, int value)
		{
			// The selector's index is the position in FpsLimits, so the options built in init must
			// keep that order.
			Settings.Instance.setFpsLimit(FpsLimits[value]);
		}

		private void onAntiAliasingChanged(object tag, bool active)
		{
			Settings.Instance.setAntiAliasing(active);
		}

		private void onLanguageChanged(GuiSelector selector, object tag, int value)
		{
			// The index maps back through DefaultLanguages, in the order used to build the
			// options.
			Settings.Instance.setLanguage(Settings.DefaultLanguages[value]);
		}

		private void onControls()
		{
			// Leaves without the save, apply and language reload that onBack does.
			setState(new TitleStateControls());
		}

		private void onBack()
		{
			Settings settings = Settings.Instance;
			settings.save();
			settings.applyVideoSettings();
			// The menus are built again in the chosen language.
			settings.loadLanguage(settings.getLanguage());
			setState(new TitleStateMain());
		}
	}
}
