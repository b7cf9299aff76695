/*
 * A rule whose run never fires, so it acts only on arrival. It starts a melee attack when the
 * target is operational and within melee range on the horizontal plane, and idles otherwise.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class CommandAnimalAttack : AiRule
    {
        public CommandAnimalAttack()
        {
        }

        public override bool run(Being being)
        {
            return false;
        }

        public override void onTarget(Being being)
        {
            PhysicalEntity target = being.getTargetEntity();
            if (target != null && target.isOperational())
            {
                Vector3 difference = target.getPosition() - being.getPosition();
                // Zeroing y makes this a flat distance, so height differences such as slopes don't
                // push the target out of range.
                difference.y = 0;
                float currentDistance = difference.magnitude;
                if (currentDistance <= being.getMeleeAttackRange(target))
                {
                    being.setState(BeingStateAttackingMelee.create(target));
                    return;
                }
            }

            being.setIdle(AnimationType.Count);
            return;
        }
    }
}
