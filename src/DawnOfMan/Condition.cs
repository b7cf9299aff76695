namespace DawnOfMan
{
	/// <summary>
	/// A being's health condition.
	/// </summary>
	public enum Condition
	{
		None,
		Disease,
		Infection
	}
}
