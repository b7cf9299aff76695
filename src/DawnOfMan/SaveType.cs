namespace DawnOfMan
{
	/// <summary>
	/// Kind of save; the lower-case name is part of the file name.
	/// </summary>
	public enum SaveType
	{
		Save,
		Quick,
		Auto,
		Hardcore
	}
}
