/*
 * Sends a hungry predator to the nearest edible animal within half its hunt radius; on arrival it
 * eats only a carcass that is dead, not destroyed or decaying, and still has extractable
 * resources, else it idles.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class AiRuleAnimalGoEatDeadAnimal : AiRule
	{
		public				AiRuleAnimalGoEatDeadAnimal()
		{
		}

		public override bool run(Being being)
		{
			Animal		animal = (Animal)being;

			if (animal.getAnimalType().isPredator())
			{
				Stat	nutrition = being.getNutrition();

				if (nutrition.isLow())
				{
					Animal		targetAnimal = EntityManager.CurrentInstance.findNearestEdibleAnimal(animal.getPosition(), animal.getAnimalType());
					float		maxHuntDistance = animal.getAnimalType().getHuntRadius() * 0.5f;
					
					// Squared test: a hunt radius of 60 allows targets under 30 units, 900
					// squared.
					if (targetAnimal != null && (targetAnimal.getPosition() - being.getPosition()).sqrMagnitude < maxHuntDistance * maxHuntDistance)
					{
						// Stop distance is the two half sizes summed, so the predator halts at the
						// carcass edge.
						being.goTo(targetAnimal, targetAnimal.getMinHalfSize() + being.getMaxHalfSize(), this);
						return	true;
					}
				}
			}
			return	false;
		}

		public		override void		onTarget(Being being)
		{
			Animal		targetAnimal = (Animal)being.getTargetEntity();

			if (targetAnimal != null)
			{
				if (targetAnimal.isDead() && !targetAnimal.isDestroyed() && !targetAnimal.isDecaying() &&
					targetAnimal.hasExtractableResources())
				{
					being.setState(BeingStateEating.create(targetAnimal));
				}
				else
				{
					being.setIdle(AnimationType.Count, 0f);
				}
			}
			else
			{
				being.setIdle(AnimationType.Count, 0f);
			}
		}
	}
}
