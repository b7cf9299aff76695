/*
 * Each option takes its own bit, so both can be set together.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum GenerationFlags
	{
		None = 0,
		AdultAnimals = 1 << 0,
		FemaleAnimals = 1 << 1
	}
}
