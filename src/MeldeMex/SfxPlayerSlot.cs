/*
 * One reusable AudioSource in the player's pool, created on first play under the shared parent.
 * play configures pitch, volume, clip, rolloff and flags, then starts the clip or leaves a delay;
 * update, driven by SfxPlayer each frame, counts the delay down and steps fade-in and fade-out.
 * stopPlaying returns the slot to its idle name and drops its definition.
 */
using UnityEngine;

namespace MeldeMex
{
	public class SfxPlayerSlot
	{
		private SfxPlayer mPlayer;

		private SfxDefinition mDefinition;
		private GameObject mParent;
		private AudioSource mAudioSource;

		private int mIndex;

		/// <summary>
		/// Seconds left before a delayed clip starts; zero means none pending.
		/// </summary>
		private float mDelay = 0;
		/// <summary>
		/// Fade progress running from 1 down to 0; volume is scaled by 1 minus this while fading
		/// in.
		/// </summary>
		private float mFadeIn = 0;
		/// <summary>
		/// Fade progress from 1 down to 0; the clip stops once it drops below zero.
		/// </summary>
		private float mFadeOut = 0;

		private const string AudioSourceName = "Sfx";

		private float mVolume = 0;

		/// <summary>
		/// Fade progress per second, 1/fadeTime; a fadeTime of 0.5 gives 2, so a fade lasts half a
		/// second.
		/// </summary>
		private float mFadeSpeed = 1;

		/// <summary>
		/// Curve and keyframes kept per slot and refilled only when the custom rolloff settings
		/// change.
		/// </summary>
		private AnimationCurve mCurve = new AnimationCurve();
		private Keyframe[] mKeyframes = new Keyframe[4];

		//-------------------------------------------------------------------------
		public SfxPlayerSlot (SfxPlayer player, GameObject parent, int index)
		{
			mParent = parent;
			mIndex = index;
			mPlayer = player;
		}
		
		//-------------------------------------------------------------------------
		public bool isFree ()
		{
			if (mAudioSource == null)
				return true;

			// A slot waiting out a delay is not playing yet but is still busy.
			if (!mAudioSource.isPlaying && mDelay == 0)
				return true;

			return false;
		}

		//-------------------------------------------------------------------------
		public bool isLooping ()
		{
			if (mAudioSource != null && mAudioSource.isPlaying && mAudioSource.loop)
				return true;

			return false;
		}

		public bool isPlaying ()
		{
			if (mAudioSource != null && mAudioSource.isPlaying)
				return true;

			return false;
		}

		//-------------------------------------------------------------------------
		public bool isFadingOut()
		{
			return mFadeOut > 0;
		}

		//-------------------------------------------------------------------------
		public void play (SfxDefinition definition, Vector3 position, float spatialBlend, float volume, AudioFlags flags, float fadeTime)
		{
			if (mAudioSource == null)
			{
				GameObject source = new GameObject();
				source.transform.parent = mParent.transform;
				mAudioSource = source.AddComponent<AudioSource>();
				mAudioSource.playOnAwake = false;

				mAudioSource.name = AudioSourceName + mIndex;
			}

			mAudioSource.pitch = 1;
			FloatRange pitchRange = definition.getPitchRange();
			// Pitch is randomised only when the range differs from exactly 1 to 1, with both ends
			// clamped to 0..3.
			if (pitchRange.Min != 1 || pitchRange.Max != 1)
			{
				mAudioSource.pitch = Singleton<RandomGenerator>.Instance.range(Mathf.Clamp(pitchRange.Min, 0.0f, 3.0f), Mathf.Clamp(pitchRange.Max, 0.0f, 3.0f));
			}

			float variationVolume = 1;
			FloatRange volumeRange = definition.getVolumeRange();
			if (volumeRange.Min != 1 || volumeRange.Max != 1)
			{
				variationVolume = Singleton<RandomGenerator>.Instance.range(Mathf.Clamp(volumeRange.Min, 0.0f, 3.0f), Mathf.Clamp(volumeRange.Max, 0.0f, 3.0f));
			}

			if (mAudioSource.isPlaying)
			{
				mAudioSource.Stop();
			}

			AudioClip clip = definition.Clip;
			if (definition.AlternativeClips.Length > 0)
			{
				if(definition.Clip == null)
				{
					throw new System.Exception("Sound has alternative clips but no main clip");
				}

				// A draw of 0 keeps the main clip; any other draw picks AlternativeClips[index −
				// 1].
				int index = Singleton<RandomGenerator>.Instance.range(0, definition.AlternativeClips.Length + 1);
				if(index  > 0)
				{
					clip = definition.AlternativeClips[index - 1];
				}
			}

			mAudioSource.clip = clip;
			mAudioSource.outputAudioMixerGroup = definition.MixerGroup;

			if(spatialBlend > 0)
			{
				float min = definition.getRolloffRange().Min;
				float max = definition.getRolloffRange().Max;

				if(definition.getRolloffMode() == AudioRolloffMode.Linear)
				{
					mAudioSource.rolloffMode = AudioRolloffMode.Linear;
					mAudioSource.minDistance = min;
					mAudioSource.maxDistance = max;
				}
				else
				{
					// The curve is rebuilt only when the mode or distances differ from the last
					// setup. With min 2 and max 20 the keys sit at 2 (1), about 7.99 (0.428),
					// about 13.99 (0.142) and 20 (0).
					if(mAudioSource.rolloffMode != AudioRolloffMode.Custom || mAudioSource.minDistance != min || mAudioSource.maxDistance != max)
					{
						mAudioSource.rolloffMode = AudioRolloffMode.Custom;
						mAudioSource.minDistance = min;
						mAudioSource.maxDistance = max;
						float range = max - min;

						mKeyframes[0] = new Keyframe(min, 1);
						mKeyframes[1] = new Keyframe(min + range * 0.333f, 0.428f);
						mKeyframes[2] = new Keyframe(min + range * 0.666f, 0.142f);
						mKeyframes[3] = new Keyframe(max, 0);

						mCurve.keys = mKeyframes;
						mCurve.SmoothTangents(0, 0f);
						mCurve.SmoothTangents(1, 0f);
						mCurve.SmoothTangents(2, 0f);
						mCurve.SmoothTangents(3, 0f);

						mAudioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, mCurve);
					}
				}
			}

