/*
 * Runs a human's mud digging at a bank. An animation loops while a countdown runs. Each time the
 * countdown expires, one mud resource is created at the human, reported to the knowledge manager
 * and stored in the human's inventory, and the bank's mud is reduced. The countdown and bank
 * reference live in a nested object registered as the derived save state. The loop ends by
 * switching the human to idle.
 */
using MeldeMex;
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace DawnOfMan
{
    public class BeingStateExtractingMud : BeingState
    {
        /// <summary>
        /// Looked up by the id "mud" in onInit, so tick and getTargetDescription depend on onInit
        /// having run first.
        /// </summary>
        private ResourceType mMudResourceType;
        private ExtractingSaveState mCollectingSaveState = new ExtractingSaveState();

        public BeingStateExtractingMud()
        {
            // Registering the nested object makes its fields part of the being's saved state, so
            // the countdown and bank survive a save and load.
            mSaveState.DerivedState = mCollectingSaveState;
        }

        public static BeingStateExtractingMud create(BankRef bankRef)
        {
            BeingStateExtractingMud being = new BeingStateExtractingMud();
            being.initState(bankRef);
            return being;
        }

        public void initState(BankRef bankRef)
        {
            mCollectingSaveState.BankRef = bankRef;
            // The first cycle lasts 30 seconds. After each yield, tick resets the countdown to
            // GameplayConstants.MudExtractionTime instead.
            mCollectingSaveState.TimeLeft = 30.0f;
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.ExtractingMud, WrapMode.Loop);
            mMudResourceType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<ResourceType>("mud");
        }

        public override void tick(float timeStep)
        {
            Human human = (Human)mBeing;
            
            mCollectingSaveState.TimeLeft -= timeStep;

            if (mCollectingSaveState.TimeLeft <= 0.0f)
            {


                Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(
                        mMudResourceType, mBeing.getPosition());

                TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(
                        mMudResourceType, mBeing.getPosition(), 1);

                human.storeItem(resource, SlotType.Count);

                mCollectingSaveState.TimeLeft = GameplayConstants.MudExtractionTime;

                // Decrease mud of the bank.
                Bank bank = mCollectingSaveState.BankRef.getBank();
                // Each yield takes Constants.Mud.ExtractionSpeed from the bank, however much mud
                // was created for the human.
                bank.decreaseMudAMount(Constants.Mud.ExtractionSpeed);
                // The GUI is asked to refresh the bank so any displayed mud amount follows the
                // decrease.
                TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mCollectingSaveState.BankRef);

                // Stops when the bank cannot cover another full extraction or no resource slot is
                // free. For example, with ExtractionSpeed 2 and 1 left, the human goes idle even
                // though some mud remains.
                if ((bank.getMudAmount() < Constants.Mud.ExtractionSpeed) ||
                    (!human.anySpaceLeft(SlotType.Resource)))
                {
                    human.setIdle();
                }
            }
        }

        public override string getTargetDescription()
        {
            return mMudResourceType.getName();
        }

        private class ExtractingSaveState
        {
            public float TimeLeft;
            public BankRef BankRef;
        };

    };
};
