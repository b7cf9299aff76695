namespace DawnOfMan
{
	/// <summary>
	/// Values 0..3 index the four scenario lists of TitleStateSelectScenario. Count means
	/// "any category".
	/// </summary>
	public enum ScenarioCategory
	{
		Freeplay,
		Challenge,
		Community,
		Development,
		Count
	}
}
