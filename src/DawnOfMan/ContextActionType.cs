namespace DawnOfMan
{
	/// <summary>
	/// Names give the icon paths in GlobalResources. NumContexts stays last and also means "none".
	/// </summary>
	public enum ContextActionType
	{
		Butcher,
		CancelConstruction,
		CancelTask,
		Capture,
		Collect,
		CutDown,
		EditWorkArea,
		Empty,
		ExtractMud,
		ExtractWater,
		Fish,
		GatherDetail,
		GatherProp,
		Harvest,
		Hunt,
		KeepAnimals,
		Limits,
		Milk,
		Mine,
		NextWorkArea,
		OpenClose,
		Plant,
		PrepareForTransport,
		PreviousWorkArea,
		PriorityDown,
		PriorityUp,
		Recycle,
		Refuel,
		RemovePlant,
		RemoveWorkArea,
		Repair,
		Shear,
		Slaughter,
		Upgrade,
		NumContexts
	}
}
