namespace DawnOfMan
{
	/// <summary>
	/// Structure texture set; indexes two-slot arrays.
	/// </summary>
	public enum TextureSet
	{
		Regular,
		Snow
	}
}
