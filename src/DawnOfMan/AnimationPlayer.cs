/*
 * Drives a Unity legacy Animation component for one entity. play only records the request and its
 * clip list, and the next update calls playAnimation, which picks a random clip, cross-fades to it
 * and may start a sound. While a looping animation has several clips or a sound, update counts
 * down one clip length in scaled time. When the countdown runs out, it replays the sound and, if
 * there are several clips, switches to another random clip. stop clears the request, and
 * onTimeScaleChanged rescales every state's speed. The constructor and setAnimation both turn off
 * automatic play before any of this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class AnimationPlayer
	{
		public const float DefaultInterpolationTime = 0.2f;

		/// <summary>
		/// True only while a looping animation needs per-cycle work; playAnimation sets it, and
		/// play and stop clear it.
		/// </summary>
		private bool mTimedEvents = false;
		private bool mPendingAnimation = false;
		/// <summary>
		/// Countdown in time-scaled seconds until the next cycle's sound or clip switch.
		/// </summary>
		private float mCurrentAnimationTime;
		private float mInterpolationTime;
		private AnimationType mAnimationType;
		private WrapMode mWrapMode = WrapMode.Loop; 
		private AnimationFlags mFlags = AnimationFlags.None; 

		private AnimationClip[] mClips;
		private AnimationClip mClip;
		private SfxDefinition3D mCurrentAnimationSound;
		private PhysicalEntity mEntity;
		private Animation mAnimation;

		public AnimationPlayer(PhysicalEntity entity, Animation animation)
		{
			mEntity = entity;
			mAnimation = animation;
			mAnimation.playAutomatically = false;
			mAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
		}

		public void play(AnimationType animationType, WrapMode wrapMode, float interpolationTime = DefaultInterpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
		{
			// AnimationType.Count stands for "no secondary type" in the overload below.
			play(animationType, AnimationType.Count, wrapMode, interpolationTime, flags, sound);
		}

		public void play(AnimationType animationType, AnimationType secondaryAnimationType, WrapMode wrapMode, float interpolationTime = DefaultInterpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
		{
			mAnimationType = animationType;
			mCurrentAnimationTime = 0;
			mWrapMode = wrapMode;
			mFlags = flags;

			List<AnimationClip> clips = null;
			mClips = null;
			// Primary clips come first and secondary clips are appended. If the primary type has
			// none, the secondary is ignored and mClips stays null, so only a warning is logged
			// and nothing plays.
			AnimationClip[] originalClips = mEntity.getAnimations(animationType);
			if (originalClips != null && originalClips.Length > 0)
			{
				clips = new List<AnimationClip>(mEntity.getAnimations(animationType));

                if (clips != null && secondaryAnimationType != AnimationType.Count)
				{
					AnimationClip[] secondaryClips = mEntity.getAnimations(secondaryAnimationType);
					if (secondaryClips != null)
						clips.AddRange(secondaryClips);
				}

				mClips = clips.ToArray();
			}
			
			mTimedEvents = false;
			mCurrentAnimationSound = sound;
			mInterpolationTime = interpolationTime;

			// Playback is deferred to the next update through mPendingAnimation rather than
			// started here.
			if (mClips != null)
			{
				mPendingAnimation = true;
			}
			else
			{
				mPendingAnimation = false;
				Debug.LogWarning("Missing animation '" + animationType + "' for entity: " + mEntity.getName());
			}
		}

		public void addClips(AnimationType animationType)
		{
			// Prepends the new clips. A prior successful play is needed, since AddRange throws on
			// a null mClips. Nothing replays; the added clips only matter at the next random pick.
			List<AnimationClip> clips = new List<AnimationClip>(mEntity.getAnimations(animationType));
			clips.AddRange(mClips);

			mClips = clips.ToArray();
		}

		public void stop()
		{
			mAnimationType = AnimationType.Count;
			mCurrentAnimationTime = 0;
			mClips = null;
			mPendingAnimation = false;
			mTimedEvents = false;
			mCurrentAnimationSound = null;
			mAnimation.Stop();
		}

		public void playLastFrame(AnimationType animation)
		{
            if (mAnimation != null)
			{
                AnimationClip[] clips = mEntity.getPhysicalEntityType().getAnimations(animation, Age.Count, Gender.Count);
                if (clips == null || clips.Length == 0)
                {
                    throw new Exception("Model for " + mEntity + " has no clips");
                }

                // Holds a randomly chosen clip on its final frame, using ClampForever at
                // normalizedTime 1.
                AnimationClip clip = clips[Singleton<RandomGenerator>.Instance.range(0, clips.Length)];
                AnimationState animationState = mAnimation[clip.name];
                if (animationState != null)
                {
                    animationState.wrapMode = WrapMode.ClampForever;
                    animationState.normalizedTime = 1;
                    mAnimation.Play(clip.name);
                }
            }
		}

		public float getLongestVariant( AnimationType animation )
		{
            if (mAnimation == null)
			{
				return 0;
			}

            AnimationVariants[] allAnimations = mEntity.getPhysicalEntityType().getAnimations();
            // Variants are indexed by the enum's integer value. Only clips with a state on this
            // Animation count, so the result is 0 if none has one.
            AnimationClip[] animations = allAnimations[(int)animation].getDefaultAnimations();

			float longestLength = 0;
			for (int i = 0; i < animations.Length; i++ )
			{
				AnimationState animationState = mAnimation[animations[i].name];
				if ( animationState != null && animationState.length > longestLength )
				{
					longestLength = animationState.length;
				}
			}
			return longestLength;
		}

		public float getAnimationTime(AnimationType animation)
		{
			// The state name is the entity type id, an underscore, and the lower-case form of the
			// enum name; if no such state exists, the result is 0.
			string animationName = mEntity.getEntityType().getId() + "_" + Util.camelCaseToLowerCase(animation.ToString());
			AnimationState animationState = mAnimation[animationName];
			if (animationState != null)
			{
				return animationState.length;
			}
			return 0;
		}

		public void onTimeScaleChanged( float timeScale )
		{
			if (mAnimation != null)
			{
				foreach(AnimationState animationState in mAnimation)
				{
					// Every state gets the speed scale of the current mAnimationType, not of the
					// type it was played for.
					animationState.speed = TransientSingleton<TimeManager>.CurrentInstance.getPartialTimeScale() * mEntity.getAnimationSpeedScale(mAnimationType);
				}
			}
		}

		public void update(float timeStep)
		{
			if (mPendingAnimation == true)
			{
				playAnimation();
				mPendingAnimation = false;
			}

			if (mTimedEvents == true)
			{
				// timeStep only gates the countdown; the decrement itself uses Time.deltaTime
				// scaled by the partial time scale.
				if (timeStep > 0)
				{				
					mCurrentAnimationTime -= Time.deltaTime * TransientSingleton<TimeManager>.CurrentInstance.getPartialTimeScale();
					if (mCurrentAnimationTime <= 0)
					{
						if (mCurrentAnimationSound != null)
						{
							Singleton<SfxPlayer>.Instance.play3D(mCurrentAnimationSound, mEntity.getPosition());
						}

						if ( mClips.Length > 1 )
						{
							mClip = mClips[Singleton<RandomGenerator>.Instance.range(0, mClips.Length)];
							playClip(mClip, mWrapMode, mAnimationType);
						}
						
						// Adds rather than assigns, so overshoot carries over: at -0.05 with a 2 s
						// clip, the countdown becomes 1.95. With one clip, mClip is unchanged and
						// only the sound repeats.
						mCurrentAnimationTime += mClip.length;
					}
				}
			}
		}

		private void playAnimation()
		{
			if (mClips == null)
			{
				throw new Exception("Clips are null in animation:" + mAnimationType + ", in entity " + mEntity);
			}

			mClip = mClips[Singleton<RandomGenerator>.Instance.range(0, mClips.Length)];
			if (mClip == null)
			{
				throw new Exception("Clip is null in animation:" + mAnimationType + ", in entity " + mEntity);
			}

			if (mCurrentAnimationSound == null)
			{
				// With no explicit sound, a default one is looked up by the chosen clip's name.
				mCurrentAnimationSound = AudioList<AudioListGameAnimations>.Instance.getDefinition(mClip.name);
			}

			// Timed events run only for Loop wrap mode, and only when there is more than one clip
			// or a sound.
			mTimedEvents = mWrapMode == WrapMode.Loop && (mClips.Length > 1 || mCurrentAnimationSound != null); 
			if (mCurrentAnimationSound != null)
			{
				Singleton<SfxPlayer>.Instance.play3D(mCurrentAnimationSound, mEntity.getPosition());

				if(mWrapMode == WrapMode.Loop)
				{
					// The countdown starts at one clip length only when a sound exists; otherwise
					// it stays at the 0 set by play.
					mCurrentAnimationTime = mClip.length;
				}
			}

			playClip(mClip, mWrapMode, mAnimationType);
		}

		private void playClip(AnimationClip clip, WrapMode wrapMode, AnimationType animationType)
		{
			AnimationState animationState = mAnimation[clip.name];
			if (animationState != null)
			{
				// With Randomize, start at a random point in the clip, so entities sharing
				// a clip don't move in lockstep.
				animationState.normalizedTime = ((mFlags & AnimationFlags.Randomize) == 0) ? 0 : Singleton<RandomGenerator>.Instance.range01();
				animationState.wrapMode = wrapMode;
				animationState.speed = TransientSingleton<TimeManager>.CurrentInstance.getPartialTimeScale() * mEntity.getAnimationSpeedScale(animationType);
				// The fade shortens only for speeds above 1. For example, 0.2 s at speed 2 becomes
				// 0.1 s, while slower speeds keep the full 0.2 s.
				mAnimation.CrossFade(mClip.name, mInterpolationTime / Mathf.Max( 1, animationState.speed));
			}
			else
			{
				Debug.LogWarning("Could not find animation: " + mClip.name + ", in entity: " + this);
			}
		}

		/// <summary>
		/// A null animation is accepted: playLastFrame and getLongestVariant then return early, but
		/// the other methods still use mAnimation directly.
		/// </summary>
		public void setAnimation(Animation animation)
		{
			mAnimation = animation;
			if( mAnimation != null)
			{
				mAnimation.playAutomatically = false;
				mAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
			}
		}
	}
}
