namespace MeldeMex
{
	/// <summary>
	/// The skin loads "Material" + name for each value, in order.
	/// </summary>
	public enum SkinMaterial
	{
		ChartLine,
		ToggleLine
	}
}
