// Stand-in for UnityEngine's AnimationCurve (the Unity engine is the host and is not rebuilt).
namespace UnityEngine
{
	// Holds its keys only; the game never evaluates the curve.
	public class AnimationCurve
	{
		public Keyframe[] keys { get; set; }

		public void SmoothTangents(int index, float weight) {}
	}
}
