/*
 * Has a Human tame an Animal. Creating the state stores the animal and switches it to
 * BeingStateBeingTamed. First init places the animal in front of the human, facing it and snapped
 * to the floor. After TamingTime, the animal is morphed into its domesticated variant, the human
 * goes idle, and the knowledge manager is told about the new animal. If the animal is gone, the
 * human stops at once.
 */
using UnityEngine;

using MeldeMex;



namespace DawnOfMan

{

    public class BeingStateTaming : BeingState

    {

        public static BeingStateTaming create(Animal animal)

        {

            BeingStateTaming tamingState = new BeingStateTaming();

            tamingState.initState(animal);

            return tamingState;

        }



        public BeingStateTaming() => mSaveState.DerivedState = this.mTamingSaveState;



        public void initState(Animal animal)

        {

            mTamingSaveState.TamedAnimal = new EntityRef<Animal>(animal);

            animal.setState(BeingStateBeingTamed.create());

        }



        public override void onInit()

        {

            mBeing.setActiveProp(null, null, null);

            mBeing.playAnimation(AnimationType.Taming, WrapMode.Loop, null);

        }



        public override void onFirstInit()

        {

            Animal tamedAnimal = mTamingSaveState.TamedAnimal.Value;

            // The gap is the two half sizes plus 1, so the bodies don't overlap. For example, half
            // sizes of 0.5 and 1 put the animal 2.5 units ahead.
            tamedAnimal.setTransform(mBeing.getPosition() + mBeing.getDirection() * (mBeing.getMaxHalfSize() + tamedAnimal.getMaxHalfSize() + 1), -mBeing.getDirection());

            tamedAnimal.snapToFloor();

        }



        public override void tick(float timeStep)

        {

            // Time accumulates even on ticks where the animal is missing.
            mTamingSaveState.Time += timeStep;



            Animal animal = mTamingSaveState.TamedAnimal.Value;

            if (animal != null)

            {

                if (mTamingSaveState.Time > GameplayConstants.TamingTime)

                {

                    // Morphing returns a new being of the domesticated type. That new being, not
                    // the original, is what the knowledge manager receives.
                    Animal domesticAnimal = (Animal)TransientSingleton<EntityManager>.CurrentInstance.morphBeing(animal, animal.getAnimalType().getDomesticatedVariant());

                    mBeing.setIdle(AnimationType.Count);

                    TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResidentAnimal(domesticAnimal);

                }

            }

            else

            {

                mBeing.setIdle(AnimationType.Count);

            }

        }



        public override PhysicalEntity getTargetEntity()

        {

            return mTamingSaveState.TamedAnimal.Value;

        }



        private TamingSaveState mTamingSaveState = new TamingSaveState();



        /// <summary>
        /// Holds the elapsed taming time and the animal being tamed.
        /// </summary>
        private class TamingSaveState

        {

            public float Time;

            public EntityRef<Animal> TamedAnimal;

        }

    }

}
