/*
 * Knocks a human back along a given direction and then makes it stand up. The start point and
 * landing point are fixed once on first init and kept in the save state. From then on, update
 * moves the being a fixed distance along the start-to-landing line with a fast-then-slowing curve.
 * After one second the being is sent to idle with a stand-up animation, and attacks are ignored
 * for the whole fall.
 */
using MeldeMex;
using System.Xml.Serialization;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateFalling : BeingState
    {
        /// <summary>
        /// Distance covered in the fall, in world units, reached when the elapsed time equals Time.
        /// </summary>
        private const float Displacement = 5.0f;
        private const float Time = 1.0f;
        private const float StandUpTime = 1.0f;

        private FallingSaveState mFallingSaveState = new FallingSaveState();

        public BeingStateFalling()
        {
            mSaveState.DerivedState = mFallingSaveState;
        }

        public static BeingStateFalling create(Vector3 direction)
        {
            BeingStateFalling being = new BeingStateFalling();
            being.initState(direction);
            return being;
        }

        public void initState(Vector3 direction)
        {
            mFallingSaveState.Direction = direction;
        }

        public override void onFirstInit()
        {
            mFallingSaveState.OriginalPosition = mBeing.getPosition();

            // The landing point adds up to one unit of random flat scatter and is floored onto the
            // ground, so the fall direction varies slightly around the push direction.
            mFallingSaveState.LandingPosition = GameUtil.floorPosition(
                    mBeing.getPosition() +
                    mFallingSaveState.Direction * Displacement +
                    Singleton<RandomGenerator>.Instance.rangeFlatVector(1.0f));

            // Anything attached to the being is released before it starts moving.
            mBeing.detachAll();
        }

        public override void onInit()
        {
            // Inactive beings skip the animation and item drop, but update still moves them.
            if (mBeing.isActive())
            {
                Human human = (Human)mBeing;
                human.playAnimation(AnimationType.Falling, WrapMode.ClampForever);
                // Heavy items and any transport are dropped, and the held prop is cleared, because
                // the falling animation shows empty hands.
                human.dropHeavyItemsAndTransport();
                human.setActiveProp(null);
            }
        }

        public override void update(float timeStep)
        {
            mFallingSaveState.Time += timeStep;

            float t = Mathf.Clamp01(mFallingSaveState.Time / Time);
            // The square root makes the move start fast and slow down. At 0.25 seconds, t is
            // sqrt(0.25) = 0.5, so the being has already covered 2.5 of the 5 units.
            t = Mathf.Sqrt(t);

            Vector3 direction = (mFallingSaveState.LandingPosition - mFallingSaveState.OriginalPosition).normalized;

            // Only the direction toward LandingPosition is used. The distance is always
            // Displacement, so the being ends exactly 5 units from the start, not at the floored
            // landing point.
            mBeing.setPosition(mFallingSaveState.OriginalPosition + direction * t * Displacement);

            if (mFallingSaveState.Time > Time)
            {
                // Once a full second has passed, the being goes idle while playing a one-second
                // stand-up animation.
                mBeing.setIdle(AnimationType.StandingUp, StandUpTime);
            }
        }

        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            return false;
        }

        private class FallingSaveState
        {
            public float Time;
            public Vector3 Direction;
            public Vector3 OriginalPosition;
            public Vector3 LandingPosition;
        }
    }
}
