namespace DawnOfMan
{
	/// <summary>
	/// Warmth level that AttackManager asks for; the value is the level.
	/// </summary>
	public enum ResourceAttributeType
	{
		Warmth = 1,
		BestWarmth = 2
	}
}
