namespace DawnOfMan
{
	/// <summary>
	/// Whether the save list panel loads or saves.
	/// </summary>
	public enum LoadSaveMode
	{
		Load,
		Save
	}
}
