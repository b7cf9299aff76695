/*
 * Gathers resources from a minable, one unit per GatheringTime cycle, while showing the human's
 * mining tool. Each cycle creates one resource of the saved type if the minable still has any
 * amount, reports it as acquired, stores it in the inventory and decreases the minable by one. The
 * human goes idle when the minable is exhausted or inventory is full.
 */
using MeldeMex;
using System.Xml.Serialization;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateGatheringProp : BeingState
    {
        private GatheringPropSaveState mGatheringPropSaveState = new GatheringPropSaveState();

        public BeingStateGatheringProp()
        {
            mSaveState.DerivedState = mGatheringPropSaveState;
        }

        public static BeingStateGatheringProp create(MinableRef minableRef, ResourceType resourceType)
        {
            BeingStateGatheringProp being = new BeingStateGatheringProp();
            being.initState(minableRef, resourceType);
            return being;
        }

        private void initState(MinableRef minableRef, ResourceType resourceType)
        {
            mGatheringPropSaveState.TimeLeft = Constants.BeingStateGathering.GatheringTime;
            mGatheringPropSaveState.MinableRef = minableRef;
            // The yielded type comes from this parameter, not from the minable, so the caller
            // decides what the minable produces.
            mGatheringPropSaveState.ResourceType = new EntityTypeRef<ResourceType>(resourceType);
        }

        public override void onInit()
        {
            Human human = (Human)mBeing;
            human.playAnimation(AnimationType.Gathering, WrapMode.Loop);
            // Shows whatever tool the being has for mining as the held prop.
            human.setActiveProp(mBeing.findToolType(ResourceAttribute.Mining));
        }

        public override void tick(float timeStep)
        {
            Human human = (Human)mBeing;

            mGatheringPropSaveState.TimeLeft -= timeStep;

            if (mGatheringPropSaveState.TimeLeft <= 0.0f)
            {
                Minable minable = mGatheringPropSaveState.MinableRef.getMinable();

                // An already empty minable yields nothing on that cycle, and the check below then
                // sends the human idle.
                if (minable.getAmount() > 0)
                {
                    Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(
                            mGatheringPropSaveState.ResourceType.Value, mBeing.getPosition());

                    TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(resource.getResourceType(), resource.getPosition(), 1);

                    human.storeItem(resource, SlotType.Count);
                    minable.decreaseAmount(1);
                }

                // Resetting before the exit check means a still-active state begins a full new
                // cycle.
                mGatheringPropSaveState.TimeLeft = Constants.BeingStateGathering.GatheringTime;

                // Rechecked after the decrease, so taking the last unit ends the state on that
                // same cycle.
                if ((minable.getAmount() <= 0) ||
                    (!human.anySpaceLeft(SlotType.Resource)))
                {
                    human.setIdle();
                }
            }
        }

        public override string getTargetDescription()
        {
            return mGatheringPropSaveState.ResourceType.Value.getName();
        }

        private class GatheringPropSaveState
        {
            public MinableRef MinableRef;
            public float TimeLeft;
            public EntityTypeRef<ResourceType> ResourceType;
        }
    }
}
