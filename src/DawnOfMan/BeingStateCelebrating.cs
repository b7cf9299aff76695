/*
 * Clears the Victorious flag and loops the victory animation, plays the human's victory sound once
 * on first entry, then counts down the longest victory variant before returning the being to idle.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateCelebrating : BeingState
	{
		private CelebratingSaveState mCelebratingSaveState = new CelebratingSaveState();
		
		public BeingStateCelebrating() { mSaveState.DerivedState = mCelebratingSaveState; }

		public static BeingStateCelebrating create()
		{
			return new BeingStateCelebrating();
		}

		public override void onInit()
		{
			mBeing.clearStatusFlag(StatusFlags.Victorious);
			mBeing.playAnimation(AnimationType.Victory, WrapMode.Loop);
		}

		public override void onFirstInit()
		{
			// The countdown is set here rather than in onInit, so later calls to onInit leave the
			// remaining time unchanged.
			mCelebratingSaveState.TimeLeft = mBeing.getLongestVariant(AnimationType.Victory);
			
			Human human = (Human)mBeing;
			SfxPlayer.Instance.play3D(human.getVictorySound(), human.getPosition());
		}

		public override void update(float timeStep)
		{
			mCelebratingSaveState.TimeLeft -= timeStep;
			if (mCelebratingSaveState.TimeLeft <= 0.0f)
				mBeing.setIdle(AnimationType.Count, 0.0f);
		}

		private class CelebratingSaveState
		{
			public float TimeLeft = 0.0f;
		}
	}
}
