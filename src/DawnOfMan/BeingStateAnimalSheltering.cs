/*
 * Keeps an animal inside a shelter structure. On init, the animal's carried resources and then the
 * animal itself are stored into the structure. Each tick, the animal eats and drinks items held by
 * the shelter, and it is extracted when there is no alert and it reports that it must leave. The
 * saved BeingStored flag stops a reinitialised state from storing the animal a second time. If the
 * shelter reference gives null, the animal is set idle instead.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateAnimalSheltering : BeingState
    {
        private class ShelteringSaveState
        {
            public EntityRef<Structure> ShelterStructure;
            public bool BeingStored = false;
        }

        /// <summary>
        /// Assigned as DerivedState in the constructor, so the shelter reference and the
        /// BeingStored flag are what gets saved.
        /// </summary>
        private ShelteringSaveState mRestingSaveState = new ShelteringSaveState();

        public BeingStateAnimalSheltering()
        {
            mSaveState.DerivedState = mRestingSaveState;
        }

        public static BeingStateAnimalSheltering create(Structure restStructure)
        {
            BeingStateAnimalSheltering beingStateAnimalSheltering = new BeingStateAnimalSheltering();

            beingStateAnimalSheltering.initState(restStructure);

            return beingStateAnimalSheltering;
        }

        void initState(Structure shelterStructure)
        {
            mRestingSaveState.ShelterStructure = new EntityRef<Structure>(shelterStructure);
        }

        public override void onInit()
        {
            // Only animals may use this state; any other being type makes init throw.
            if (!(mBeing is Animal))
            {
                throw new System.Exception("Trying to animal shelter non-animal: " + mBeing.getName());
            }

            // Skipped when BeingStored is already true, such as for a state restored from saved
            // data after the storing was done.
            if (!mRestingSaveState.BeingStored)
            {
                Structure structure = mRestingSaveState.ShelterStructure.Value;

                // Resources are stored before the being, and if the structure refuses the being,
                // init throws instead of marking it stored.
                mBeing.storeAllResources(structure, SlotType.Resource);

                if (!mRestingSaveState.ShelterStructure.Value.storeItem(mBeing))
                {
                    throw new System.Exception("Could not store sheltering being: " + mBeing);
                }

                mRestingSaveState.BeingStored = true;
            }
        }

        public override bool isRecovering()
        {
            return true;
        }

        public override void tick(float timeStep)
        {
            if (canShelter())
            {
                Structure shelter = mRestingSaveState.ShelterStructure.Value;
                Animal animal = (Animal)mBeing;

                // Only plant-eating types eat here; each consumed edible item is destroyed and
                // raises nutrition by 0.5.
                if (hasToEat(animal))
                {
                    if (animal.getAnimalType().canEatPlants())
                    {
                        Resource straw = (Resource)shelter.findItem(EntityFlags.HerbivoreEdible);

                        if (straw != null)
                        {
                            EntityManager.CurrentInstance.destroyPhysicalEntity(straw);
                            animal.getNutrition().increase(0.5f);
                        }
                    }
                }

                if (hasToDrink(animal))
                {
                    // One Drink-flagged item is consumed per tick and adds 0.75 hydration.
                    Resource drink = (Resource)shelter.findItem(EntityFlags.Drink);

                    if (drink != null)
                    {
                        EntityManager.CurrentInstance.destroyPhysicalEntity(drink);
                        animal.getHydration().increase(0.75f);
                    }
                }

                // Under any alert level other than NoAlert, the animal stays inside even if it
                // wants to exit.
                if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert)
                {
                    if (animal.hasToExitShelter())
                    {
                        // The animal is taken out, its wander time is zeroed and it is set idle,
                        // all in the same tick.
                        shelter.extractItem(mBeing);

                        animal.setWanderTime(0.0f);

                        animal.setIdle(AnimationType.Count, 0.0f);
                    }
                }
            }
            else
            {
                // Without a shelter, the state sets the being idle every tick.
                mBeing.setIdle(AnimationType.Count, 0.0f);
            }
        }

        /// <summary>
        /// True when hydration is critical, or when it is low and the shelter holds at least one
        /// water-type item. For example, low hydration with zero water returns false, while
        /// critical hydration returns true whatever the count.
        /// </summary>
        private bool hasToDrink(Animal animal)
        {
            Structure shelter = mRestingSaveState.ShelterStructure.Value;

            return shelter != null && 
                (animal.getHydration().isCritical() ||
                (animal.getHydration().isLow() &&
                !(shelter.countOfType(EntityTypeConstants.CurrentInstance.getWaterType()) < 1)));
        }

        /// <summary>
        /// Same rule as hasToDrink, applied to nutrition and the straw type.
        /// </summary>
        private bool hasToEat(Animal animal)
        {
            Structure shelter = mRestingSaveState.ShelterStructure.Value;

            return shelter != null && 
                (animal.getNutrition().isCritical() ||
                (animal.getNutrition().isLow() &&
                !(shelter.countOfType(EntityTypeConstants.CurrentInstance.getStrawType()) < 1)));
        }

        private bool canShelter()
        {
            return (mRestingSaveState.ShelterStructure.Value != null);
        }
    }
}
