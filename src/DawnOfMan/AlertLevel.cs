namespace DawnOfMan
{
	/// <summary>
	/// The settlement's alert level; the alert buttons are indexed by it.
	/// </summary>
	public enum AlertLevel
	{
		NoAlert,
		Alert
	}
}
