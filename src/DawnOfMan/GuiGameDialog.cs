/*
 * Base class for dialogs that own one GuiPanel; close removes the panel from GuiManager only once
 * and clears it, which is what isVisible reports.
 */
using MeldeMex;

namespace DawnOfMan {
public abstract class GuiGameDialog {
	protected GuiPanel mPanel;

	public virtual void close() {
		if (mPanel != null) {
			Singleton<GuiManager>.Instance.removePanel(mPanel);
			mPanel = null;
		}
	}

	public bool isVisible() {
		return mPanel != null;
	}
}
}
