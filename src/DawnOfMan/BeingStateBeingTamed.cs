/*
 * Loops the being-tamed animation and ignores attacks. There is no tick override, so this state
 * never ends itself; it lasts until another state is set on the animal.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateBeingTamed : BeingState
    {
        public static BeingStateBeingTamed create()
        {
            return new BeingStateBeingTamed();
        }

        public BeingStateBeingTamed()
        {
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.BeingTamed, WrapMode.Loop, null);
        }

        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            return false;
        }
    }
}
