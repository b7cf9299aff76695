/*
 * How GuiLayout.renderBackground draws its texture: stretched once, or tiled through Util.
 */
namespace MeldeMex
{
	public enum BackgroundType
	{
		Simple,
		Mosaic,
		HorizontalMosaic
	}
}
