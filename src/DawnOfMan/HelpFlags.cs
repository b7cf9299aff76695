using System;

namespace DawnOfMan
{
	/// <summary>
	/// Layout options of a help topic.
	/// </summary>
	[Flags]
	public enum HelpFlags
	{
		None = 0,
		ExtraSpacing = 1 << 0
	}
}
