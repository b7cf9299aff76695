// Stand-ins for UnityEngine's AudioSource, AudioClip and audio enums, and UnityEngine.Audio's mixer types: values held, nothing heard.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioSourceCurveType { CustomRolloff = 0 }
	public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1 }

	public class AudioClip : Object
	{
		public float length { get; internal set; }
		/// <summary>
		/// Fixed here, where Unity gives the clip's own sample rate.
		/// </summary>
		public int frequency { get; } = 44100;
		public AudioClipLoadType loadType { get; }
		public bool preloadAudioData { get; } = true;
		public bool loadInBackground { get; }
	}

	public class AudioSource : Behaviour
	{
		bool mPlaying, mPaused;
		float mStartTime, mPauseTime;

		public AudioClip clip { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		// A clip plays for its length (scaled by pitch) in real time, or until stopped when it loops.
		public bool isPlaying => mPlaying && !mPaused && clip != null
			&& (loop || (Time.realtimeSinceStartup - mStartTime) * Math.Abs(pitch) <= clip.length);

		public void Play() { mPlaying = true; mPaused = false; mStartTime = Time.realtimeSinceStartup; }
		public void Stop() { mPlaying = false; mPaused = false; }
		public void Pause() { if (mPlaying && !mPaused) { mPaused = true; mPauseTime = Time.realtimeSinceStartup; } }
		public void UnPause() { if (mPaused) { mPaused = false; mStartTime += Time.realtimeSinceStartup - mPauseTime; } }
		/// <summary>
		/// Empty here, where Unity sets that curve on the source.
		/// </summary>
		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixerSnapshot : Object
	{
		/// <summary>
		/// Empty here, where Unity blends the mixer to this snapshot over timeToReach seconds.
		/// </summary>
		public void TransitionTo(float timeToReach) { }
	}
}
