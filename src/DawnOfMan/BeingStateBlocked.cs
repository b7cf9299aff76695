/*
 * Keeps an active being in a looping idle animation, adds up tick time, and sets the being idle
 * once the total passes MaxTime.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateBlocked : BeingState
    {
        /// <summary>
        /// Measured in the same units as the tick time step; the state ends on the first tick where
        /// the sum exceeds 3.0.
        /// </summary>
        public const float MaxTime = 3.0f;

        private class BlockedSaveState
        {
            public float Time;
        }

        /// <summary>
        /// Time is part of the saved state, so a restored block continues its count.
        /// </summary>
        private BlockedSaveState mBlockedSaveState = new BlockedSaveState();

        public BeingStateBlocked()
        {
            mSaveState.DerivedState = mBlockedSaveState;
        }

        public static BeingStateBlocked create()
        {
            BeingStateBlocked beingStateBlocked = new BeingStateBlocked();

            return beingStateBlocked;
        }

        public override void onInit()
        {
            // An inactive being cannot be made blocked; init throws.
            if (!mBeing.isActive())
            {
                throw new System.Exception("Can not se an entity as blocked when not active");
            }

            mBeing.playAnimation(AnimationType.Idle, UnityEngine.WrapMode.Loop, null);
        }

        public override void tick(float timeStep)
        {
            mBlockedSaveState.Time += timeStep;

            if (mBlockedSaveState.Time > MaxTime)
            {
                mBeing.setIdle(AnimationType.Count, 0.0f);
            }
        }
    }
}
