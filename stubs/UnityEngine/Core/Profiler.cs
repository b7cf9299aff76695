// Stand-in for UnityEngine.Profiling's Profiler: samples are not recorded.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}
