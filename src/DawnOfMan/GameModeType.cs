namespace DawnOfMan
{
	/// <summary>
	/// Count means "unset".
	/// </summary>
	public enum GameModeType
	{
		Normal,
		Hardcore,
		Count
	}
}
