namespace DawnOfMan
{
	/// <summary>
	/// Names give the marker and task icon paths in GlobalResources (Main/TaskMarkers/...).
	/// NumTaskMarkers is the count and stays last.
	/// </summary>
	public enum TaskMarker
	{
		Build,
		Butcher,
		Capture,
		Collect,
		CutDown,
		ExtractMud,
		ExtractWater,
		Fish,
		Gather,
		Harvest,
		Hunt,
		KeepAnimals,
		Milk,
		Mine,
		Plant,
		Recycle,
		Refuel,
		Repair,
		Shear,
		Slaughter,
		Upgrade,
		NumTaskMarkers
	}
}
