/*
 * Bit flags; None is zero and each other value is one bit, so they combine.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum StatusFlags
	{
		None = 0,
		AttackingSettlement = 1 << 0,
		Victorious = 1 << 1
	}
}
