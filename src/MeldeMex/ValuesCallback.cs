namespace MeldeMex
{
	public delegate int[] ValuesCallback();
}
