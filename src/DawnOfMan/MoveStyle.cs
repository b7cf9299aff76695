namespace DawnOfMan
{
	/// <summary>
	/// Gait of a moving being. Count means "not set yet".
	/// </summary>
	public enum MoveStyle
	{
		Walk,
		Sprint,
		Sneak,
		Swim,
		Count
	}
}
