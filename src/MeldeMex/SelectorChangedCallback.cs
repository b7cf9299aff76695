namespace MeldeMex
{
	public delegate void SelectorChangedCallback(GuiSelector selector, object tag, int value);
}
