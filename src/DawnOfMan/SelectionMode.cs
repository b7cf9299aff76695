namespace DawnOfMan
{
	/// <summary>
	/// How a selected entity is highlighted.
	/// </summary>
	public enum SelectionMode
	{
		Circle,
		Simple,
		Tinted,
		Arrow,
		SeparateOutline,
		Complex,
		Double
	}
}
