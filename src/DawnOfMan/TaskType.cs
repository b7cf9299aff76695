namespace DawnOfMan
{
	/// <summary>
	/// Which tasks the task AI rules act on.
	/// </summary>
	public enum TaskType
	{
		All,
		DirectOnly
	}
}
