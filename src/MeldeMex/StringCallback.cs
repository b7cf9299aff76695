namespace MeldeMex
{
	public delegate string StringCallback();
}