			mAudioSource.spatialBlend = spatialBlend;

			// Loop is set exactly when the Loop flag bit is present.
			mAudioSource.loop = !(((flags & AudioFlags.Loop) == 0));

			mAudioSource.transform.position = position;

			mAudioSource.volume = definition.Volume * variationVolume * volume;

			mFadeIn = 0;
			mFadeOut = 0;
			// A fade starts the source silent; update raises it over fadeTime seconds.
			if ((flags & AudioFlags.Fade) != 0)
			{
				mFadeIn = 1;
				mAudioSource.volume = 0;
				mFadeSpeed = 1 / fadeTime;
			}

			float delay = definition.getDelay();
			// With a delay the clip is not started here; update calls Play once the delay runs
			// out.
			if (delay == 0)
			{
				mAudioSource.Play();
				mDelay = 0;
			}
			else
			{
				mDelay = delay;
			}

			mDefinition = definition;
			mVolume = volume;

			// Looping slots carry the clip name so they can be told apart in the hierarchy.
			if (mAudioSource.loop)
				mAudioSource.name = AudioSourceName + mIndex + " - Looping " + definition.Clip.name;
		}

		//-------------------------------------------------------------------------
		public void stop (AudioFlags flags, float fadeTime = 1)
		{
			// A stop during a pending delay cancels the sound before it starts.
			if (mDelay > 0)
			{
				mDelay = 0;
				stopPlaying();
			}
			else if (mAudioSource.isPlaying)
			{
				// With Fade the slot keeps playing and update ramps it down; otherwise it stops at
				// once.
				if ((flags & AudioFlags.Fade) != 0)
				{
					mFadeOut = 1;
					mFadeSpeed = 1/fadeTime;
				}
				else
				{
					stopPlaying();
				}
			}
		}

		//-------------------------------------------------------------------------
		public void clear ()
		{
			// Only forgets the delay and definition; the AudioSource itself is not stopped.
			mDelay = 0;
			mDefinition = null;
		}

		public AudioClip getClip ()
		{
			if (mAudioSource.isPlaying)
				return mAudioSource.clip;

			return null;
		}

		public SfxDefinition getDefinition ()
		{
			return mDefinition;
		}

		//-------------------------------------------------------------------------
		public void update (float timeStep)
		{
			if (mDefinition != null)
			{
				if (mDelay > 0)
				{
					// The delay runs in game time, scaled by the player's game speed, while fades
					// use the raw time step.
					mDelay -= timeStep*mPlayer.getGameSpeed();
					if (mDelay < 0)
					{
						mDelay = 0;

						mAudioSource.Play();
					}
				}

				if (mFadeIn > 0)
				{
					mFadeIn -= timeStep*mFadeSpeed;
					if (mFadeIn < 0)
						mFadeIn = 0;

					// Volume climbs from 0 toward mVolume times the definition volume as mFadeIn
					// falls.
					mAudioSource.volume = (1 - mFadeIn)*mVolume*mDefinition.Volume;
				}

				if (mFadeOut > 0)
				{
					mFadeOut -= timeStep*mFadeSpeed;

					// Volume follows mFadeOut down; the slot stops after it passes below zero.
					mAudioSource.volume = mFadeOut*mVolume*mDefinition.Volume;

					if (mFadeOut < 0)
					{
						mFadeOut = 0;
						stopPlaying();
					}
				}
			}
		}

		private void stopPlaying()
		{
			mAudioSource.Stop();
			mDefinition = null;
			// Clearing the definition lets update skip this slot until the next play.
			mVolume = 0;

			mAudioSource.name = AudioSourceName + mIndex;
		}

		//-------------------------------------------------------------------------
		public void setVolume (float volume)
		{
			mVolume = volume;

			// Keeps any fade-in progress so a volume change mid-fade does not jump to full level.
			mAudioSource.volume = (1 - mFadeIn) * mVolume * mDefinition.Volume;
		}
	}
}
