// Stand-in for UnityEngine's Time: frame times that the host sets each frame; realtimeSinceStartup is real,
// and as in Unity never behind the frames' time, however fast the host runs them.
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
		public static float realtimeSinceStartup => System.Math.Max((float)mClock.Elapsed.TotalSeconds, time);
	}
}
