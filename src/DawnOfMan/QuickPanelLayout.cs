namespace DawnOfMan
{
	/// <summary>
	/// Quick panel contents. Layouts before Selector are offered by the selector in this order,
	/// the last one with its own icon colours; Count is the collapsed panel.
	/// </summary>
	public enum QuickPanelLayout
	{
		General,
		Resources,
		GroupedResources,
		Animals,
		Speed,
		Defense,
		FoodChart,
		StrawChart,
		Selector,
		Count
	}
}
