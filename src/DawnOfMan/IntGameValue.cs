namespace DawnOfMan
{
	/// <summary>
	/// Integer values that scenario conditions read by name.
	/// </summary>
	public enum IntGameValue
	{
		Population,
		DomesticAnimalCount,
		CompletedMilestones,
		CompletedHardcoreMilestones,
		ResidentCount,
		KnowledgeAmount,
		GameSpeed
	}
}
