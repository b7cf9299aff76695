/*
 * Combinable bit flags for an event; None, zero, means no flag set.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum EventFlags
	{
		None = 0,
		RequiresPrevious = 1 << 0,
		MultipleExecutions = 1 << 1,
		ClearUi = 1 << 2
	}
}
