namespace DawnOfMan
{
	/// <summary>
	/// Task.getPriority uses the value; lower values are assigned first.
	/// </summary>
	public enum TaskPriorityGroup
	{
		HighPriority,
		Hunt,
		Butcher,
		CollectFood,
		Fish,
		Harvest,
		ProcessFood,
		ExtractWater,
		FeedAnimals,
		Fuel,
		Repair,
		Build,
		CraftPriority,
		Plant,
		Tame,
		CollectMaterials,
		CutTrees,
		Craft,
		Recycle
	}
}
