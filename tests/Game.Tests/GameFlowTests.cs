using System;
using System.Globalization;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The start-up and title-to-game flow through the process-wide GameManager. Each test first
	// puts GameManager in the state it starts from, so the order of the tests does not matter. A
	// game started here creates the session's managers, so these tests share the session's
	// collection.
	[Collection("Game session")]
	public class GameFlowTests
	{
		// One frame as GameBehaviour and the host drive it.
		private static void runFrame(GameManager gameManager)
		{
			gameManager.fixedUpdate(0.02f);
			gameManager.update(0.02f);
			EventType type = Event.current.type;
			Event.current.type = EventType.Repaint;
			gameManager.onGui();
			Event.current.type = type;
			Input.NextFrame();
			UnityEngine.Object.ProcessDestroyed();
		}

		[Fact]
		public void InitLoadsSettingsProfileAndSavesBeforeLeavingForTheTitle()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			GameManager gameManager = Singleton<GameManager>.Instance;
			gameManager.setState(new GameStateInit());

			// Like Unity, the host goes on to the next frame when one throws. The repository does
			// not hold the game's data yet (achievement definitions, names, audio prefabs), so the
			// init stops at the first of them and stays the current state; with the data it goes
			// on to the title.
			Exception error = null;
			for (int i = 0; i < 3 && gameManager.getCurrentGameStateId() == "GameStateInit"; i++)
			{
				error = Record.Exception(() => runFrame(gameManager));
			}

			Assert.True(Singleton<Settings>.Instance.isReady());
			Assert.True(Singleton<Profile>.Instance.isReady());
			Assert.True(Singleton<SavegameManager>.Instance.isReady());
			if (error != null)
			{
				Assert.IsType<SerializationException>(error);
				Assert.Equal("GameStateInit", gameManager.getCurrentGameStateId());
			}
			else
			{
				Assert.Equal("GameStateTitle", gameManager.getCurrentGameStateId());
			}
		}

		[Fact]
		public void StartGameSwitchesToTheGameOnItsUpdateNotInTheCallback()
		{
			GameManager gameManager = Singleton<GameManager>.Instance;
			gameManager.setState(new GameStateInit());
			// The game's loading screen takes its hint from the profile, and the game stops the
			// title's music when it ends.
			if (!Singleton<Profile>.Instance.isReady())
			{
				Singleton<Profile>.Instance.load();
			}
			Singleton<MusicPlayer>.Instance.play(AudioListGlobal.TitlePlaylist);

			GameParameters parameters = new GameParameters(Scenario.TutorialPath, 0, "Test", GameModeType.Normal, null);
			TitleStateStartGame startGame = new TitleStateStartGame(parameters);
			// What a menu button's callback does.
			new GameStateTitle().setTitleState(startGame);
			Assert.Equal("GameStateInit", gameManager.getCurrentGameStateId());

			try
			{
				// The game's loading needs data the repository does not hold yet; the switch comes
				// before it.
				Record.Exception(() => startGame.update(0.02f));
				Assert.Equal("GameStateGame", gameManager.getCurrentGameStateId());
			}
			finally
			{
				// Ends the game again, so no manager of it outlives the test.
				Record.Exception(() => gameManager.setState(new GameStateInit()));
			}
		}
	}
}
