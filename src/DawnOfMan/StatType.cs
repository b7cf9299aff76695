namespace DawnOfMan
{
	/// <summary>
	/// The lower-case name is the string key of the stat.
	/// </summary>
	public enum StatType
	{
		None,
		Health,
		Nutrition,
		Hydration,
		Temperature,
		Stamina,
		Rest,
		Morale,
		Condition,
		Fuel
	}
}
