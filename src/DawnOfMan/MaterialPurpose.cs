namespace DawnOfMan
{
	/// <summary>
	/// What delivered materials are for.
	/// </summary>
	public enum MaterialPurpose
	{
		Construction,
		Craft,
		Fuel,
		KeepAnimals,
		Repair
	}
}
