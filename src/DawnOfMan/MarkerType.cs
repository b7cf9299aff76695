namespace DawnOfMan
{
	/// <summary>
	/// Where ActionSetLocationMarker puts its marker.
	/// </summary>
	public enum MarkerType
	{
		NearestBank,
		Position,
		NearestEntity,
		NearestMinable,
		NearestDetail,
		NearestWorkArea
	}
}
