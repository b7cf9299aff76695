using System;

namespace DawnOfMan
{
	/// <summary>
	/// Randomize starts the clip at a random time.
	/// </summary>
	[Flags]
	public enum AnimationFlags
	{
		None = 0,
		Randomize = 1 << 0
	}
}
