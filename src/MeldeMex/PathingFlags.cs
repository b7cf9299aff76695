using System;

namespace MeldeMex
{
	/// <summary>
	/// FastMode weights the A* estimate for a quicker, less exact search; NoSwimming keeps the path
	/// out of deep water; UnblockMode lets it cross inactive nodes.
	/// </summary>
	[Flags]
	public enum PathingFlags
	{
		None = 0,
		FastMode = 1 << 0,
		NoSwimming = 1 << 1,
		UnblockMode = 1 << 2
	}
}
