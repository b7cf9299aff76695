namespace DawnOfMan
{
	/// <summary>
	/// Indexes GameStatsManager's two counters.
	/// </summary>
	public enum GameStat
	{
		HumanBirths,
		MigrantsArrived
	}
}
