/*
 * Sends a hungry plant-eating animal to the nearest edible-plant node or, at random, to one of
 * that node's shallow-water neighbours, and starts eating on arrival.
 */
namespace DawnOfMan
{
	using System.Collections.Generic;
	using MeldeMex;

	public class	AiRuleAnimalGoEatPlants : AiRule
	{
		public			AiRuleAnimalGoEatPlants()
		{
		}

		public override bool run(Being being)
		{
			Animal		animal = (Animal)being;

			if (canEatPlantsNow(animal))
			{
				Stat	nutrition = being.getNutrition();
				if (nutrition.isLow())
				{
					NavigationNode	node = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(being.getPosition(), NodeFlags.EdiblePlant);

					if (node != null)
					{
						// Candidates are the plant node plus each linked node flagged as shallow
						// water.
						List<NavigationNode>	nodes = new List<NavigationNode>(5);

						nodes.Add(node);

						NavigationNode[]	links = node.getLinks();

						for (int i = 0; i < links.Length; i++)
						{
							if (links[i].hasAnyFlag(NodeFlags.ShallowWater))
							{
								nodes.Add(links[i]);
							}
						}
						node = nodes[Singleton<RandomGenerator>.Instance.range(0, nodes.Count)];
						being.goTo(node.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(1f), 0.1f, this);
						return	true;
					}
				}
			}
			return	false;
		}

		public override void			onTarget(Being being)
		{
			being.setState(BeingStateEating.create());
		}

		/// <summary>
		/// Domestic plant eaters graze only when the season does not have reduced fauna; wild ones
		/// always may. Animals that cannot eat plants return false whether or not a human is
		/// attached.
		/// </summary>
		private bool				canEatPlantsNow(Animal animal)
		{
			if (animal.getAnimalType().canEatPlants())
			{
				if (animal.hasAnyFlag(EntityFlags.Domestic))
				{
					return	!TerrainManager.CurrentInstance.getSeasonDefinition().ReducedFauna;
				}
				else
				{
					return	true;
				}
			}
			else if (animal.getAttached<Human>() != null)
			{
				return	false;
			}
			return	false;
		}
	}
}
