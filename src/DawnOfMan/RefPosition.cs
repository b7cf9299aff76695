namespace DawnOfMan
{
	/// <summary>
	/// Reference point of ActionSetLocationMarker.
	/// </summary>
	public enum RefPosition
	{
		Settlement,
		NearestMarker
	}
}
