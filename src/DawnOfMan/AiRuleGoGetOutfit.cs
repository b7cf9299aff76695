/*
 * Moves a human into a better outfit when the current one does not suit the season. run picks the
 * search attributes from the current temperature and walks to the result only if it improves on
 * the worn outfit. onTarget swaps the outfits with the storing structure, or with the ground when
 * there is none.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetOutfit : AiRule
	{
		public AiRuleGoGetOutfit()
		{
		}

		public override bool run(Being being)
		{
			Human human = (Human) being;
			if (!human.isWearingRightOutfit() && !human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange))
			{
				float temperature = TransientSingleton<SeasonManager>.CurrentInstance.getTemperature();

				// int.MaxValue is what the cold case passes as the minimum score. The hot case
				// replaces it with 1.
				int minScore = int.MaxValue;
				
				ResourceAttribute primaryAttribute = ResourceAttribute.Warmth;
				
				ResourceAttribute secondaryAttribute = ResourceAttribute.Style;

				if (temperature > 15f)
				{
					// when it's hot, everybody should be as light as possible
					// MinScore is 1 to preserve a little bit of modesty
					minScore = 1;
					primaryAttribute = ResourceAttribute.Style;
					secondaryAttribute = ResourceAttribute.Count;
				}
				
				Resource outfit = EntityManager.CurrentInstance.findBestOutfit(being, primaryAttribute, secondaryAttribute, minScore);
				if (outfit != null)
				{
					Resource oldOutfit = human.getOutfit();
					// The switch happens only on a strict gain in the primary attribute. Old
					// warmth 2 and new 3 triggers the walk; equal values do not.
					if (oldOutfit == null || outfit.getResourceType().getAttribute(primaryAttribute) > oldOutfit.getResourceType().getAttribute(primaryAttribute))
					{	
						human.dropHeavyItemsAndTransport();
						being.goTo(outfit, this);
						return true;
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being)
		{
			Human human = (Human)being;
			Resource newOutfit = (Resource) being.getTargetEntity();

			if (newOutfit != null)
			{
				Resource oldOutfit = human.getOutfit();

				Structure parent = newOutfit.getParentStructure();
				if (parent != null)
				{
					if (oldOutfit != null)
					{
						// The old outfit goes into the new one's storage when possible. If that
						// transfer fails, it is dropped instead.
						if (!being.transferItemTo(parent, oldOutfit))
						{
							being.extractItem(oldOutfit);
						}
					}
					parent.transferItemTo(being, newOutfit);
				}
				else if (newOutfit.isActive())
				{
					if (oldOutfit != null)
					{
						being.extractItem(oldOutfit);
					}
					being.storeItem(newOutfit);
				}
				
				being.rectivate();
				being.setIdle(AnimationType.Loading);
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
