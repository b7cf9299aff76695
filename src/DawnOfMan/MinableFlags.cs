/*
 * Each flag takes its own bit, so one value may hold several.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum MinableFlags
	{
		None = 0,
		Selection3d = 1 << 0,
		NavCollision = 1 << 1,
		Buildable = 1 << 2,
		Deposit = 1 << 3
	}
}
