namespace MeldeMex
{
	/// <summary>
	/// The skin loads each texture from its name in lower_case; the values are array indices.
	/// </summary>
	public enum SkinTexture
	{
		Button,
		ButtonHover,
		ButtonActive,
		SmallButton,
		SmallButtonHover,
		SmallButtonActive,
		WideButton,
		WideButtonHover,
		WideButtonActive,
		SmallWideButton,
		SmallWideButtonHover,
		SmallWideButtonActive,
		LoadButton,
		LoadButtonHover,
		LoadButtonActive,
		ScenarioButton,
		ScenarioButtonHover,
		ScenarioButtonActive,
		BoxPanel,
		BoxPanelSmall,
		BoxPanelDetailLeft,
		BoxPanelDetailRight,
		BoxLayout,
		BoxTooltip,
		BarHorizontal,
		BarHorizontalNarrow,
		BarVertical,
		ButtonBar,
		Checkbox,
		CloseWindow,
		SelectorLeft,
		SelectorRight,
		ArrowHorizontal,
		ArrowVertical
	}
}
