using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Title state that leaves the title for a game with the given parameters.
	/// </summary>
	public class TitleStateStartGame : TitleState
	{
		private GameParameters mGameParameters;

		public TitleStateStartGame(GameParameters gameParameters)
		{
			mGameParameters = gameParameters;
		}

		public override void update(float timeStep)
		{
			// Entered from a menu button's callback; switching here, on the title's update, keeps
			// the title from being destroyed in the middle of that callback.
			Singleton<GameManager>.Instance.setState(new GameStateGame(mGameParameters));
		}
	}
}
