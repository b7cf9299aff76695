/*
 * Feeds a hungry human. run tries cooking carried cookable food at a fueled fireplace first, then
 * eating carried edible food, then carried raw food. onTarget runs only after the walk to a
 * fireplace, and checks the fireplace again before placing the human beside it to cook.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleEat : AiRule
	{
		/// <summary>
		/// Food that can also be eaten raw is taken to a fireplace only within this distance. Food
		/// that must be cooked goes to a fireplace at any distance.
		/// </summary>
		private const float CookingDistance = 50f;

		private float mMaxNutrition = 1.0f;

		public AiRuleEat(float maxNutrition = 1.0f)
		{
			mMaxNutrition = maxNutrition;
		}

		public override string getId()
		{
			if (mMaxNutrition < 1.0f)
			{
				return GetType().Name + mMaxNutrition;
			}

			return GetType().Name;
		}

		public override bool run(Being being)
		{
			Human human = (Human) being;

			if (human.hasToEat() && human.getNutrition().getValue() <= mMaxNutrition)
			{
				Resource cookable = human.findResource(EntityFlags.Cookable);
				if (cookable != null)
				{
					Structure fireplace = EntityManager.CurrentInstance.findNearestFueledFireplace(being);
					ResourceType resourceType = cookable.getResourceType();

					if (fireplace != null && (!resourceType.hasAnyFlag(EntityFlags.RawEdible) || fireplace.distance(human) < CookingDistance))
					{
						// Fireplaces without human slots are approached to their half-size edge.
						// Slotted ones use a fixed stop distance of 0.5.
						float stopDistance = !fireplace.getStructureType().hasSlots(SlotType.Human) ? fireplace.getMaxHalfSize() : 0.5f;
						human.dropHeavyItemsAndTransport();
						human.goTo(fireplace, stopDistance, this);
						human.setActiveProp(cookable.getResourceType());
						return true;
					}
				}
					
				Resource edible = human.findResource(EntityFlags.Edible);
				if (edible != null)
				{
					human.dropHeavyItemsAndTransport();
					human.setState(BeingStateEating.create(edible));
					return true;
				}

				Resource raw = human.findResource(EntityFlags.RawEdible);
				if (raw != null)
				{
					human.dropHeavyItemsAndTransport();
					human.setState(BeingStateEating.create(raw));
					return true;
				}
			}
			
			return false;
		}

		public override void onTarget(Being being)
		{
			Structure fireplace = (Structure) being.getTargetEntity();
			Resource food = being.findResource(EntityFlags.Cookable);
			// The fireplace may have lost its fuel or stopped operating during the walk, so both
			// are checked again.
			if (fireplace != null && food != null && fireplace.isOperational() && fireplace.hasAnyFuel())
			{
				if (!fireplace.getStructureType().hasSlots(SlotType.Human) || fireplace.anySpaceLeft(SlotType.Human))
				{
					Vector3 unit = RandomGenerator.Instance.randomFlatDirection();
					// Puts the human on a circle of the fireplace's half size in a random
					// direction, facing inward with -unit.
					being.setTransform(fireplace.getPosition() + unit * fireplace.getMaxHalfSize(), -unit);
					being.setState(BeingStateCooking.create(fireplace, food));
				}
				else
				{
					being.setIdle();
				}
			}
			else
			{
				being.setIdle();
			}
		}

		public override bool areTasksAllowed()
		{
			return false;
		}
	}
}
