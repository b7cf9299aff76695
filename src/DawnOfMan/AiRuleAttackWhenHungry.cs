using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleAttackWhenHungry : AiRule
    {
        public AiRuleAttackWhenHungry()
        {
        }

        public override bool run(Being being)
        {
            // Only a critically hungry animal of Adult age or older with the AttackWhenHungry flag
            // picks a fight. This is a stricter level than the low nutrition used for hunting.
            if (being.hasAnyFlag(EntityFlags.AttackWhenHungry) && being.getAge() >= Age.Adult && being.getNutrition().isCritical())
            {
                Animal animal = (Animal)being;
                Being threat = EntityManager.CurrentInstance.findThreatForAnimal(animal);
                if (threat != null)
                {
                    // Sprints without a time limit until within melee range of the threat.
                    animal.actionTo(threat, being.getMeleeAttackRange(threat), float.MaxValue, this, MoveFlags.Sprint);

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
