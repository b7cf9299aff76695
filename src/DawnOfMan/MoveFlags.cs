using System;

namespace DawnOfMan
{
	/// <summary>
	/// Options of a move order.
	/// </summary>
	[Flags]
	public enum MoveFlags
	{
		None = 0,
		Sprint = 1 << 0,
		Sneak = 1 << 1,
		NoSwimming = 1 << 2,
		AbortWhenDehydrated = 1 << 3,
		HurryUp = 1 << 4,
		DontPursue = 1 << 5,
		Separate = 1 << 6,
		Animate = 1 << 7,
		RandomizeAnimation = 1 << 8
	}
}
