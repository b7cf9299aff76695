namespace DawnOfMan
{
	/// <summary>
	/// Age band of a being. Young is below the others; Count means "unspecified".
	/// </summary>
	public enum Age
	{
		Young,
		Adult,
		Old,
		Count
	}
}
