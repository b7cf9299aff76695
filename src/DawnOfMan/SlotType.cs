namespace DawnOfMan
{
	/// <summary>
	/// What a slot accepts. Count means "any slot type".
	/// </summary>
	public enum SlotType
	{
		None,
		Resource,
		SingleResource,
		Tool,
		Food,
		AnimalFood,
		Clothing,
		Human,
		Animal,
		Wood,
		Rock,
		Count
	}
}
