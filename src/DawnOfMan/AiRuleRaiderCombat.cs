/*
 * Makes an adult raider with a weapon fight back against the best attacker it can see. It sets the
 * weapon prop and plays a battle cry. Unlike AiRuleCombat, it does not drop carried items and does
 * not retreat when it can't fight. Arrival is handled by
 * AiRuleRaiderAttackSettlement.onRaiderTarget.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleRaiderCombat : AiRule
    {
        public AiRuleRaiderCombat()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            Being victimResident = human.findBestAttacker();
            if(victimResident != null && human.canSee(victimResident))
            {
                // A dead attacker raises an exception rather than being ignored.
                if(!victimResident.isAlive())
                {
                    throw new Exception("Trying to attack dead threat: " + victimResident);
                }

                Resource tool = human.findWeapon();

                if (tool != null && being.getAge() >= Age.Adult)
                {
                    human.setToolProp(tool.getResourceType());
                    human.goAttack(victimResident, tool.getResourceType(), this);

                    human.playBattlecrySound(victimResident);

                    return true;
                }
            }
            return false;
        }

        override public void onTarget(Being being)
        {
            AiRuleRaiderAttackSettlement.onRaiderTarget(being, this);
        }
    }
}
