namespace DawnOfMan
{
	/// <summary>
	/// Names give the sign paths in GlobalResources (Main/WarningSigns/warning_...). Count is
	/// the number of signs and also means "no warning".
	/// </summary>
	public enum WarningSign
	{
		Health,
		Nutrition,
		Hydration,
		Temperature,
		Rest,
		Morale,
		Disease,
		Infection,
		Tools,
		Trade,
		HighPriority,
		Count
	}
}
