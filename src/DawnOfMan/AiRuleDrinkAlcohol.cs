/*
 * Sends an adult who needs to recover morale to drink alcohol. A carried alcoholic resource is
 * drunk at once; otherwise the human walks to the nearest free one. onTarget loads the reached
 * drink and starts the drinking state, going idle if there is no target or loading fails.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleDrinkAlcohol : AiRule
	{
		public AiRuleDrinkAlcohol()
		{
		}

		public override bool run(Being being)
		{
			Human human = (Human) being;
			if (human.hasToRecoverMorale() && human.getAge() >= Age.Adult)
			{
				Resource drink = human.findResource(EntityFlags.Alcoholic);
				if (drink != null)
				{
					human.dropHeavyItemsAndTransport();
					human.setState(BeingStateDrinkingAlcohol.create());
					return true;
				}
				
				Resource targetDrink = EntityManager.CurrentInstance.findNearestFreeResource(being, EntityFlags.Alcoholic);
				if (targetDrink != null)
				{
					human.dropHeavyItemsAndTransport();
					human.goTo(targetDrink, this);
					return true;
				}
			}

			return false;
		}
		
		public override void onTarget(Being being)
		{
			Resource drink = (Resource) being.getTargetEntity();
			// Loading must succeed before the drinking state starts. Otherwise the human idles.
			if (drink != null && being.loadResourceFromStructureOrGround(drink))
			{
				being.setState(BeingStateDrinkingAlcohol.create());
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
