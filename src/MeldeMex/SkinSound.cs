namespace MeldeMex
{
	public enum SkinSound
	{
		Click,
		Cancel,
		Toggle
	}
}
