namespace DawnOfMan
{
	/// <summary>
	/// Wall pieces 0..2 index the wall model arrays. Count means "not a wall piece".
	/// </summary>
	public enum WallModel
	{
		Diagonal,
		Corner90,
		Triple,
		Count
	}
}
