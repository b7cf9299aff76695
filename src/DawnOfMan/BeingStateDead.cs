/*
 * Holds a being in death. First init reports the death type and attacker through onDeath and snaps
 * the body to the floor, and onInit freezes it on the last dying frame. Each tick counts time
 * until the body switches to the decaying state, and resetTime restarts that countdown.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateDead : BeingState
	{
		private const float DecayTime = 360.0f;
		private DeadSaveState mDeadSaveState = new DeadSaveState();
		
		public BeingStateDead() { mSaveState.DerivedState = mDeadSaveState; }

		public static BeingStateDead create(DeathType deathType, Being attacker)
		{
			BeingStateDead beingState = new BeingStateDead();
			beingState.initState(deathType, attacker);
			return beingState;
		}
		
		public void initState(DeathType deathType, Being attacker)
		{
			mDeadSaveState.DeathType = deathType;
			mDeadSaveState.Attacker = new EntityRef<Being>(attacker);
		}
		
		public override void tick(float timeStep)
		{
			mDeadSaveState.Time += timeStep;

			if (shouldDecay())
				mBeing.setState(BeingStateDecaying.create());
		}

		private bool shouldDecay()
		{
			// A body with no extractable resources decays after 15 seconds; otherwise it waits
			// DecayTime, 360 seconds.
			if (mBeing.getExtractableResources() == null)
			{
				if (mDeadSaveState.Time > 15.0f)
					return true;
			}
			if (mDeadSaveState.Time > DecayTime)
				return true;
			return false;
		}

		public override void onFirstInit()
		{
			base.onFirstInit();
			
			mBeing.onDeath(mDeadSaveState.DeathType, mDeadSaveState.Attacker.Value);
			mBeing.snapToFloor();
		}

		public override void onInit()
		{
			mBeing.playLastFrame(AnimationType.Dying);
		}

		public void resetTime()
		{
			mDeadSaveState.Time = 0.0f;
		}

		public override bool requiresAlive() { return false; }
		public override bool shouldReactToAttack(PhysicalEntity attacker) { return false; }

		private class DeadSaveState
		{
			public DeathType DeathType;
			public EntityRef<Being> Attacker;
			public float Time = 0.0f;
		}
	}
}
