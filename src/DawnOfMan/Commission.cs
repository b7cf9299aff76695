namespace DawnOfMan
{
	/// <summary>
	/// A trader's commission; indexes Trader's three commission values.
	/// </summary>
	public enum Commission
	{
		Low,
		Medium,
		High
	}
}
