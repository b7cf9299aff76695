namespace DawnOfMan
{
	/// <summary>
	/// Models loaded by GlobalResources from Main/Models; NumModels stays last.
	/// </summary>
	public enum GlobalModel
	{
		Arrow,
		ArrowInvalid,
		FieldTile,
		FieldTileInvalid,
		GoMarker,
		LocationMarker,
		PlacementMarker,
		SelectionArrowMarker,
		WarningSign,
		WorkAreaMarker,
		NumModels
	}
}
