namespace DawnOfMan
{
	/// <summary>
	/// Where ActionSpawn puts what it spawns. Count means "not a placement name".
	/// </summary>
	public enum Placement
	{
		Random,
		StartLocation,
		StartLocationCircular,
		Storage,
		Human,
		Position,
		Count
	}
}
