/*
 * Sends an adult animal flagged Defender at the best attacker, or failing that at the best raider
 * within 20. On arrival it starts a melee attack if the target is still alive, and otherwise
 * idles.
 */
using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleDomesticAnimalDefend : AiRule
    {
        public AiRuleDomesticAnimalDefend()
        {
        }

        public override bool run(Being being)
        {
            if (being.hasAnyFlag(EntityFlags.Defender) && being.getAge() >= Age.Adult)
            {
                Being target = being.findBestAttacker();
                if (target == null)
                {
                    target = EntityManager.CurrentInstance.findBestRaiderToAttack(being, 20);
                }

                if (target != null)
                {
                    // Stops at the target's min half size plus its own max half size. For example,
                    // 0.5 and 1.2 give 1.7, about body contact.
                    being.actionTo(target, target.getMinHalfSize() + being.getMaxHalfSize(), float.MaxValue, this, MoveFlags.Sprint);

                    return true;
                }
            }

            return false;
        }

        override public void onTarget(Being being)
        {
            Being targetBeing = (Being)being.getTargetEntity();
            if (targetBeing != null && targetBeing.isAlive())
            {
                being.setState(BeingStateAttackingMelee.create(targetBeing));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
