/*
 * Drives a human's fighting. findThreat prefers a visible attacker and otherwise takes a visible
 * raider nearer than 20. An adult with a weapon attacks with it; anyone else runs to 1.25 times
 * its combat distance from the threat. onCombatTarget, which CommandAttack also uses, decides on
 * arrival whether to strike, close in again or idle.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleCombat : AiRule
    {
        /// <summary>
        /// The radius for engaging raiders that are not already attacking. It is used for the
        /// search and again for the distance recheck.
        /// </summary>
        public const float AttackOnSightDistance = 20.0f;

        public AiRuleCombat()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            Being victimResident = findThreat(human);

            if (victimResident != null)
            {
                // A dead threat raises an exception here instead of being skipped.
                if(!victimResident.isAlive())
                {
                    throw new Exception("Trying to attack dead threat: " + victimResident);
                }

                Resource tool = human.findWeapon();

                // Fighting needs both a weapon and an age of Adult or older; young or unarmed
                // humans take the retreat branch.
                if (tool != null && being.getAge() >= Age.Adult)
                {
                    // Heavy items and transport are dropped first, and the weapon's type is shown
                    // as the prop.
                    human.dropHeavyItemsAndTransport();
                    human.setToolProp(tool.getResourceType());
                    human.goAttack(victimResident, tool.getResourceType(), this);

                    human.playBattlecrySound(victimResident);

                    return true;
                }
                else
                {
                    // The retreat direction points from the threat to the human. When the two are
                    // within 0.1, it falls back to Constants.Vector3Right. For example, a combat
                    // distance of 4 puts the goal 5 units from the threat.
                    Vector3 direction = human.getPosition() - victimResident.getPosition();
                    if(direction.magnitude > 0.1f)
                    {
                        direction.Normalize();
                    }
                    else
                    {
                        direction = Constants.Vector3Right;
                    }

                    human.dropHeavyItemsAndTransport();
                    human.setActiveProp();
                    // The retreat sprints and adds NoSwimming.
                    human.actionTo(victimResident.getPosition() + direction * human.getCombatDistance() * 1.25f, 3, float.MaxValue, this, MoveFlags.Sprint | MoveFlags.NoSwimming);

                    return true;
                } 
            }

            return false;
        }

        private Being findThreat(Human human)
        {
            Being victimResident = human.findBestAttacker();
            // An attacker that cannot be seen is discarded, and the raider search is used instead.
            if (victimResident != null && !human.canSee(victimResident))
            {
                victimResident = null;
            }


            if (victimResident == null)
            {
                Raider victimRaider = EntityManager.CurrentInstance.findBestRaiderToAttack(human, AttackOnSightDistance);
                if (victimRaider != null && human.canSee(victimRaider))
                {
                    // The distance is rechecked so that only raiders strictly nearer than 20
                    // count.
                    if ((victimRaider.getPosition() - human.getPosition()).magnitude < AttackOnSightDistance)
                    {
                        victimResident = victimRaider;
                    }
                }
            }

            return victimResident;
        }

        override public void onTarget(Being being)
        {
            onCombatTarget(being, this);
        }

        /// <summary>
        /// On arrival, a living target that can be seen is attacked. If it cannot be seen and the
        /// human has hunting tools, the human approaches again; otherwise the human idles. A
        /// missing or dead target, or no weapon, also ends in idle. This assumes the being is a
        /// Human.
        /// </summary>
        public static void onCombatTarget(Being being, AiRule rule)
        {
            Being targetBeing = being.getTargetEntity() as Being;
            Human human = being as Human;
            Resource tool = human.findWeapon();

            if (targetBeing != null && targetBeing.isAlive() && tool != null)
            {
                if (being.canSee(targetBeing))
                {
                    human.attack(targetBeing);
                }
                else if (human.hasToolsAttribute(ResourceAttribute.Hunting))
                {
                    // Stops 2.5 short of the current distance, but never closer than 1. For
                    // example, a target 10 away gives 7.5, and one 3 away gives 1.
                    human.goAttack(targetBeing, Mathf.Max(human.distance(targetBeing) - 2.5f, 1), 30, rule);
                }
                else
                {
                    being.setIdle(AnimationType.Count);
                }
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
