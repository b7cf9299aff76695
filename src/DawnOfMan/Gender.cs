namespace DawnOfMan
{
	/// <summary>
	/// Count means "unspecified".
	/// </summary>
	public enum Gender
	{
		Male,
		Female,
		Count
	}
}
