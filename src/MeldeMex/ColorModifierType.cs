namespace MeldeMex
{
	/// <summary>
	/// Which GUI colour a GuiModifier sets: GUI.color tints everything drawn, GUI.contentColor only
	/// text and icons.
	/// </summary>
	public enum ColorModifierType
	{
		Color,
		ContentColor
	}
}
