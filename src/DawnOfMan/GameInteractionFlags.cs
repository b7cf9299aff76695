/*
 * Bit flags for game interaction; CustomizePanels, bit 0, is the only one defined.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum GameInteractionFlags
	{
		None = 0,
		CustomizePanels = 1 << 0
	}
}
