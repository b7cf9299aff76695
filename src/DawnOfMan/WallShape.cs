namespace DawnOfMan
{
	/// <summary>
	/// Placement shapes of a wall; PlacedWall cycles the first two.
	/// </summary>
	public enum WallShape
	{
		LinearA,
		LinearB
	}
}
