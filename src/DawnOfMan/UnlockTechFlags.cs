/*
 * Combinable bit options for unlocking a tech; None is zero.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum UnlockTechFlags
	{
		None = 0,
		NoKnowledgePoints = 1 << 0,
		NoMessage = 1 << 1
	}
}
