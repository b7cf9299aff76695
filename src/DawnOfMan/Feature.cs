namespace DawnOfMan
{
	/// <summary>
	/// Count means "unset".
	/// </summary>
	public enum Feature
	{
		Hints,
		Warnings,
		Knowledge,
		TameableAnimalSpawn,
		Count
	}
}
