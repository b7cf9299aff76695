/*
 * Combinable bit flags for a behaviour; None, zero, means no flag set.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum BehaviorFlags
	{
		None = 0,
		NoTasks = 1 << 0,
		NoOutfitChange = 1 << 1
	}
}
