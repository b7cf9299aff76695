/*
 * Each option takes its own bit, so options combine; None is zero.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum GameplayFlags
	{
		None = 0,
		DisableFailureConditions = 1 << 0,
		AnimalControl = 1 << 1,
		OneShotHunt = 1 << 2
	}
}
