using System;

namespace MeldeMex
{
	/// <summary>
	/// Where a panel sits on the screen; None centres it on both axes.
	/// </summary>
	[Flags]
	public enum AlignmentFlags
	{
		None = 0,
		Left = 1 << 0,
		Right = 1 << 1,
		Top = 1 << 2,
		Bottom = 1 << 3
	}
}
