// Stand-in for UnityEngine's Time: frame times that the host sets each frame; realtimeSinceStartup is real.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch mClock = Stopwatch.StartNew();

		public static float deltaTime { get; set; }
		public static float unscaledDeltaTime { get; set; }
		public static float time { get; set; }
		public static float fixedTime { get; set; }
		public static float realtimeSinceStartup => (float)mClock.Elapsed.TotalSeconds;
	}
}
