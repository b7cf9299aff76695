/*
 * Puts a Human into a rest structure. On first init it stores its resources there, drops whatever
 * remains, and stores itself, throwing if the structure refuses. Each tick raises rest by timeStep
 * divided by the rest recovery time. The human leaves when rest reports full, or during an alert
 * once rest is no longer low. Leaving extracts the human, zeroes its wander time and sets it to
 * idle.
 */
using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateResting : BeingState

    {

        public static BeingStateResting create(Structure restStructure)

        {

            BeingStateResting restingState = new BeingStateResting();

            restingState.initState(restStructure);

            return restingState;

        }



        public BeingStateResting() => mSaveState.DerivedState = this.mRestingSaveState;



        private void initState(Structure restStructure)

        {

            mRestingSaveState.RestStructure = new EntityRef<Structure>(restStructure);

        }



        public override void onFirstInit()

        {

            mBeing.storeAllResources(this.mRestingSaveState.RestStructure.Value, SlotType.Resource);

            // Resources that storeAllResources did not move into the structure are dropped rather
            // than carried inside.
            mBeing.dropItems(SlotType.Resource);

            // A failed store is treated as a hard error, because the state cannot run with the
            // being outside the structure.
            if (!mRestingSaveState.RestStructure.Value.storeItem(mBeing, SlotType.Count))

            {

                throw new System.Exception("Could not store resting being: " + mBeing);

            }

        }



        public override void tick(float timeStep)

        {

            // If the being reports itself active, the state ends at once without extracting it
            // from the structure.
            if (mBeing.isActive())

            {

                mBeing.setIdle(AnimationType.Count);

            }

            else

            {

                bool leaveBed = false;



                Human human = (Human)mBeing;

                if (human.getRest().increase(timeStep / GameplayConstants.RestRecoveryTime))

                {

                    leaveBed = true;

                }



                // During an alert, a human whose rest is not low leaves early, even if rest is not
                // full.
                if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert)

                {

                    if (!human.getRest().isLow())

                    {

                        leaveBed = true;

                    }

                }



                if (leaveBed)

                {

                    this.mRestingSaveState.RestStructure.Value.extractItem(mBeing);

                    // Wander time is zeroed when the human leaves the bed.
                    mBeing.setWanderTime(0.0f);

                    mBeing.setIdle(AnimationType.Count);

                }

            }

        }



        private RestingSaveState mRestingSaveState = new RestingSaveState();



        public override bool isRecovering()

        {

            return true;

        }



        /// <summary>
        /// Holds the structure the being rests in.
        /// </summary>
        private class RestingSaveState

        {

            public EntityRef<Structure> RestStructure;

        }

    }

}
