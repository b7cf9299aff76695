namespace DawnOfMan
{
	/// <summary>
	/// Ordered; Animal caps its score at 4, and GuiSettings holds one colour per level.
	/// </summary>
	public enum DangerLevel
	{
		VeryLow,
		Low,
		Moderate,
		High,
		VeryHigh
	}
}
