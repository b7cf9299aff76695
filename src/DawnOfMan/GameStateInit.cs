using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// First game state: loads the settings, the profile, the save list and the global resources
	/// over as many frames as the platform needs, then hands over to the title. It has no loading
	/// screen, since the hints need the profile it loads.
	/// </summary>
	public class GameStateInit : GameState
	{
		private const string SkinFolderPath = "Gui";
		private const string NamesPath = "Main/Names/names";

		private bool mFilesRequested = false;
		private bool mLoaded = false;

		// init is left empty: GameManager's constructor enters this state before
		// Singleton<GameManager>.Instance is set, so the work starts in updateLoad.

		public override void updateLoad()
		{
			// The file helper can only be reached once the platform is ready.
			if (!GameApi.Instance.isReady())
			{
				return;
			}

			Settings settings = Singleton<Settings>.Instance;
			if (!mFilesRequested)
			{
				settings.load();
				Singleton<Profile>.Instance.load();
				Singleton<SavegameManager>.Instance.init();
				mFilesRequested = true;
			}

			if (settings.isReady() && Singleton<Profile>.Instance.isReady() && Singleton<SavegameManager>.Instance.isReady())
			{
				settings.loadLanguage(settings.getLanguage());
				settings.applyVideoSettings();

				GlobalResources.init();
				Singleton<GuiManager>.Instance.loadSkin(SkinFolderPath);
				Singleton<AchievementManager>.Instance.init();
				Singleton<NameGenerator>.Instance.init(NamesPath);
				Singleton<MusicPlayer>.Instance.setPlaylist(AudioListGlobal.TitlePlaylist, AudioList<AudioListGlobal>.Instance.TitleMusic);
				mLoaded = true;
			}
		}

		public override bool isLoaded()
		{
			return mLoaded;
		}

		public override void update(float timeStep)
		{
			// Switched here, on the first update after onReady: GameManager marks the state ready
			// right after onReady returns, which would undo setState's reset for the title.
			Singleton<GameManager>.Instance.setState(new GameStateTitle());
		}
	}
}
