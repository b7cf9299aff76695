namespace DawnOfMan
{
	/// <summary>
	/// Eras grouped for heads, outfits and style. Values 0..1 index the head arrays; Count
	/// means "none".
	/// </summary>
	public enum SuperEra
	{
		Prehistory,
		MetalAge,
		Count
	}
}
