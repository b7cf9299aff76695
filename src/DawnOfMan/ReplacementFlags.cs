using System;

namespace DawnOfMan
{
	/// <summary>
	/// What StringReplacer.replace substitutes in a text.
	/// </summary>
	[Flags]
	public enum ReplacementFlags
	{
		None = 0,
		Markup = 1 << 0,
		Controls = 1 << 1,
		All = Markup | Controls
	}
}
