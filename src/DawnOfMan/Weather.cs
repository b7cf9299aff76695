namespace DawnOfMan
{
	/// <summary>
	/// Also indexes the weather conditions of the terrain parameters. Count means "none yet".
	/// </summary>
	public enum Weather
	{
		Sunny,
		Rainy,
		Snowy,
		Storm,
		Blizzard,
		Count
	}
}
