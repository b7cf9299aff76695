using System;
using System.Globalization;
using DawnOfMan;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The save state that a save writes and a load reads back into the live managers. The
	// session's managers are process-wide CurrentInstances, so these tests share a collection.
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
		}
	}
}
