/*
 * Makes a being follow the Human attached to it, as long as a Transport is also attached. It
 * switches between two phases, Idle and Moving, using a 0.1 margin so it does not flip between
 * them at the boundary. In the Moving phase it steps toward a point just behind the human, moving
 * no faster than the human does. It also copies the human's nearest active node on each update.
 */
using System;

using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStatePulling : BeingState

    {

        public static BeingStatePulling create()

        {

            BeingStatePulling being = new BeingStatePulling();

            return being;

        }

        public override void onInit()

        {

            mBeing.playAnimation(AnimationType.Idle, WrapMode.Loop, null);

        }

        public override void update(float timeStep)

        {

            Human human = mBeing.getAttached<Human>();



            // Both attachments must be present. If either one is missing, the being drops to idle
            // and leaves this state.
            if (human != null && mBeing.getAttached<Transport>() != null)

            {

                switch (mPullingState)

                {

                    case PullingState.Idle:

                        updateStateIdle();

                        break;

                    case PullingState.Moving:

                        updateStateMoving(timeStep);

                        break;

                }



                // The node is copied even on updates where the being doesn't move, so its node
                // always tracks the human it is pulled by.
                mBeing.setNearestActiveNode(human.getNearestActiveNode());

            }

            else

            {

                mBeing.setIdle(AnimationType.Count);

            }

        }

        private void updateStateMoving(float timeStep)

        {

            Human human = mBeing.getAttached<Human>();

            // The follow distance is the being's largest half size plus 0.75. For example, a half
            // size of 1 gives 1.75.
            float followDistance = getFollowDistance();



            Vector3 deltaPos = human.getPosition() - mBeing.getPosition();

            // Moving returns to Idle once the gap is at or below the follow distance. With a 1.75
            // follow distance, movement stops at 1.75 but only restarts above 1.85.
            if (deltaPos.magnitude > followDistance)

            {

                Vector3 dir = deltaPos.normalized;

                Vector3 side = Vector3.Cross(dir, Constants.Vector3Up).normalized;

                // The target point lies the follow distance behind the human, along the line
                // between them. It is pushed 0.05 sideways, along the cross product of that line
                // with up, and then floored to the ground.
                Vector3 followPos = GameUtil.floorPosition(human.getPosition() - dir * followDistance + side * 0.05f);



                Vector3 toFollow = followPos - mBeing.getPosition();

                float toFollowMagnitude = toFollow.magnitude;



                // If the being is already within 0.1 of the target point, it neither moves nor
                // turns on this update.
                if (toFollowMagnitude > 0.1f)

                {

                    // The step is capped by the remaining distance, so it never overshoots. For
                    // example, a speed of 2 and a timeStep of 0.1 give at most 0.2.
                    float movement = Mathf.Min(toFollowMagnitude, timeStep * human.getMoveSpeed());



                    mBeing.setPosition(mBeing.getPosition() + toFollow.normalized * movement);

                    Vector3 followDirection = toFollow.normalized;

                    Vector3 forward = mBeing.getDirection();

                    // When the target lies within 90 degrees of the current facing, the direction
                    // vector is moved toward it by at most timeStep. Otherwise it snaps straight
                    // to the target direction.
                    if (Vector3.Dot(followDirection, forward) > 0f)

                    {

                        mBeing.setDirection(Vector3.MoveTowards(forward, followDirection, timeStep));

                    }

                    else

                    {

                        mBeing.setDirection(followDirection);

                    }

                }

            }

            else

            {

                mPullingState = PullingState.Idle;

                mBeing.playAnimation(AnimationType.Idle, WrapMode.Loop, null);

            }

        }



        private void updateStateIdle()

        {

            Human human = mBeing.getAttached<Human>();

            float followDistance = getFollowDistance();

            Vector3 deltaPos = human.getPosition() - mBeing.getPosition();



            if (deltaPos.magnitude > followDistance + 0.1f)

            {

                mPullingState = PullingState.Moving;

                mBeing.playAnimation(AnimationType.Moving, WrapMode.Loop, null);

            }

        }



        private float getFollowDistance()

        {

            return mBeing.getMaxHalfSize() + 0.75f;

        }



        /// <summary>
        /// This reports true in both phases, including Idle while the being stands still.
        /// </summary>
        public override bool isMoving()

        {

            return true;

        }



        private PullingState mPullingState = PullingState.Idle;

    }

}
