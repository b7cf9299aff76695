namespace DawnOfMan
{
	/// <summary>
	/// How a resource limit is given.
	/// </summary>
	public enum LimitType
	{
		Infinity,
		Amount,
		Percentage
	}
}
