namespace DawnOfMan
{
	/// <summary>
	/// Storage class of an entity type. Count means "none".
	/// </summary>
	public enum StorageCategory
	{
		Wood,
		Rock,
		Count
	}
}
