/*
 * Makes a human milk an animal. Creating the state immediately puts the animal into its
 * being-milked state. On first init the human is placed at the animal's human anchor. Each tick
 * accumulates time while the animal is alive and the human does not need to drink or take shelter.
 * After MilkingTime the animal produces for the human and the human goes idle. Losing the animal
 * or gaining one of those needs also ends milking early.
 */
using UnityEngine;
using System.Xml.Serialization;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateMilking : BeingState
    {
        private MilkingSaveState mMilkingSaveState = new MilkingSaveState();

        public BeingStateMilking()
        {
            mSaveState.DerivedState = mMilkingSaveState;
        }

        public static BeingStateMilking create(Animal animal)
        {
            BeingStateMilking being = new BeingStateMilking();
            being.initState(animal);
            return being;
        }

        public void initState(Animal animal)
        {
            // The animal's state changes as soon as this state is created, before the human's
            // state is initialized.
            animal.setState(BeingStateBeingMilked.create());
            mMilkingSaveState.MilkedAnimal = new EntityRef<Animal>(animal);
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Milking, WrapMode.Loop);
        }

        public override void onFirstInit()
        {
            Animal milkedAnimal = mMilkingSaveState.MilkedAnimal.Value;
            GameObject anchor = milkedAnimal.getHumanAnchor();
            // Without an anchor, the human milks from wherever it stands.
            if (anchor != null)
            {
                mBeing.setTransform(anchor.transform.position, anchor.transform.forward);
            }
        }

        public override void tick(float timeStep)
        {
            base.update(timeStep);

            Animal milkedAnimal = mMilkingSaveState.MilkedAnimal.Value;
            // A missing or dead animal, or a human needing to drink or shelter, sends the human
            // idle without any produce.
            if (milkedAnimal != null && milkedAnimal.isAlive() && canPerform())
            {
                mMilkingSaveState.Time += timeStep;

                // The comparison is strict, so produce happens on the first tick after the
                // accumulated time exceeds MilkingTime.
                if (mMilkingSaveState.Time > Constants.MilkingState.MilkingTime)
                {
                    // The animal produces toward this human, and the state then ends straight
                    // away, so each milking yields once.
                    milkedAnimal.produce(mBeing);
                    mBeing.setIdle();
                }
            }
            else
            {
                mBeing.setIdle();
            }
        }

        public bool canPerform()
        {
            Human human = (Human)mBeing;
            // Only drinking and shelter needs interrupt milking.
            return
                (!human.hasToDrink()) &&
                (!human.hasToShelter());
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mMilkingSaveState.MilkedAnimal.Value;
        }

        private class MilkingSaveState
        {
            public EntityRef<Animal> MilkedAnimal;
            public float Time = 0.0f;
        };
   }
}
