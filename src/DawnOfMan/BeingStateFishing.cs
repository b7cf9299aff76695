/*
 * Runs a human's fishing at a bank using its fishing tool. The tool type chooses between a rod
 * animation and a harpoon animation with its sound. A countdown, scaled by the tool's speed factor
 * and the human's efficiency, yields one raw fish per cycle and reduces the bank's fish. After
 * each yield, the human stops when the bank runs low, inventory is full, a need arises, or the
 * tool usage call reports true. Reaching minimum temperature also ends fishing on any tick.
 */
using MeldeMex;
using System;
using UnityEngine;
using System.Xml.Serialization;


namespace DawnOfMan
{
    public class BeingStateFishing : BeingState
    {
        private FishingSaveState mFishingSaveState = new FishingSaveState();

        public BeingStateFishing()
        {
            mSaveState.DerivedState = mFishingSaveState;
        }

        public static BeingStateFishing create(BankRef bankRef)
        {
            BeingStateFishing being = new BeingStateFishing();
            being.initState(bankRef);
            return being;
        }

        private void initState(BankRef bankRef)
        {
            mFishingSaveState.TimeLeft = Constants.BeingStateFishing.FishingTime;
            mFishingSaveState.BankRef = bankRef;
        }

        public override void onInit()
        {
            Human human = (Human)mBeing;
            ResourceType resourceType = mBeing.findToolType(ResourceAttribute.Fishing);
            // Only the fishing rod type gets the rod animation. Any other fishing tool, including
            // none, plays the harpoon animation with its audio.
            if (resourceType == TransientSingleton<EntityTypeConstants>.CurrentInstance.getFishingRodType())
            {
                human.playAnimation(AnimationType.FishingRod, WrapMode.Loop);
            }
            else
            {
                human.playAnimation(
                        AnimationType.FishingHarpoon,
                        WrapMode.Loop,
                        AudioList<AudioListGame>.Instance.FishingHarpoon);
            }
            human.setActiveProp(resourceType);
        }

        public override void onFirstInit()
        {
            Human human = (Human)mBeing;
            // Captured once on first init and saved, so a loaded game keeps the same speed even if
            // the tool set has changed.
            mFishingSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Fishing);
        }

        public override void tick(float timeStep)
        {
            Human human = (Human)mBeing;
            // Countdown speed multiplies both factors. For example, with SpeedFactor 2 and
            // efficiency 0.5, one second of game time removes one second of fishing time.
            mFishingSaveState.TimeLeft -= timeStep * mFishingSaveState.SpeedFactor * human.getEfficiencyRatio();

            bool quit = false;

            if (mFishingSaveState.TimeLeft <= 0.0f)
            {
                Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(
                        TransientSingleton<EntityTypeConstants>.CurrentInstance.getRawFishType(), mBeing.getPosition());
                human.storeItem(resource, SlotType.Count);

                mFishingSaveState.TimeLeft = Constants.BeingStateFishing.FishingTime;

                // Decrease fish of the bank.
                Bank bank = mFishingSaveState.BankRef.getBank();
                bank.decreaseFishAMount(Constants.Fish.ExtractionSpeed);
                TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mFishingSaveState.BankRef);

                TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(
                        TransientSingleton<EntityTypeConstants>.CurrentInstance.getRawFishType(),
                        mBeing.getPosition(),
                        1);

                // Any of these conditions ends fishing after the current fish. The human's drink,
                // food, rest and shelter needs are only checked when a fish is caught.
                if ((bank.getFishAmount() < Constants.Fish.ExtractionSpeed) ||
                    (!human.anySpaceLeft(SlotType.Resource)) ||
                    (human.hasToDrink()) ||
                    (human.hasToEat()) ||
                    (human.hasToRest()) ||
                    (human.hasToShelter()))
                {
                    quit = true;
                }
                else
                {
                    // Tool wear is applied only when fishing continues. A missing tool or a true
                    // result from onUsage also ends the state.
                    Resource tool = mBeing.findTool(ResourceAttribute.Fishing);
                    if (tool == null || tool.onUsage(1))
                    {
                        quit = true;
                    }
                }
            }

            // Checked every tick, not just on a catch, so a freezing human stops fishing
            // immediately.
            if (human.getTemperature().isMin())
            {
                quit = true;
            }

            if (quit)
            {
                mBeing.setIdle();
            }

        }

        private class FishingSaveState
        {
            public BankRef BankRef;
            public float TimeLeft;
            /// <summary>
            /// Starts at 1 so the countdown runs at normal speed until onFirstInit sets the tool
            /// factor.
            /// </summary>
            public float SpeedFactor = 1.0f;
        }
    }
}
