/*
 * Loops the sheared animation on an animal until it no longer reports production readiness, then
 * returns it to idle. The animal ignores attacks for as long as the state lasts.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateBeingSheared : BeingState
    {
        public static BeingStateBeingSheared create()
        {
            return new BeingStateBeingSheared();
        }

        public BeingStateBeingSheared()
        {
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.BeingSheared, WrapMode.Loop, null);
        }

        public override void tick(float timeStep)
        {
            Animal animal = (Animal)mBeing;
            // Readiness is checked on every tick, so the state ends on the first tick after
            // production is used up.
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
