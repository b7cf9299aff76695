// Stand-in for UnityEngine's Keyframe (the Unity engine is the host and is not rebuilt).
namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value) { }
	}
}
