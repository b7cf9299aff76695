/*
 * Shared logic for a human working on a Buildable. It alternates between two saved actions. Moving
 * walks to a point on a ring around the construction position. Building plays the work animation
 * and calls increaseBuildingOperation each update, for up to BuildActionTime, before a new point
 * is picked, which moves builders around the site. After each building stint the task stops if the
 * human must drink, eat, rest or shelter, and a missing buildable stops it at once.
 * BeingStateBuilding supplies the progress rule and the animation.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class BeingStateBuildableOperation : BeingState
    {
        protected enum Action
        {
            Building,
            Moving
        }

        protected class BuildableOperationSaveState
        {
            public EntityRef<Buildable> Buildable;
            /// <summary>
            /// Every state starts by moving to a spot before it builds.
            /// </summary>
            public Action Action = Action.Moving;
            /// <summary>
            /// Point on the ring chosen by setActionMoving.
            /// </summary>
            public Vector3 MoveTarget;
            public float BuildingActionTime = 0;
            public object DerivedState;
        }

        protected BuildableOperationSaveState mBuildableOperationSaveState = new BuildableOperationSaveState();

        /// <summary>
        /// Length of one building stint; BuildingActionTime is reset to 0 whenever building starts.
        /// </summary>
        private const float BuildActionTime = 25.0f;

        protected abstract AnimationType getAnimationType();
        protected abstract void increaseBuildingOperation(float timeStep);

        public BeingStateBuildableOperation()
        {
            mSaveState.DerivedState = mBuildableOperationSaveState;
        }

        public void initState(Buildable buildable)
        {
            mBuildableOperationSaveState.Buildable = new EntityRef<Buildable>(buildable);
        }

        public override void onFirstInit()
        {
            // The first move target is chosen before the builder is counted on the buildable;
            // destroy removes that count.
            setActionMoving();

            mBuildableOperationSaveState.Buildable.Value.addBuilder();
        }

        public override void destroy()
        {
            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;

            if (buildable != null)
            {
                buildable.removeBuilder();
            }
        }

        public override void onInit()
        {
            // Replays the animation for whichever action was saved.
            mBeing.playAnimation(mBuildableOperationSaveState.Action == Action.Moving ? AnimationType.Moving : AnimationType.BuildingHigh, WrapMode.Loop, null);
            mBeing.setActiveProp(null, null, null);
        }

        public override void update(float timeStep)
        {
            Human human = (Human)mBeing;
            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;

            Vector3 currentPosition = mBeing.getPosition();

            bool InterruptTask = false;

            if (buildable != null)
            {
                switch (mBuildableOperationSaveState.Action)
                {
                    case Action.Moving:
                        {
                            Vector3 displacement = mBuildableOperationSaveState.MoveTarget - currentPosition;
                            float distance = displacement.magnitude;
                            // Being within 0.25 of the move target counts as arrived.
                            float moveThrehold = 0.25f;

                            if (distance > moveThrehold)
                            {
                                Vector3 moveDirection = displacement.normalized;

                                // A step never overshoots. With speed 2 and timeStep 0.1 it moves
                                // 0.2, or the remaining distance if that is smaller.
                                float displacementInFrame = Mathf.Min(distance, timeStep * mBeing.getMoveSpeed());
                                mBeing.setTransform(currentPosition + moveDirection * displacementInFrame, moveDirection);
                            }
                            else
                            {
                                setActionBuilding();

                                // On arrival the human faces the construction position and starts
                                // the subclass's work animation.
                                mBeing.setDirection((buildable.getConstructionPosition(currentPosition) - currentPosition).normalized);
                                mBeing.playAnimation(getAnimationType(), WrapMode.Loop, null);
                            }
                            break;
                        }
                    case Action.Building:
                        {
                            mBuildableOperationSaveState.BuildingActionTime += timeStep;

                            if (mBuildableOperationSaveState.BuildingActionTime > BuildActionTime)
                            {
                                setActionMoving();

                                mBeing.playAnimation(AnimationType.Moving, WrapMode.Loop, null);

                                // Needs are checked only at the end of a stint, so a stint is
                                // never cut short by them.
                                if (human.hasToDrink() || human.hasToEat() || human.hasToRest() || human.hasToShelter())
                                {
                                    InterruptTask = true;
                                }
                            }
                            else
                            {
                                increaseBuildingOperation(timeStep);
                            }

                            break;
                        }
                }
            }
            else
            {
                // A missing buildable ends the task on the same update.
                InterruptTask = true;
            }

            if (InterruptTask)
            {
                // The task is cleared before going idle.
                human.clearTask();

                human.setIdle(AnimationType.Count, 0.0f);
            }
        }

        protected Buildable getBuildable()
        {
            return mBuildableOperationSaveState.Buildable.Value;
        }

        private void setActionMoving()
        {
            Buildable buildable = mBuildableOperationSaveState.Buildable.Value;

            Vector3 constructionPosition = GameUtil.floorPosition(buildable.getConstructionPosition(mBeing.getPosition()));

            // Ring radius is half size plus 1 plus the type's extra distance; for example, half
            // size 2 and extra 0.5 give 3.5.
            float baseDistance = buildable.getMinHalfSize() + 1 + buildable.getBuildableType().getExtraConstructionDistance();

            // Requires the being to be a Resident; the cast throws otherwise.
            Human resident = (Resident)mBeing;
            float range;
            // The random offset reaches half the ring radius when alone and twice it near other
            // performers. With a radius of 3.5 that is 1.75 or 7, which spreads crowded builders
            // farther apart.
            if (!resident.isNearOtherPerformer())
            {
                range = baseDistance / 2;
            }
            else
            {
                range = baseDistance * 2;
            }

            Vector3 targetPosition = mBeing.getPosition() + RandomGenerator.Instance.rangeFlatVector(range);
            
            targetPosition = GameUtil.floorPosition(targetPosition);

            // A point within 1 of the centre gives a poor direction, so the buildable's own
            // direction is used instead.
            if ((targetPosition - constructionPosition).sqrMagnitude < 1.0f)
            {
                targetPosition = constructionPosition + buildable.getDirection();
            }

            Vector3 normalizedTargetToConstructionPosition = (targetPosition - constructionPosition).normalized;

            // The direction is projected onto the ring, so the move target lies baseDistance from
            // the construction position.
            mBuildableOperationSaveState.MoveTarget = constructionPosition + normalizedTargetToConstructionPosition * baseDistance;

            mBuildableOperationSaveState.Action = Action.Moving;
        }

        private void setActionBuilding()
        {
            mBuildableOperationSaveState.Action = Action.Building;
            mBuildableOperationSaveState.BuildingActionTime = 0;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mBuildableOperationSaveState.Buildable.Value;
        }
    }

    public class BeingStateBuilding : BeingStateBuildableOperation
    {
        public BeingStateBuilding() : base()
        {
        }

        public static BeingStateBuilding create(Buildable buildable)
        {
            BeingStateBuilding beingStateBuilding = new BeingStateBuilding();

            beingStateBuilding.initState(buildable);

            return beingStateBuilding;
        }

        protected override void increaseBuildingOperation(float timeStep)
        {
            Human human = (Human)mBeing;
            Buildable buildable = getBuildable();

            if (buildable != null && !buildable.isBuilt())
            {
                // Progress fraction per update. For example, efficiency 1, timeStep 0.5 and build
                // time 50 give 0.01.
                float buildPercentage = human.getEfficiencyRatio() * timeStep / buildable.getBuildableType().getBuildTime();

                // A true result means the build is complete: knowledge is updated, and the human
                // is idled and plays its done voice.
                if (buildable.increaseBuildProgress(buildPercentage))
                {
                    KnowledgeManager.CurrentInstance.onBuildableBuilt(buildable);
                    human.setWanderTime(0.0f);

                    human.setIdle(AnimationType.Count, 0.0f);

                    SfxPlayer.Instance.play3D(human.getDoneVoice(), human.getPosition());
                }
            }
            else
            {
                // A buildable that is already built or gone sets the human idle.
                human.setIdle(AnimationType.Count, 0.0f);
            }
        }

        protected override AnimationType getAnimationType()
        {
            // Buildables taller than 2 use the high building animation; others use the standing
            // chopping animation.
            return mBuildableOperationSaveState.Buildable.Value.getHeight() > 2 ? AnimationType.BuildingHigh : AnimationType.ChoppingStanding;
        }
    }
}
