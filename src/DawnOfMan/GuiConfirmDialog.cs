/*
 * Builds a modal yes/no panel with the given text in a tiled box above a two-column button row.
 * Each button removes the panel first and then runs its own callback, if one was supplied. Both
 * buttons share the optional enter sound.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiConfirmDialog : GuiGameDialog {
	private VoidCallback mYesCallback;
	private VoidCallback mNoCallback;

	public GuiConfirmDialog(string text, VoidCallback yesCallback, VoidCallback noCallback = null, SfxDefinition2D enterSound = null) {
		// create text lines
		GuiGridLayout mainLayout = new GuiGridLayout(1, GuiFlags.None);
		mainLayout.setOuterMargin(GuiConstants.getMargin() * 2);
		mainLayout.setInnerMargin(GuiConstants.getMargin());
		GuiLabel label = new GuiLabel(text, GuiElementSize.Small, GuiFlags.CenterHorizontally | GuiFlags.CenterVertically, Screen.height * 0.395f);
		label.setTextColor(GuiSettings.Instance.TextColor);
		GuiGridLayout box = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
		box.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
		box.add(label);
		box.add(new GuiSpacing(GuiElementSize.Medium));
		// room for dialog
		mainLayout.add(box);
		// buttons
		GuiGridLayout buttonLayout = new GuiGridLayout(2, GuiFlags.None);
		buttonLayout.setOuterMargin(0.0f);
		buttonLayout.setInnerMargin(GuiConstants.getMargin());
		GuiButton no = GuiUtil.createMenuButton(StringList.get("no"), onNo);
		no.setEnterSound(enterSound);
		buttonLayout.add(no);
		GuiButton yes = GuiUtil.createMenuButton(StringList.get("yes"), onYes);
		yes.setEnterSound(enterSound);
		buttonLayout.add(yes);
		mainLayout.add(buttonLayout);
		// create panel
		mPanel = Singleton<GuiManager>.Instance.createPanel(mainLayout, StringList.get("confirm_title"), AlignmentFlags.None, GuiPanelFlags.Modal);
		mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
		mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
		// store callbacks
		mYesCallback = yesCallback;
		mNoCallback = noCallback;
	}
	private void onYes() {
		// Closing before the callback means the callback runs with this panel already removed, so
		// it can open another dialog without two panels overlapping.
		close();
		if (mYesCallback != null) {
			mYesCallback();
		}
	}

	private void onNo() {
		close();
		if (mNoCallback != null) {
			mNoCallback();
		}
	}
}
}
