/*
 * Makes an adult animal flagged ZealousOfYoung charge at a threat to its young followers, but only
 * when that threat is in front of it. run sets the target through actionTo, and onTarget reads it
 * back to start a melee attack, or idles if the target is gone or dead.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleAnimalGuardYoung : AiRule
    {
        public AiRuleAnimalGuardYoung()
        {
        }

        public override bool run(Being being)
        {
            // Age must be exactly Adult here, unlike the >= Adult checks used by the other rules.
            if (being.hasAnyFlag(EntityFlags.ZealousOfYoung) && being.getAge() == Age.Adult)
            {
                Animal animal = (Animal)being;
                if (animal.anyYoungFollowers())
                {
                    Being threat = EntityManager.CurrentInstance.findThreatToYoung(animal);
                    // A positive dot product of the offset to the threat with the facing direction
                    // means the threat is ahead. For example, a threat directly behind gives a
                    // negative value, and the rule does not fire.
                    if (threat != null && Vector3.Dot(threat.getPosition() - being.getPosition(), being.getDirection()) > 0)
                    {
                        // Only a Resident threat also reports danger to the AttackManager, with
                        // this animal as the source.
                        if (threat is Resident)
                            AttackManager.CurrentInstance.onDanger(being);

                        // Sprints until within this animal's melee range of the threat.
                        animal.actionTo(threat, being.getMeleeAttackRange(threat), float.MaxValue, this, MoveFlags.Sprint);

                        return true;
                    }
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
