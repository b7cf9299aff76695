/*
 * Sinks a dead body into the ground and then destroys it. The renderer drops one unit per second
 * below the position recorded at init, and after three seconds the entity is removed.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateDecaying : BeingState
	{
		private Vector3 mDeathPosition;
		private const float Time = 3.0f;
		private DecayingSaveState mDecayingSaveState = new DecayingSaveState();
		
		public BeingStateDecaying() { mSaveState.DerivedState = mDecayingSaveState; }

		public static BeingStateDecaying create()
		{
			return new BeingStateDecaying();
		}

		public override void onInit()
		{
			mBeing.playLastFrame(AnimationType.Dying);
			mDeathPosition = mBeing.getPosition();
		}

		public override void update(float timeStep)
		{
			mDecayingSaveState.Time += timeStep;
			Vector3 position = mDeathPosition;
			position.y -= mDecayingSaveState.Time;
			mBeing.setRendererPosition(position);

			if (mDecayingSaveState.Time > Time)
				EntityManager.CurrentInstance.destroyPhysicalEntity(mBeing);
		}

		public override bool requiresAlive() { return false; }

		private class DecayingSaveState
		{
			public float Time = 0.0f;
		}
	}
}
