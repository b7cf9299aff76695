namespace DawnOfMan
{
	/// <summary>
	/// Key-bound actions in the order of Settings' defaults. Count is the count and "no hotkey".
	/// </summary>
	public enum GameAction
	{
		CameraMoveForward,
		CameraMoveBack,
		CameraMoveLeft,
		CameraMoveRight,
		CameraRotateLeft,
		CameraRotateRight,
		CameraZoomIn,
		CameraZoomOut,
		CameraCenterTown,
		PlacementModifierMinus,
		PlacementModifierPlus,
		PrimalVision,
		OpenPanelHelp,
		OpenPanelStats,
		OpenPanelResources,
		OpenPanelLimits,
		OpenPanelCharts,
		OpenPanelDefense,
		OpenPanelTechs,
		OpenPanelKnowledgeProgress,
		OpenPanelMilestones,
		OpenPanelActivity,
		OpenPanelTasks,
		Pause,
		Timescale1,
		Timescale2,
		Timescale4,
		Timescale8,
		HunterSelection,
		FighterSelection,
		PreviousWorkArea,
		NextWorkArea,
		Remove,
		Count
	}
}
