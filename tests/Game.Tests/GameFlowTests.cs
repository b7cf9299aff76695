using System.Diagnostics;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The title-to-game flow through the process-wide GameManager, as GameBehaviour drives it. A
	// game started here creates the session's managers, so these tests share the session's
	// collection.
	[Collection("Game session")]
	public class GameFlowTests
	{
		// The init, as the program runs it, up to the title.
		internal static GameManager toTheTitle()
		{
			GameManager gameManager = Singleton<GameManager>.Instance;
			gameManager.setState(new GameStateInit());
			for (int i = 0; i < 10 && gameManager.getCurrentGameStateId() == "GameStateInit"; i++)
			{
				gameManager.update(0.02f);
			}
			Assert.Equal("GameStateTitle", gameManager.getCurrentGameStateId());
			return gameManager;
		}

		[Fact]
		public void AGameStartsOnTheTitlesUpdateLoadsInStagesAndLeavesNothingBehind()
		{
			GameManager gameManager = toTheTitle();
			GameParameters parameters = new GameParameters(Scenario.TutorialPath, 0, "Test", GameModeType.Normal, null);
			TitleStateStartGame startGame = new TitleStateStartGame(parameters);
			// What a menu button's callback does.
			new GameStateTitle().setTitleState(startGame);
			Assert.Equal("GameStateTitle", gameManager.getCurrentGameStateId());

			// The switch, and the game's setup (its managers, camera and loading screen).
			startGame.update(0.02f);
			Assert.Equal("GameStateGame", gameManager.getCurrentGameStateId());

			// Each stage starts only once the one before has finished: the entity types need the
			// terrain's parameters, the terrain's stages the types, the navigation graph the
			// generated terrain, and the game's managers the finished graph. The terrain is made on
			// a thread, so the load takes real time.
			NavigationGraph navigationGraph = EntityManager.CurrentInstance.getNavigationGraph();
			TerrainManager terrainManager = TerrainManager.CurrentInstance;
			bool typesLoaded = false, terrainLoaded = false, graphLoaded = false;
			Stopwatch clock = Stopwatch.StartNew();
			while (MessageLog.CurrentInstance == null && clock.Elapsed.TotalSeconds < 120)
			{
				gameManager.update(0.02f);
				bool terrainStarted = terrainManager.getTerrain() != null;
				Assert.True(!terrainStarted || typesLoaded);
				Assert.True(!navigationGraph.isInited() || terrainLoaded);
				Assert.True(MessageLog.CurrentInstance == null || graphLoaded);
				typesLoaded = EntityTypeManager.CurrentInstance.isLoaded();
				terrainLoaded = terrainStarted && terrainManager.isLoaded();
				graphLoaded = navigationGraph.isLoaded();
			}
			Assert.True(graphLoaded && MessageLog.CurrentInstance != null);
			// The settlers the tutorial places.
			Assert.Equal(6, EntityManager.CurrentInstance.getAliveResidentCount());

			// Any key, then back to the title: every manager of the game is gone.
			Input.SetKey(KeyCode.Space, true);
			gameManager.update(0.02f);
			Input.SetKey(KeyCode.Space, false);
			gameManager.setState(new GameStateTitle());
			Assert.Null(Scenario.CurrentInstance);
			Assert.Null(EntityManager.CurrentInstance);
			Assert.Null(TerrainManager.CurrentInstance);
			Assert.Null(MessageLog.CurrentInstance);
			Assert.Null(TimeManager.CurrentInstance);
		}
	}
}
