namespace DawnOfMan
{
	/// <summary>
	/// Six eras from 0, in order; Count is the count and "unset".
	/// </summary>
	public enum Era
	{
		Paleolithic,
		Neolithic,
		Copper,
		Bronze,
		Iron,
		Classical,
		Count
	}
}
