namespace MeldeMex
{
	/// <summary>
	/// Index into the GuiConstants size tables; Huge exists only in the font table.
	/// </summary>
	public enum GuiElementSize
	{
		VerySmall,
		Small,
		Medium,
		Large,
		VeryLarge,
		Huge
	}
}
