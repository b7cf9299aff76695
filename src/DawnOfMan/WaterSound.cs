namespace DawnOfMan
{
	/// <summary>
	/// Stored as a byte per terrain cell; 0, a cell without water, plays no sound.
	/// </summary>
	public enum WaterSound : byte
	{
		Lake = 1,
		River
	}
}
