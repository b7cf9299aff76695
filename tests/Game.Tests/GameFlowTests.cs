using DawnOfMan;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The title-to-game flow through the process-wide GameManager. A game started here creates the
	// session's managers, so these tests share the session's collection.
	[Collection("Game session")]
	public class GameFlowTests
	{
		[Fact]
		public void StartGameSwitchesToTheGameOnItsUpdateNotInTheCallback()
		{
			GameManager gameManager = Singleton<GameManager>.Instance;
			gameManager.setState(new GameStateInit());
			// The init, as the program runs it, up to the title.
			for (int i = 0; i < 10 && gameManager.getCurrentGameStateId() == "GameStateInit"; i++)
			{
				gameManager.update(0.02f);
			}
			Assert.Equal("GameStateTitle", gameManager.getCurrentGameStateId());

			GameParameters parameters = new GameParameters(Scenario.TutorialPath, 0, "Test", GameModeType.Normal, null);
			TitleStateStartGame startGame = new TitleStateStartGame(parameters);
			// What a menu button's callback does.
			new GameStateTitle().setTitleState(startGame);
			Assert.Equal("GameStateTitle", gameManager.getCurrentGameStateId());

			// The switch, and the game's setup (its managers, camera and loading screen). The game is
			// left loading: like the player, the test can only leave it once it has loaded.
			startGame.update(0.02f);
			Assert.Equal("GameStateGame", gameManager.getCurrentGameStateId());
		}
	}
}
