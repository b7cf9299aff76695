/*
 * Runs the load screen by delegating to a load/save panel in load mode. Choosing a save starts the
 * game with that save's name, and backing out returns to the main menu.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TitleStateLoad : TitleState
	{
		private GuiLoadSavePanel mGuiSaveLoadPanel;
		
		public TitleStateLoad() {
			// The panel is built here, before init, with onLoadGame as the pick callback and
			// onBack as the cancel callback.
			mGuiSaveLoadPanel = new GuiLoadSavePanel(LoadSaveMode.Load, onLoadGame, onBack);
		}
		
		public override void init() {
			mGuiSaveLoadPanel.init();
		}

		public override void update(float timeStep) {
			mGuiSaveLoadPanel.update(timeStep);
		}

		public override void destroy() {
			mGuiSaveLoadPanel = null;
			Singleton<GuiManager>.Instance.clear();
		}
		
		public void onLoadGame(object tag) {
			// The panel's tag is cast straight to string, so it must carry the savegame name.
			string savegameName = (string)tag;
			
			setState(new TitleStateStartGame(new GameParameters(savegameName)));
		}

		public void onBack() {
			setState(new TitleStateMain());
		}

		public void onQuit() {
			Util.quitApplication();
		}
	}
}
