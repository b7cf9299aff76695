namespace DawnOfMan
{
	/// <summary>
	/// How GameParameters starts the game.
	/// </summary>
	public enum LaunchMode
	{
		NewGame,
		LoadGame,
		NewSaveScenario
	}
}
