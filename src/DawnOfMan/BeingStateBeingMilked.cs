/*
 * Loops the milked animation on an animal and keeps the animal in this state until it no longer
 * reports production readiness, then sends it back to idle. Attacks get no reaction while it
 * lasts.
 */
using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateBeingMilked : BeingState

    {

        public static BeingStateBeingMilked create()

        {

            return new BeingStateBeingMilked();

        }



        public BeingStateBeingMilked() { }



        public override void onInit()

        {

            mBeing.playAnimation(AnimationType.BeingMilked, WrapMode.Loop, null);

        }



        public override void tick(float timeStep)

        {

            Animal animal = (Animal)mBeing;



            // Readiness is checked on every tick, so the state ends on the first tick after the
            // animal's product has been taken.
            if (!animal.isProductionReady())

            {

                animal.setIdle(AnimationType.Count);

            }

        }



        public override bool shouldReactToAttack(PhysicalEntity attacker)

        {

            return false;

        }

    }

}
