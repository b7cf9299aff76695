namespace DawnOfMan
{
	/// <summary>
	/// Materials loaded by GlobalResources from Main/Materials; NumMaterials stays last.
	/// </summary>
	public enum GlobalMaterial
	{
		PrimalVisionEntities,
		PrimalVisionPostEffect,
		PrimalVisionTrees,
		PrimalVisionWorkAreas,
		Rope,
		SelectionCircle,
		SelectionLine,
		SelectionMetallic,
		SelectionOutline,
		SelectionPlacard,
		SelectionPrimalVision,
		SelectionSpecular,
		SelectionSpecularTinted,
		TitleCharacters,
		Trail,
		WarningSign,
		NumMaterials
	}
}
