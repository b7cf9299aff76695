namespace DawnOfMan
{
	/// <summary>
	/// Tool and clothing attributes; the values index attribute arrays from Butchering up.
	/// The lower-case name is the data key. Count means "none".
	/// </summary>
	public enum ResourceAttribute
	{
		Butchering,
		Fishing,
		Woodcutting,
		Harvesting,
		Mining,
		Hunting,
		Fighting,
		Warmth,
		Style,
		Count
	}
}
