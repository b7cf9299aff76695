namespace MeldeMex
{
	public delegate void VoidCallback();
}
