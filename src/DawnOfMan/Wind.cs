namespace DawnOfMan
{
	/// <summary>
	/// Calm < Windy < VeryWindy; indexes the wind strengths. Count means "none yet".
	/// </summary>
	public enum Wind
	{
		Calm,
		Windy,
		VeryWindy,
		Count
	}
}
