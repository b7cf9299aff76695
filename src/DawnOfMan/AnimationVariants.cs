/*
 * Chooses which set of animation clips a being uses by age and gender, and registers the chosen
 * clips on a Unity Animation component. The constructor replaces a null or empty female or young
 * set with the default set. Because of that, later lookups only have to check lengths, and the
 * young set wins over the female set.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Class that handles animations for a being.
	/// </summary>
	public class AnimationVariants
	{
		private AnimationClip[] mDefaultAnimations;
		private AnimationClip[] mFemaleAnimations;
		private AnimationClip[] mYoungAnimations;

		public AnimationVariants(AnimationClip[] defaultAnimations, AnimationClip[] femaleAnimations, AnimationClip[] youngAnimations)
		{
			mDefaultAnimations = defaultAnimations;
			mFemaleAnimations = femaleAnimations;
			mYoungAnimations = youngAnimations;

			// After this substitution both variant fields reference a real array whenever
			// defaultAnimations is non-null.
			if (femaleAnimations == null || femaleAnimations.Length == 0)
			{
				mFemaleAnimations = defaultAnimations;
			}

			if (youngAnimations == null || youngAnimations.Length == 0)
			{
				mYoungAnimations = defaultAnimations;
			}
		}

		public AnimationClip[] getAnimations(Age age, Gender gender)
		{
			RandomGenerator rnd = Singleton<RandomGenerator>.Instance;

			// Young variant.
			if (age == Age.Young)
			{
				if (mYoungAnimations.Length > 0)
				{
					return mYoungAnimations;
				}
			}

			// Female variant.
			if (gender == Gender.Female)
			{
				if (mFemaleAnimations.Length > 0)
				{
					return mFemaleAnimations;
				}
			}

			if (mDefaultAnimations.Length > 0)
			{
				return mDefaultAnimations;
			}

			// Reached only when the chosen variant and the default set are both empty.
			return null;
		}
		
		/// <summary>
		/// Age.Count and Gender.Count act as "unspecified" defaults and select the default clips. A
		/// young female gets the young clips, because age is checked first.
		/// </summary>
		public void addToComponent(Animation animation, Age age = Age.Count, Gender gender = Gender.Count)
		{
			AnimationClip[] animations = mDefaultAnimations;
			if (age == Age.Young)
			{
				animations = mYoungAnimations;
			}
			else if (gender == Gender.Female)
			{
				animations = mFemaleAnimations;
			}

			for (int i=0; i<animations.Length; ++i)
			{
				// Each clip is registered under its own name, so later playback refers to clips by
				// name.
				animation.AddClip(animations[i], animations[i].name);
			}
		}

		public AnimationClip[] getDefaultAnimations()
		{
			return mDefaultAnimations;
		}	
	}
}
