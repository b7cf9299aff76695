/*
 * Keeps a human walking beside an animal it has attached to through a transport. Every frame,
 * update computes a slot position around the animal from the human's attachment index and count.
 * It then moves the human toward that slot at its move speed and copies the animal's nearest
 * active node. If the target, transport or attachment is lost, or the human needs to drink, eat or
 * shelter, the human is detached and set idle.
 */
using MeldeMex;
using UnityEngine;
using System.Xml.Serialization;

namespace DawnOfMan
{
    public class BeingStateFollowing : BeingState
    {
        /// <summary>
        /// Recomputed every frame and not saved, since it derives from the target's current
        /// position.
        /// </summary>
        private Vector3 mTargetPosition;
        private FollowingSaveState mFollowingSaveState = new FollowingSaveState();

        public BeingStateFollowing()
        {
            mSaveState.DerivedState = mFollowingSaveState;
        }

        public static BeingStateFollowing create(PhysicalEntity target)
        {
            BeingStateFollowing being = new BeingStateFollowing();
            being.initState(target);
            return being;
        }

        public void initState(PhysicalEntity target)
        {
            mFollowingSaveState.Target = new EntityRef<PhysicalEntity>(target);
        }

        public override void onInit()
        {
            // Assumes a transport is attached when the state starts, because its type supplies the
            // walking animation.
            mBeing.playAnimation(mBeing.getAttached<Transport>().getTransportType().getAnimation(), WrapMode.Loop);
            mBeing.setActiveProp(null);
        }

        public override void update(float timeStep)
        {
            // Just going near the animal from our current position to a given position on the side of the animal.

            PhysicalEntity target = mFollowingSaveState.Target.Value;
            Transport attachedEntity = mBeing.getAttached<Transport>();
            Human human = (Human)mBeing;
            if (target != null &&
                attachedEntity != null && target.isActive() &&
                !human.hasToDrink() && !human.hasToEat() &&
                !human.hasToShelter() && target.getAttachedEntity() != null)
            {
                int index = attachedEntity.getAttachmentIndex(mBeing);
                int count = attachedEntity.getAttachmentCount();

                // Odd indices go to the left (negative) side and even indices to the right.
                float dir = index % 2 != 0 ? -1.0f : 1.0f;
                // Integer division spreads pairs outward. Index 0 gives 1, index 1 gives -1, index
                // 2 gives 1, index 3 gives -2 and index 4 gives 2.
                dir *= 1.0f + (index - 1) / 2;

                // Followers further out to the side also stay further behind the animal.
                float offset = Mathf.Abs(dir);

                // With two attachments, and for index 3 of four, the human walks directly behind
                // the animal at distance 2.
                if ((count == 2) || ((count == 4) && (index == 3)))
                {
                    dir = 0.0f;
                    offset = 2.0f;
                }

                // The slot lies dir units along the animal's right and offset units behind it.
                mTargetPosition = target.getPosition() + dir * target.getRight() - target.getDirection() * offset;
                
                // just make this unit go towards the animal.
                Vector3 targetPathDirection = mTargetPosition - mBeing.getPosition();
                float distance = targetPathDirection.magnitude;

                // Within 0.1 units, the human snaps to the slot and takes the animal's heading
                // instead of stepping, which avoids jitter.
                if (distance < 0.1f)
                {
                    mBeing.setPosition(mTargetPosition);
                    mBeing.setDirection(target.getDirection());
                }
                else
                {
                    Vector3 direction = targetPathDirection.normalized;
                    // The step is capped at the remaining distance so the human never overshoots
                    // the slot.
                    float dist = Mathf.Min(mBeing.getMoveSpeed() * timeStep, distance);
                    mBeing.setTransform(mBeing.getPosition() + direction * dist, direction);
                }

                // The follower shares the animal's active node, keeping its node membership in
                // step with the animal it walks beside.
                mBeing.setNearestActiveNode(target.getNearestActiveNode());
           }
            else
            {
                mBeing.detachAll();
                mBeing.setIdle();
            }
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mFollowingSaveState.Target.Value;
        }
        
        private class FollowingSaveState
        {
            public EntityRef<PhysicalEntity> Target;
        };

    }
}
