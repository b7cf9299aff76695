namespace MeldeMex
{
	public delegate void VoidParameterCallback(object parameter);
}
