/*
 * Sends hungry adult predators after the best prey that EntityManager finds. run reports true only
 * when it issued the goAttack. On arrival, onTarget starts a melee attack if the prey still
 * qualifies, and otherwise idles.
 */
using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleAnimalHunt : AiRule
    {
        public AiRuleAnimalHunt()
        {
        }

        /// <summary>
        /// Applies to predators of Adult age or older whose nutrition is low. The prey is
        /// approached sneaking rather than sprinting.
        /// </summary>
        public override bool run(Being being)
        {
            // The cast assumes every being given to this rule is an Animal.
            Animal animal = (Animal)being;

            if (animal.getAge() >= Age.Adult)
            {
                if (animal.getAnimalType().isPredator())
                {
                    Stat nutrition = being.getNutrition();
                    if (nutrition.isLow())
                    {
                        Being target = EntityManager.CurrentInstance.findBestAnimalPrey(animal);
                        if (target != null)
                        {
                            // Passes this rule along with the prey; onTarget below gets the prey
                            // back from getTargetEntity.
                            being.goAttack(target, 30, this, MoveFlags.Sneak);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        override public void onTarget(Being being)
        {
            Being targetBeing = (Being)being.getTargetEntity();
            // Unlike the guard and defend rules, this also checks isDestroyed. A prey that is dead
            // or destroyed ends in idle.
            if (targetBeing != null && targetBeing.isAlive() && !targetBeing.isDestroyed())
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
