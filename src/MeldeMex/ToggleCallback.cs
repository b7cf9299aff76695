namespace MeldeMex
{
	public delegate void ToggleCallback(object tag, bool active);
}
