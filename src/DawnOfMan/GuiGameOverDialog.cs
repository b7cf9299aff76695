/*
 * Shows a modal game-over panel with localized text and an OK button, and pauses time as soon as
 * the panel is built. Closing the dialog by any path, including the OK button, asks GameGuiManager
 * to quit the game.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiGameOverDialog : GuiGameDialog {
	public GuiGameOverDialog(SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null) {
		string title = StringList.get("game_over_title");
		// Trim drops outer whitespace, then each newline is doubled so the paragraphs are
		// separated by a blank line.
		string text = StringList.get("game_over_text").Trim().Replace("\n", "\n\n");
		GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
		layout.setOuterMargin(GuiConstants.getMargin() * 2);
		layout.setInnerMargin(GuiConstants.getMargin());
		GuiLabel label = new GuiLabel(text, GuiElementSize.Small, GuiFlags.CenterHorizontally | GuiFlags.CenterVertically, Screen.height * 0.395f);
		label.setTextColor(GuiSettings.Instance.TextColor);
		GuiGridLayout box = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
		box.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
		box.add(label);
		box.add(new GuiSpacing(GuiElementSize.Medium));
		layout.add(box);
		GuiButton button = GuiUtil.createMenuButton(StringList.get("ok"), onOk, GuiFlags.CenterHorizontally);
		button.setEnterSound(enterSound);
		button.setExitSound(exitSound);
		layout.add(button);
		// create panel
		mPanel = Singleton<GuiManager>.Instance.createPanel(layout, title, AlignmentFlags.None, GuiPanelFlags.Modal);
		mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
		mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
		// Pauses time as soon as the dialog is built.
		TransientSingleton<TimeManager>.CurrentInstance.realPause();
	}

	void onOk() {
		close();
	}

	/// <summary>
	/// The quit request comes after the base close, so the panel is already removed. The override
	/// runs on every call, so calling close again repeats the quit request even though the panel is
	/// gone.
	/// </summary>
	public override void close() {
		base.close();
		TransientSingleton<GameGuiManager>.CurrentInstance.requestQuitGame();
	}
}
}
