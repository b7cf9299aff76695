namespace DawnOfMan
{
	/// <summary>
	/// Values 0..3 index EntityManager's team lists; Player is 0. Count means "no team given".
	/// </summary>
	public enum Team
	{
		Player,
		Neutral,
		Hostile,
		None,
		Count
	}
}
