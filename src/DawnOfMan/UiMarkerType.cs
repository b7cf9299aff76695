namespace DawnOfMan
{
	/// <summary>
	/// UI element a scenario highlights. Count means "no marker".
	/// </summary>
	public enum UiMarkerType
	{
		Build,
		Craft,
		ContextAction,
		WorkArea,
		WorkAreaMaxPeople,
		Research,
		SpeedUp,
		PrimalVision,
		Count
	}
}
