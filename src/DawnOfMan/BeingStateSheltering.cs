/*
 * Shelters a Human inside a structure. onInit throws for any other kind of being. On first init
 * the human's resources are stored into the structure and then the human itself, throwing if that
 * fails, and a fire is started if it is below 15 degrees and the structure has a fireplace and
 * fuel. After a minimum stay of 3 time units, each tick asks the human whether to leave. The
 * question depends on whether the settlement is on alert. Leaving extracts the human, zeroes its
 * wander time and sets it to idle.
 */
using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateSheltering : BeingState

    {

        public static BeingStateSheltering create(Structure restStructure)

        {

            BeingStateSheltering shelteringState = new BeingStateSheltering();

            shelteringState.initState(restStructure);

            return shelteringState;

        }



        public BeingStateSheltering() => mSaveState.DerivedState = this.mShelteringSaveState;



        private void initState(Structure restStructure)

        {

            mShelteringSaveState.ShelterStructure = new EntityRef<Structure>(restStructure);

        }



        public override void onInit()

        {

            // The type check runs on every init, not only the first, so a non-human fails as soon
            // as the state starts.
            Human human = mBeing as Human;

            if (human == null)

            {

                throw new System.Exception("Trying to human shelter non-human: " + mBeing.getName());

            }

        }



        public override void onFirstInit()

        {

            Structure shelterStructure = mShelteringSaveState.ShelterStructure.Value;

            // Unlike resting, leftover resources are not dropped here. They stay with the being as
            // it is stored.
            mBeing.storeAllResources(shelterStructure, SlotType.Resource);



            if (!mShelteringSaveState.ShelterStructure.Value.storeItem(mBeing, SlotType.Count))

            {

                throw new System.Exception("Could not store sheltering being: " + mBeing);

            }



            // Both the fireplace flag and some fuel are required before startFire is called.
            if (TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15.0f)

            {

                if (shelterStructure.hasAnyFlag(EntityFlags.Fireplace) && shelterStructure.hasAnyFuel())

                {

                    shelterStructure.startFire();

                }

            }

        }



        public override void tick(float timeStep)

        {

            mShelteringSaveState.Time += timeStep;

            bool exitShelter = false;



            // The stay time must exceed 3. With a timeStep of 0.5, the first exit check happens on
            // the 7th tick, at 3.5.
            if (mShelteringSaveState.Time > 3.0f)

            {

                Human human = ((Human)mBeing);



                // During an alert, the decision depends on the specific shelter. Otherwise the
                // human's general hasToExitShelter check is used.
                if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert)

                {

                    if (human.shouldExitShelterOnAlert(mShelteringSaveState.ShelterStructure.Value))

                    {

                        exitShelter = true;

                    }

                }

                else

                {

                    if (human.hasToExitShelter())

                    {

                        exitShelter = true;

                    }

                }

            }



            if (exitShelter)

            {

                mShelteringSaveState.ShelterStructure.Value.extractItem(mBeing);

                mBeing.setWanderTime(0.0f);

                mBeing.setIdle(AnimationType.Count);

            }

        }



        private ShelteringSaveState mShelteringSaveState = new ShelteringSaveState();



        /// <summary>
        /// Holds the shelter structure and the time spent inside it.
        /// </summary>
        private class ShelteringSaveState

        {

            public EntityRef<Structure> ShelterStructure;

            public float Time = 0.0f;

        }

    }

}
