namespace DawnOfMan
{
	/// <summary>
	/// What a tree prototype gives. Cutting is the default and gives only wood; trees sort
	/// with higher values first.
	/// </summary>
	public enum ProductionMode
	{
		Cutting,
		Collection,
		Harvesting
	}
}
