namespace DawnOfMan
{
	/// <summary>
	/// Count means "unset".
	/// </summary>
	public enum FocusCameraLocation
	{
		LastMarker,
		MarkerAverage,
		Entity,
		Count
	}
}
