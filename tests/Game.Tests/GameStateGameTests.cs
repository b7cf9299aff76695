using System;
using System.Globalization;
using DawnOfMan;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The game session's load: its stages in order, and the save state that a save writes and a
	// load reads back into the live managers. The session's managers are process-wide
	// CurrentInstances, so these tests share a collection.
	[Collection("Game session")]
	public class GameStateGameTests
	{
		// Managers whose constructors need none of the game's data, as the session fills the state.
		private static GameStateGame.SaveState createSaveState()
		{
			GameStateGame.SaveState saveState = new GameStateGame.SaveState();
			saveState.GameModeManager = new GameModeManager();
			saveState.EntityManager = new EntityManager(new NavigationGraph());
			saveState.SettlementManager = new SettlementManager();
			saveState.KnowledgeManager = new KnowledgeManager();
			saveState.EventManager = new EventManager();
			saveState.SeasonManager = new SeasonManager();
			saveState.GameStatsManager = new GameStatsManager();
			return saveState;
		}

		[Fact]
		public void SaveStateLoadsBackIntoTheLiveManagers()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			GameStateGame.SaveState saved = createSaveState();
			saved.LocationIndex = 2;
			saved.GameModeManager.initState(GameModeType.Hardcore);
			saved.KnowledgeManager.setKnowledgeEnabled(false);
			saved.KnowledgeManager.setKnowledgeParameters(2.5f);
			saved.SeasonManager.setTimeOfYear(0.25f);
			saved.GameStatsManager.incrementStat(GameStat.MigrantsArrived, 3);

			// As SavegameManager writes a save.
			Serializer serializer = new Serializer();
			serializer.serialize(new Savegame(saved, "test_valley", "Test", 5, Era.Neolithic, 12.0));
			serializer.close();
			byte[] data = Util.compressData(serializer.getData());

			// As the session loads one: into the managers it has already created.
			GameStateGame.SaveState loaded = createSaveState();
			GameModeManager gameModeManager = loaded.GameModeManager;
			EntityManager entityManager = loaded.EntityManager;
			KnowledgeManager knowledgeManager = loaded.KnowledgeManager;
			SeasonManager seasonManager = loaded.SeasonManager;
			GameStatsManager gameStatsManager = loaded.GameStatsManager;
			Savegame savegame = new Savegame(loaded);
			Deserializer deserializer = new Deserializer(data, "test.sav");
			deserializer.deserialize(savegame);
			deserializer.close();

			Assert.Equal("test_valley", savegame.ScenarioId);
			Assert.Equal(2, loaded.LocationIndex);
			Assert.Same(gameModeManager, loaded.GameModeManager);
			Assert.Same(entityManager, loaded.EntityManager);
			Assert.Same(knowledgeManager, loaded.KnowledgeManager);
			Assert.Same(seasonManager, loaded.SeasonManager);
			Assert.Same(gameStatsManager, loaded.GameStatsManager);
			Assert.Equal(GameModeType.Hardcore, gameModeManager.getGameModeType());
			Assert.False(knowledgeManager.isKnowledgeEnabled());
			Assert.Equal(2.5f, knowledgeManager.getTechCostMultiplier());
			Assert.Equal(0.25f, seasonManager.getTimeOfYear());
			Assert.Equal(3, gameStatsManager.getStat(GameStat.MigrantsArrived));
			// Managers the save did not hold stay unset.
			Assert.Null(loaded.TerrainManager);
		}

		[Fact]
		public void LoadingStagesStartOnlyAfterTheOneBeforeHasFinished()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The title plays its music before any game starts; the game stops it when it ends.
			Singleton<MusicPlayer>.Instance.play(AudioListGlobal.TitlePlaylist);
			GameStateGame state = new GameStateGame(new GameParameters(Scenario.TutorialPath, 0, "Test", GameModeType.Normal, null));
			// Like Unity, the host goes on to the next frame when one throws. The repository does not
			// hold the game's data yet (the camera prefab, the scenario), so the load stops at the
			// first step that needs it; with the data it runs to the end.
			Record.Exception(() => state.init());
			try
			{
				Exception error = null;
				float progress = state.getLoadProgress();
				for (int i = 0; i < 1000000 && error == null && !state.isLoaded(); i++)
				{
					error = Record.Exception(() => state.updateLoad());
					Assert.True(state.getLoadProgress() >= progress);
					progress = state.getLoadProgress();

					// The navigation graph is cast onto the loaded terrain; the game starts on the
					// finished graph.
					EntityManager entityManager = EntityManager.CurrentInstance;
					NavigationGraph navigationGraph = entityManager != null ? entityManager.getNavigationGraph() : null;
					if (navigationGraph != null && navigationGraph.isInited())
					{
						Assert.True(EntityTypeManager.CurrentInstance.isLoaded());
						Assert.True(TerrainManager.CurrentInstance.isLoaded());
					}
					if (MessageLog.CurrentInstance != null)
					{
						Assert.True(navigationGraph.isLoaded());
					}
				}

				if (error != null)
				{
					// A stage that cannot finish is run again, and none after it starts.
					Assert.False(state.isLoaded());
					Exception again = Record.Exception(() => state.updateLoad());
					Assert.Equal(error.GetType(), again.GetType());
					Assert.Equal(progress, state.getLoadProgress());
					Assert.Null(MessageLog.CurrentInstance);
				}
			}
			finally
			{
				state.destroy();
			}
			Assert.Null(Scenario.CurrentInstance);
		}
	}
}
