/*
 * Combinable panel options with one bit each; None is zero.
 */
using System;

namespace MeldeMex
{
	[Flags]
	public enum GuiPanelFlags
	{
		None = 0,
		Modal = 1 << 0,
		CloseButton = 1 << 1,
		NoBackground = 1 << 2,
		SmallTexture = 1 << 3,
		Tooltip = 1 << 4
	}
}
