namespace MeldeMex
{
	/// <summary>
	/// Index into the skin's five fonts; Count marks a label that has no font of its own yet.
	/// </summary>
	public enum SkinFont
	{
		Normal,
		Bold,
		Italic,
		Small,
		Title,
		Count
	}
}
