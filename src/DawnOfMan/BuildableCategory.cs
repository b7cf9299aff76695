namespace DawnOfMan
{
	/// <summary>
	/// Build menu and help group order. NumCategories is the count and stays last.
	/// </summary>
	public enum BuildableCategory
	{
		Residence,
		Storage,
		Production,
		Metallurgy,
		Spiritual,
		Transport,
		Defensive,
		NumCategories
	}
}
