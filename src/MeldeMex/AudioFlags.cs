/*
 * Combinable playback bits; Loop and Fade may be set together.
 */
using System;

namespace MeldeMex
{
	[Flags]
	public enum AudioFlags
	{
		None = 0,
		Loop = 1 << 0,
		Fade = 1 << 1
	}
}
