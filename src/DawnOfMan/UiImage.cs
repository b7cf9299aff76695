namespace DawnOfMan
{
	/// <summary>
	/// Names give the image paths in GlobalResources (Gui/Textures/...). NumUiImages is the
	/// count and stays last.
	/// </summary>
	public enum UiImage
	{
		AlertOverlay,
		BoxPanelMain,
		BoxQuickPanelGeneral,
		BoxTask,
		ButtonCraft,
		HelpButton,
		HelpButtonActive,
		HelpButtonHover,
		ImageFrame,
		LocationSelectSeparator,
		MessageBackground,
		MessageBackgroundActive,
		MessageBackgroundHover,
		MessageOverlay,
		ResourceBackground,
		ScenarioSelectSeparator,
		TitleBackground,
		TitleSeparator,
		UiMarker,
		NumUiImages
	}
}
