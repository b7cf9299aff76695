// Stand-ins for UnityEngine's legacy Animation, AnimationClip, AnimationState and their enums: clips held by name, states set, nothing animated.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, ClampForever = 8 }
	public enum AnimationCullingType { BasedOnRenderers = 1 }

	public class AnimationClip : Object
	{
		public float length { get; internal set; }
		/// <summary>
		/// Always true in this stub, though Unity's legacy flag can also be set.
		/// </summary>
		public bool legacy { get; } = true;
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float length => clip.length;
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { set => time = value * length; }
		public WrapMode wrapMode { get; set; }
		internal AnimationState copy() => (AnimationState)MemberwiseClone();
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();

		public bool playAutomatically { get; set; } = true;
		public AnimationCullingType cullingType { get; set; }

		public AnimationState this[string name] => mStates.Find(s => s.name == name);
		public IEnumerator GetEnumerator() => new List<AnimationState>(mStates).GetEnumerator();

		public void AddClip(AnimationClip clip, string newName)
		{
			mStates.RemoveAll(s => s.name == newName);
			mStates.Add(new AnimationState { clip = clip, name = newName });
		}

		internal override Object memberwiseCopy()
		{
			Animation copy = (Animation)base.memberwiseCopy();
			copy.mStates = mStates.ConvertAll(s => s.copy());
			return copy;
		}

		// A missing state answers false, as in Unity.
		public bool Play(string animation) => this[animation] != null;
		/// <summary>
		/// Empty here, where Unity fades the named clip in over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { }
		/// <summary>
		/// Empty here, where Unity stops every state.
		/// </summary>
		public void Stop() { }
	}
}
