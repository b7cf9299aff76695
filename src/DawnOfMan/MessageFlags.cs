using System;

namespace DawnOfMan
{
	/// <summary>
	/// Kind and behaviour of a log message.
	/// </summary>
	[Flags]
	public enum MessageFlags
	{
		None = 0,
		Important = 1 << 0,
		Warning = 1 << 1,
		Hint = 1 << 2,
		Era = 1 << 3,
		Negative = 1 << 4,
		Knowledge = 1 << 5,
		Condensable = 1 << 6,
		Unique = 1 << 7,
		ColoredTexture = 1 << 8
	}
}
