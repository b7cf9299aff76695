/*
 * Has a Human shear an Animal. Creating the state immediately puts the animal into
 * BeingStateBeingSheared, and first init places the animal in front of the human, facing it. Each
 * tick adds time while the animal exists and is alive. Once the time passes ShearingTime, the
 * animal produces for the human, a butchering tool loses one use if one is carried, and the human
 * goes idle. If the animal is gone or dead, the human goes idle at once.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateShearing : BeingState
    {
        public static BeingStateShearing create(Animal animal)
        {
            BeingStateShearing beingStateShearing = new BeingStateShearing();
            beingStateShearing.initState(animal);
            return beingStateShearing;
        }

        public BeingStateShearing() => mSaveState.DerivedState = this.mShrearingSaveState;

        public void initState(Animal animal)
        {
            // The animal's state changes when this state is created, before the human's state
            // starts running.
            animal.setState(BeingStateBeingSheared.create());
            mShrearingSaveState.ShearedAnimal = new EntityRef<Animal>(animal);
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Shearing, WrapMode.Loop, null);
        }

        public override void onFirstInit()
        {
            Animal animal = this.mShrearingSaveState.ShearedAnimal.Value;
            // The animal is placed one direction vector ahead of the human and turned to the
            // opposite direction, so the two face each other.
            animal.setTransform(mBeing.getPosition() + mBeing.getDirection(), -mBeing.getDirection());
        }

        public override void tick(float timeStep)
        {
            base.update(timeStep);
            Animal animal = this.mShrearingSaveState.ShearedAnimal.Value;
            if (animal != null && animal.isAlive())
            {
                this.mShrearingSaveState.Time += timeStep;
                // The comparison is strict, so shearing ends on the first tick where the
                // accumulated time exceeds ShearingTime.
                if (this.mShrearingSaveState.Time > GameplayConstants.ShearingTime)
                {
                    animal.produce(mBeing);
                    // Any carried tool with the butchering attribute is used for wear here.
                    Resource resource = mBeing.findTool(ResourceAttribute.Butchering);
                    if (resource != null)
                    {
                        resource.onUsage(1);
                    }
                    mBeing.setIdle(AnimationType.Count);
                }
            }
            else
            {
                mBeing.setIdle(AnimationType.Count);
            }
        }

        public override PhysicalEntity getTargetEntity()
        {
            return this.mShrearingSaveState.ShearedAnimal.Value;
        }

        private ShrearingSaveState mShrearingSaveState = new ShrearingSaveState();

        /// <summary>
        /// Holds the animal being sheared and the time spent on it so far.
        /// </summary>
        private class ShrearingSaveState
        {
            public EntityRef<Animal> ShearedAnimal;
            public float Time = 0.0f;
        }
    }
}
