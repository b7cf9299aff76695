using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// The game session: creates the session's managers, loads the scenario (new, saved, or
	/// started from the scenario's own save) in stages behind the loading screen, drives the
	/// managers each frame and destroys them all when it ends.
	/// </summary>
	public class GameStateGame : GameState
	{
		/// <summary>
		/// What a save holds: the live managers that write themselves, so loading fills the
		/// instances already here, and the location index the scenario is rebuilt from.
		/// </summary>
		public class SaveState
		{
			public int LocationIndex = 0;
			public GameModeManager GameModeManager;
			public TerrainManager TerrainManager;
			public GameCamera GameCamera;
			public EntityManager EntityManager;
			public BankManager BankManager;
			public TaskManager TaskManager;
			public SettlementManager SettlementManager;
			public KnowledgeManager KnowledgeManager;
			public EventManager EventManager;
			public GoalManager GoalManager;
			public MilestoneManager MilestoneManager;
			public LimitsManager LimitsManager;
			public FaunaManager FaunaManager;
			public SeasonManager SeasonManager;
			public DisasterManager DisasterManager;
			public DiseaseManager DiseaseManager;
			public AttackManager AttackManager;
			public ChartsManager ChartsManager;
			public GameStatsManager GameStatsManager;
			public HintManager HintManager;
			public WarningManager WarningManager;
			public MarkerManager MarkerManager;
			public GameGuiManager GameGuiManager;
		}

		private const string LoadingScreensFolder = "Main/LoadingScreens/";

		private GameParameters mGameParameters;
		private SaveState mSaveState = new SaveState();
		private LoadingStages mLoadingStages = new LoadingStages();
		private List<VoidCallback> mDestroyCallbacks = new List<VoidCallback>();

		private TimeManager mTimeManager;
		private ParticleManager mParticleManager;
		private Scenario mScenario;
		private EntityTypeManager mEntityTypeManager;
		private NavigationGraph mNavigationGraph;
		private Selection mSelection;
		private HelpManager mHelpManager;
		private PrimalVisionManager mPrimalVisionManager;

		private string mScenarioPath;
		private Texture2D mLoadingScreen;
		private float mTerrainProgress = 0.0f;
		private float mNavigationProgress = 0.0f;

		public GameStateGame(GameParameters gameParameters)
		{
			mGameParameters = gameParameters;

			// Each stage starts only once the one before has returned true.
			mLoadingStages.add(loadState);
			mLoadingStages.add(loadScenario);
			mLoadingStages.add(loadEntityTypes);
			mLoadingStages.add(loadTerrain);
			mLoadingStages.add(initNavigation);
			mLoadingStages.add(loadNavigation);
			mLoadingStages.add(initGame);
		}

		public override void init()
		{
			string[] loadingScreens = mGameParameters.getLoadingScreens();
			string loadingScreen = Scenario.DefaultLoadingScreen;
			if (loadingScreens != null && loadingScreens.Length > 0)
			{
				loadingScreen = loadingScreens[Singleton<RandomGenerator>.Instance.range(0, loadingScreens.Length)];
			}
			mLoadingScreen = ResourceUtil.load<Texture2D>(LoadingScreensFolder + loadingScreen);

			// The constructors need no other manager except where passed in; the camera needs the
			// settings and primal vision the global resources.
			mTimeManager = add(new TimeManager());
			mParticleManager = add(new ParticleManager());
			mScenario = add(new Scenario());
			mSaveState.GameCamera = add(new GameCamera());
			mSaveState.TerrainManager = add(new TerrainManager());
			mEntityTypeManager = add(new EntityTypeManager());
			add(new EntityTypeConstants());
			mSaveState.GameModeManager = add(new GameModeManager());
			mNavigationGraph = new NavigationGraph();
			mSaveState.EntityManager = add(new EntityManager(mNavigationGraph));
			mSaveState.BankManager = add(new BankManager());
			mSaveState.GameGuiManager = add(new GameGuiManager());
			mSelection = add(new Selection(mSaveState.EntityManager, mSaveState.BankManager, mSaveState.GameGuiManager));
			mSaveState.TaskManager = add(new TaskManager());
			mSaveState.SettlementManager = add(new SettlementManager());
			mSaveState.KnowledgeManager = add(new KnowledgeManager());
			mSaveState.EventManager = add(new EventManager());
			mSaveState.GoalManager = add(new GoalManager());
			mSaveState.MilestoneManager = add(new MilestoneManager());
			mSaveState.LimitsManager = add(new LimitsManager());
			mSaveState.FaunaManager = add(new FaunaManager());
			mSaveState.SeasonManager = add(new SeasonManager());
			mSaveState.DisasterManager = add(new DisasterManager());
			mSaveState.DiseaseManager = add(new DiseaseManager());
			mSaveState.AttackManager = add(new AttackManager());
			mSaveState.ChartsManager = add(new ChartsManager());
			mSaveState.GameStatsManager = add(new GameStatsManager());
			mSaveState.HintManager = add(new HintManager());
			mSaveState.WarningManager = add(new WarningManager());
			mSaveState.MarkerManager = add(new MarkerManager());
			mHelpManager = add(new HelpManager());
			// Last, so it is destroyed first: turning primal vision off uses the selection, the
			// game mode, the time, the entities, the particles and the camera.
			mPrimalVisionManager = add(new PrimalVisionManager());
		}

		/// <summary>
		/// Keeps the manager for destroy, which goes in reverse order of creation.
		/// </summary>
		private T add<T>(T manager) where T : TransientSingleton<T>
		{
			mDestroyCallbacks.Add(manager.destroy);
			return manager;
		}

		public override void destroy()
		{
			Singleton<SavegameManager>.Instance.endGame();

			for (int i = mDestroyCallbacks.Count - 1; i >= 0; i--)
			{
				mDestroyCallbacks[i]();
			}
			mDestroyCallbacks.Clear();

			GuiManager guiManager = Singleton<GuiManager>.Instance;
			guiManager.clear();
			guiManager.setTooltipCallback(guiManager.tooltipStringToLayout);
			Singleton<SfxPlayer>.Instance.stopAllLoopingSounds();
			Singleton<MusicPlayer>.Instance.stop();
		}

		#region loading
		/// <summary>
		/// A save is read first, since the location index the scenario needs is in it.
		/// </summary>
		private bool loadState()
		{
			LaunchMode launchMode = mGameParameters.getLaunchMode();
			mScenarioPath = mGameParameters.getScenarioPath();
			mSaveState.LocationIndex = mGameParameters.getLocationIndex();

			if (launchMode == LaunchMode.LoadGame)
			{
				Savegame savegame = loadSavegame(GameUtil.getSavesFolder() + "/" + mGameParameters.getSavegameName());
				mScenarioPath = Scenario.getScenarioPath(savegame.ScenarioId);
			}
			else if (launchMode == LaunchMode.NewSaveScenario)
			{
				// The scenario's own save is the starting state.
				loadSavegame(mScenarioPath.Replace(".scn", ".sav"));
			}
			return true;
		}

		/// <summary>
		/// The managers in the save state must already be there: the Deserializer fills a
		/// self-serializing field's instance rather than creating one.
		/// </summary>
		private Savegame loadSavegame(string path)
		{
			Savegame savegame = new Savegame(mSaveState);
			Deserializer deserializer = new Deserializer(path);
			deserializer.deserialize(savegame);
			deserializer.close();
			return savegame;
		}

		private bool loadScenario()
		{
			TerrainManager terrainManager = mSaveState.TerrainManager;
			// Gives the terrain its environment, size and location.
			mScenario.load(mScenarioPath, mSaveState.LocationIndex);

			if (mGameParameters.getLaunchMode() == LaunchMode.NewGame)
			{
				terrainManager.initState(mScenario.getStartingConditions());
			}

			ExtraQualitySettings quality = ExtraQualitySettingsBehaviour.Instance.getCurrent();
			terrainManager.init(quality.DetailDistance, quality.DetailDensity);
			return true;
		}

		/// <summary>
		/// After TerrainManager.init, whose tree prototypes become plant types.
		/// </summary>
		private bool loadEntityTypes()
		{
			mEntityTypeManager.load();
			return true;
		}

		private bool loadTerrain()
		{
			TerrainManager terrainManager = mSaveState.TerrainManager;
			terrainManager.updateLoad();
			mTerrainProgress = terrainManager.getLoadProgress();
			return terrainManager.isLoaded();
		}

		/// <summary>
		/// Over the playable area on the placement grid; its nodes are cast onto the terrain and
		/// water colliders that the terrain's stages created.
		/// </summary>
		private bool initNavigation()
		{
			TerrainManager terrainManager = mSaveState.TerrainManager;
			Vector3 terrainSize = terrainManager.getTerrainSize();
			float margin = TerrainConstants.PlayableAreaMargin;
			mNavigationGraph.init(new Vector2(margin, margin), new Vector2(terrainSize.x - margin, terrainSize.z - margin),
				Structure.PlacementCellSize, TerrainConstants.TerrainLayerIndex, TerrainConstants.WaterPlaneLayerIndex,
				terrainManager.getTerrain().hasEdibleDetail);
			return true;
		}

		private bool loadNavigation()
		{
			mNavigationGraph.updateLoad();
			mNavigationProgress = mNavigationGraph.getLoadProgress();
			return mNavigationGraph.isLoaded();
		}

		/// <summary>
		/// A new game sets up each manager's state, a loaded one has it from the save; then every
		/// manager is initialised and the scenario's events run.
		/// </summary>
		private bool initGame()
		{
			SaveState s = mSaveState;
			LaunchMode launchMode = mGameParameters.getLaunchMode();
			Vector3 terrainSize = s.TerrainManager.getTerrainSize();
			float margin = TerrainConstants.PlayableAreaMargin;

			// Props block their nodes; the banks come from the generated terrain.
			s.TerrainManager.initNavigation();
			s.BankManager.init();

			if (launchMode != LaunchMode.LoadGame)
			{
				s.GameModeManager.initState(mGameParameters.getGameModeType());
			}
			s.GameModeManager.init();
			if (launchMode == LaunchMode.NewGame)
			{
				s.SettlementManager.initState(mGameParameters.getSettlementName());
			}
			// The ground the start location cannot reach is switched off before the entities block
			// their nodes, so no one is placed or sent there.
			mNavigationGraph.deleteInnaccesible(s.SettlementManager.getStartLocation());
			// Before anything queries or creates entities.
			s.EntityManager.init();

			if (launchMode == LaunchMode.NewGame)
			{
				StartingConditions startingConditions = mScenario.getStartingConditions();
				s.GameCamera.initState(s.SettlementManager.getStartLocation());
				s.KnowledgeManager.initState();
				s.EventManager.initState();
				s.MilestoneManager.initState();
				s.LimitsManager.initState();
				s.SeasonManager.initState(startingConditions);
				s.DisasterManager.initState();
				s.DiseaseManager.initState();
				s.AttackManager.initState();
			}
			else
			{
				// Aligns the saved events with the scenario's.
				s.EventManager.init();
			}

			// Tasks refer to entities, the seasons set the entities' shaders.
			s.TaskManager.init();
			s.FaunaManager.init();
			s.SeasonManager.init();
			s.DisasterManager.init();
			s.DiseaseManager.init();
			s.AttackManager.init();
			s.ChartsManager.init();
			// Hints link to help topics.
			mHelpManager.init(mEntityTypeManager);
			s.HintManager.init();
			s.GameCamera.init(new Vector3(margin, 0.0f, margin), new Vector3(terrainSize.x - margin, 0.0f, terrainSize.z - margin));
			// Creates the message log; the goals panel needs it.
			s.GameGuiManager.init();
			s.GoalManager.init();

			Singleton<GuiManager>.Instance.setTooltipCallback(s.GameGuiManager.tooltipStringToLayout);
			Singleton<SfxPlayer>.Instance.setCamera(s.GameCamera.getCameraComponent());
			Singleton<SavegameManager>.Instance.initGame(s);

			if (launchMode == LaunchMode.NewGame)
			{
				s.EventManager.onNewGame();
			}
			else
			{
				s.EventManager.onLoadGame();
			}
			return true;
		}

		public override void updateLoad()
		{
			mLoadingStages.updateLoad();
		}

		public override bool isLoaded()
		{
			return mLoadingStages.isLoaded();
		}

		/// <summary>
		/// The own stages, the terrain's and the navigation graph's count alike.
		/// </summary>
		public override float getLoadProgress()
		{
			return (mLoadingStages.getProgress() + mTerrainProgress + mNavigationProgress) / 3.0f;
		}

		public override bool requiresLoadingScreen()
		{
			return true;
		}

		public override Texture2D getLoadingScreen()
		{
			return mLoadingScreen;
		}
		#endregion

		public override void onReady()
		{
			AudioListGameMusic music = AudioList<AudioListGameMusic>.Instance;
			MusicPlayer musicPlayer = Singleton<MusicPlayer>.Instance;
			Playlist playlist = new Playlist();
			for (int i = 0; i < music.GameMusic.Length; i++)
			{
				playlist.add(music.GameMusic[i]);
			}
			musicPlayer.setPlaylist(AudioListGameMusic.GamePlaylist, playlist);
			musicPlayer.setPlaylist(AudioListGameMusic.TensionPlaylist, music.TensionMusic);
			musicPlayer.setPlaylist(AudioListGameMusic.ExtremeTensionPlaylist, music.ExtremeTensionMusic);

			musicPlayer.stop();
			musicPlayer.play(AudioListGameMusic.GamePlaylist, music.SilenceTime, music.InitialSilenceTime);
		}

		#region updates
		/// <summary>
		/// Real time: input, camera, visuals and the pending save's delay.
		/// </summary>
		public override void update(float timeStep)
		{
			SaveState s = mSaveState;
			s.GameGuiManager.update(timeStep);
			s.GameCamera.update(timeStep);
			mSelection.update(timeStep);
			mPrimalVisionManager.update(timeStep);
			s.TaskManager.update();
			s.TerrainManager.update(timeStep);
			s.SeasonManager.update(timeStep);
			mParticleManager.update(timeStep);
			mNavigationGraph.update();
			Singleton<SavegameManager>.Instance.update(timeStep);

			if (s.GameGuiManager.isQuitGameRequested())
			{
				Singleton<GameManager>.Instance.setState(new GameStateTitle());
			}
		}

		/// <summary>
		/// The simulation runs on the game step, which is 0 while paused; the managers tick once
		/// every GameConstants.TimeSlicing steps, like the entities.
		/// </summary>
		public override void fixedUpdate(float timeStep, int frameIndex)
		{
			SaveState s = mSaveState;
			float gameTimeStep = timeStep * mTimeManager.getTimeScale();

			s.EntityManager.fixedUpdate(gameTimeStep, frameIndex);
			s.TaskManager.fixedUpdate(timeStep, gameTimeStep, frameIndex);
			s.SeasonManager.fixedUpdate(gameTimeStep, timeStep, frameIndex);
			s.TerrainManager.fixedUpdate(gameTimeStep, s.SeasonManager.getTimeOfYear());
			s.DisasterManager.update(gameTimeStep);
			s.GameCamera.fixedUpdate(timeStep);
			s.GameGuiManager.fixedUpdate(timeStep);
			s.EventManager.update(timeStep, gameTimeStep);
			s.GoalManager.update();
			Singleton<AchievementManager>.Instance.tick();
			Singleton<RichPresenceManager>.Instance.update();

			if (frameIndex == 0)
			{
				tick(timeStep * GameConstants.TimeSlicing, gameTimeStep * GameConstants.TimeSlicing);
			}
		}

		private void tick(float timeStep, float gameTimeStep)
		{
			SaveState s = mSaveState;
			s.SettlementManager.tick(gameTimeStep, timeStep);
			s.TaskManager.tick(gameTimeStep);
			s.SeasonManager.tick(gameTimeStep);
			s.DisasterManager.tick(gameTimeStep);
			s.DiseaseManager.tick(gameTimeStep);
			s.AttackManager.tick(gameTimeStep);
			s.BankManager.tick(gameTimeStep);
			s.ChartsManager.tick(gameTimeStep);
			s.FaunaManager.tick(gameTimeStep);
			s.WarningManager.tick(gameTimeStep);
			s.MilestoneManager.tick();
			s.MarkerManager.tick();
			s.HintManager.tick();
			s.GameGuiManager.tick();
			s.TerrainManager.tick();
			// Autosave counts real time, stopping only in a real pause.
			Singleton<SavegameManager>.Instance.tick(timeStep);
		}

		public override void onGui()
		{
			mSaveState.GameGuiManager.onGui();
			mSaveState.SettlementManager.onGui();
			mSaveState.EntityManager.onGui();
			mSaveState.TerrainManager.onGui();
		}

		/// <summary>
		/// Pending saves are written here, after the frame is drawn, for the screenshot.
		/// </summary>
		public override void onPostRender()
		{
			mSaveState.GameGuiManager.onPostRender();
			Singleton<SavegameManager>.Instance.onPostRender();
		}
		#endregion
	}
}
