namespace DawnOfMan
{
	/// <summary>
	/// Models of a resource type, indexing its model array; Count is the array size.
	/// </summary>
	public enum ResourceModel
	{
		Main,
		Crafting,
		Projectile,
		Storage,
		Count
	}
}
