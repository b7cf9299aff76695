/*
 * Per-node bits; AStar will not enter Water nodes when NoSwimming is set.
 */
using System;

namespace MeldeMex
{
	[Flags]
	public enum NodeFlags
	{
		None = 0,
		Water = 1 << 0,
		ShallowWater = 1 << 1,
		EdiblePlant = 1 << 2,
		Accessible = 1 << 3,
		SightBlocker = 1 << 4,
		Structure = 1 << 5,
		Bridge = 1 << 6
	}
}
