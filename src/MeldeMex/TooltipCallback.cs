namespace MeldeMex
{
	public delegate GuiLayout TooltipCallback(string tooltip);
}
