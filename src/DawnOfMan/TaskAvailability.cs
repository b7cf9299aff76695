namespace DawnOfMan
{
	/// <summary>
	/// Cached answer of Task.canAssign; a new array holds Unknown.
	/// </summary>
	public enum TaskAvailability
	{
		Unknown,
		Available,
		Unavailable
	}
}
