namespace DawnOfMan
{
	/// <summary>
	/// String values that scenario conditions read by name.
	/// </summary>
	public enum StringGameValue
	{
		CurrentScenario,
		CurrentEra,
		CurrentGameState
	}
}
