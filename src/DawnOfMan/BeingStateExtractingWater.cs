/*
 * Runs a human's water drawing, either at a bank or at a structure such as a well. The structure
 * variant plays the well animation and snaps the human to the structure's next human anchor. It
 * also registers the human as a targeter on first init and unregisters it in destroy, so the
 * structure knows who is using it. Each time the countdown expires, one water resource is created,
 * stored and reported as acquired. The human then goes idle once inventory is full or when only a
 * single resource was requested.
 */
using UnityEngine;
using System.Xml.Serialization;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateExtractingWater : BeingState
    {
        private ResourceType mWaterResourceType;
        private ExtractingSaveState mExtractingWaterSaveState = new ExtractingSaveState();

        public BeingStateExtractingWater()
        {
            mSaveState.DerivedState = mExtractingWaterSaveState;
        }

        public static BeingStateExtractingWater create(BankRef bank)
        {
            BeingStateExtractingWater being = new BeingStateExtractingWater();
            being.initState(bank);
            return being;
        }

        /// <summary>
        /// multipleResources defaults to true. Passing false makes tick stop after the first
        /// yielded water.
        /// </summary>
        public static BeingStateExtractingWater create(Structure structure, bool multipleResources = true)
        {
            BeingStateExtractingWater being = new BeingStateExtractingWater();
            being.initState(structure, multipleResources);
            return being;
        }

        public void initState(BankRef bank)
        {
            mExtractingWaterSaveState.Bank = bank;
            // Both variants use the same countdown length, so a bank and a structure yield water
            // at the same rate.
            mExtractingWaterSaveState.TimeLeft = Constants.BeingStateExtractingWater.ExtractingTime;
        }

        public void initState(Structure structure, bool multipleResources)
        {
            mExtractingWaterSaveState.Structure = new EntityRef<Structure>(structure);
            mExtractingWaterSaveState.TimeLeft = Constants.BeingStateExtractingWater.ExtractingTime;
            mExtractingWaterSaveState.MultipleResources = multipleResources;
        }

        public override void onInit()
        {
            Human human = (Human)mBeing;
            // A null structure means the state was created with a bank, which selects the plain
            // extraction animation.
            Structure structure = mExtractingWaterSaveState.Structure.Value;
            if (structure != null)
            {
                human.playAnimation(AnimationType.ExtractingWaterWell, WrapMode.Loop);
                // If the structure offers no anchor, the human simply keeps its current position
                // and facing.
                GameObject anchor = structure.nextHumanAnchor();
                if (anchor != null)
                {
                    human.setTransform(anchor.transform.position, anchor.transform.forward);
                }
            }
            else
            {
                human.playAnimation(AnimationType.ExtractingWater, WrapMode.Loop);
            }

            mWaterResourceType = TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType();
            // The water type is resolved here rather than in initState, so tick and
            // getTargetDescription need onInit to have run.
            human.setActiveProp(mWaterResourceType);
        }

        public override void onFirstInit()
        {
            Structure structure = mExtractingWaterSaveState.Structure.Value;
            if (structure != null)
            {
                // Done only on first init so the targeter is added once, matching the single
                // removal in destroy.
                structure.addTargeter(mBeing);
            }
        }

        public override void destroy()
        {
            Structure structure = mExtractingWaterSaveState.Structure.Value;
            if (structure != null)
            {
                structure.removeTargeter(mBeing);
            }
        }

        public override void tick(float timeStep)
        {
            Human human = (Human)mBeing;

            mExtractingWaterSaveState.TimeLeft -= timeStep;

            if (mExtractingWaterSaveState.TimeLeft <= 0.0f)
            {
                Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(
                        mWaterResourceType, mBeing.getPosition());
                human.storeItem(resource, SlotType.Count);
                // Reset before the exit checks, so a state that stays active starts a full new
                // cycle.
                mExtractingWaterSaveState.TimeLeft = Constants.BeingStateExtractingWater.ExtractingTime;

                TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(
                        mWaterResourceType, mBeing.getPosition(), 1);

                // With MultipleResources false, the human leaves after one water even if there is
                // room for more.
                if ((!human.anySpaceLeft(SlotType.Resource)) ||
                    (!mExtractingWaterSaveState.MultipleResources))
                {
                    human.setIdle();
                }
            }
        }

        public override string getTargetDescription()
        {
            return mWaterResourceType.getName();
        }

        private class ExtractingSaveState
        {
            public float TimeLeft;
            public BankRef Bank;
            public EntityRef<Structure> Structure;
            /// <summary>
            /// Defaults to true so the structure flag only restricts yields when explicitly
            /// cleared.
            /// </summary>
            public bool MultipleResources = true;
        };
    };
}
