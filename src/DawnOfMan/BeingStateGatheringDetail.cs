/*
 * Gathers a detail into resources in one timed action. The state plays the gathering animation and
 * counts down GatheringTime. When the countdown expires, it generates the saved entity amounts
 * around the being, tells the season manager the detail has been harvested, and sends the human to
 * idle. Only a single cycle ever runs.
 */
using MeldeMex;
using UnityEngine;
using System.Xml.Serialization;

namespace DawnOfMan
{
    public class BeingStateGatheringDetail : BeingState
    {
        private GatheringSaveState mGatheringSaveState = new GatheringSaveState();

        public BeingStateGatheringDetail()
        {
            mSaveState.DerivedState = mGatheringSaveState;
        }

        public static BeingStateGatheringDetail create(DetailRef detailRef, EntityAmounts resourceAmounts)
        {
            BeingStateGatheringDetail being = new BeingStateGatheringDetail();
            being.initState(detailRef, resourceAmounts);
            return being;
        }

        private void initState(DetailRef detailRef, EntityAmounts resourceAmounts)
        {
            mGatheringSaveState.TimeLeft = Constants.BeingStateGathering.GatheringTime;
            mGatheringSaveState.DetailRef = detailRef;
            // The amounts are stored as given and generated as one batch when the countdown ends.
            mGatheringSaveState.ProducedEntities = resourceAmounts;
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Gathering, WrapMode.Loop);
        }

        public override void tick(float timeStep)
        {
            Human human = (Human)mBeing;

            mGatheringSaveState.TimeLeft -= timeStep;

            if (mGatheringSaveState.TimeLeft <= 0.0f)
            {
                // Entities are generated around the being rather than stored in inventory.
                TransientSingleton<EntityManager>.CurrentInstance.generateEntities(
                    mGatheringSaveState.ProducedEntities,
                    mBeing,
                    GenerationFlags.None);

                // Marks the detail as harvested through the season manager, which owns detail
                // availability.
                TransientSingleton<SeasonManager>.CurrentInstance.harvestDetail(mGatheringSaveState.DetailRef);

                human.setIdle();
            }
        }

        public override string getTargetDescription()
        {
            // Uses only the first entry's resource name, so the amounts are expected to hold at
            // least one entry.
            return mGatheringSaveState.ProducedEntities.getEntry(0).getResourceType().getName();
        }

        private class GatheringSaveState
        {
            public EntityAmounts ProducedEntities;
            public float TimeLeft;
            public DetailRef DetailRef;
        }
    }
}
