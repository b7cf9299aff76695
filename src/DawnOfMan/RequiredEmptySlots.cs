namespace DawnOfMan
{
	/// <summary>
	/// Which empty resource slots a performer needs before taking a task. None (the Task
	/// default) needs none.
	/// </summary>
	public enum RequiredEmptySlots
	{
		None,
		All,
		Any
	}
}
