/*
 * Drives a thirsty human toward water and hands it the drinking state on arrival. run compares
 * carried drink, storage, shallow water and an unclaimed well, then either starts drinking at once
 * or walks to the chosen spot with this rule as the callback. onTarget then switches state
 * according to what the walk reached.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleDrink : AiRule
	{
		/// <summary>
		/// Extra distance charged against a storage before it wins over water. Storage at 15 and
		/// water at 30 gives 25 &lt; 30, so the storage is chosen. Storage at 25 gives 35, so water
		/// wins.
		/// </summary>
		private const float StorageDistancePenalty = 10.0f;

		/// <summary>
		/// Hydration must be at or below this value for the rule to fire. The default of 1.0 lets
		/// any thirsty human qualify.
		/// </summary>
		private float mMaxHydration = 1.0f;

		public AiRuleDrink(float maxHydration = 1.0f)
		{
			mMaxHydration = maxHydration;
		}

		public override string getDescription()
		{
			return StringList.get("description_going_to_drink");
		}

		/// <summary>
		/// A limit below 1.0 is appended to the type name, so rules with different limits get
		/// different ids.
		/// </summary>
		public override string getId()
		{
			if (mMaxHydration < 1.0f)
			{
				return GetType().Name + mMaxHydration;
			}

			return GetType().Name;
		}

		public override bool run(Being being)
		{
			Human human = (Human) being;

			if (human.hasToDrink() && human.getHydration().getValue() <= mMaxHydration)
			{
				// A carried drink is used on the spot, without walking anywhere.
				Resource drinkable = human.findResource(EntityFlags.Drink);
				if (drinkable != null)
				{
					human.dropHeavyItemsAndTransport();
					being.setState(BeingStateDrinking.create());
					return true;
				}

				Structure storage = EntityManager.CurrentInstance.findNearestStorageWithDrinkableResource(being);
				NavigationNode shallowWater = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(being.getPosition(), NodeFlags.ShallowWater);
				Structure well = EntityManager.CurrentInstance.findNearestRegularOperationalStructure(being, EntityFlags.Well);

				Vector3? drinkTarget = null;

				if (shallowWater != null)
				{
					drinkTarget = shallowWater.getPosition();
				}

				// A well with any targeters is skipped here. It can still be picked by the final
				// fallback below.
				if (well != null && well.getTargeterCount() == 0)
				{
					if (drinkTarget == null || (Vector3.Distance(human.getPosition(), well.getPosition()) < Vector3.Distance(human.getPosition(), drinkTarget.Value)))
					{
						drinkTarget = well.getPosition();
						// Clearing shallowWater keeps the later water branch from overriding a
						// closer well.
						shallowWater = null;
					}
				}

				if (storage != null)
				{
					// The storage needs a target to beat, or no target at all. Without either, the
					// code falls through to water or the well.
					if (drinkTarget == null || (Vector3.Distance(storage.getPosition(), human.getPosition()) + StorageDistancePenalty < Vector3.Distance(drinkTarget.Value, human.getPosition())))
					{
						human.dropHeavyItemsAndTransport();
						human.goTo(storage, this);
						return true;
					}
				}

				if (shallowWater != null)
				{
					human.dropHeavyItemsAndTransport();
					drinkFromWaterBody(human, shallowWater);
					return true;
				}

				if (well != null)
				{
					human.dropHeavyItemsAndTransport();
					human.goTo(well, this);
					return true;
				}
			}

			return false;
		}

		private void drinkFromWaterBody(Human human, NavigationNode node)
		{
			// Swaps in a nearby shore node so humans do not all crowd onto the same node.
			node = getDrinkingNodeNearby(node);

			human.setActiveProp(null);
			
			// A small random flat offset of up to 0.5, together with a 0.5 stop distance, spreads
			// drinkers along the shore.
			human.goTo(node.getPosition() + RandomGenerator.Instance.rangeFlatVector(0.5f), 0.5f, this);
		}

		public override void onTarget(Being being)
		{
			// The target is a well or a storage. A walk to a water body was made by position, so
			// this is null.
			Structure structure = (Structure) being.getTargetEntity();
			if (structure != null)
			{
				// With no room for water, the first carried item is dropped to make space.
				if (being.getSpaceLeft(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType()) == 0)
				{
					being.extractItem(being.getFirstItem());
				}

				if (structure.hasAnyFlag(EntityFlags.Well))
				{
					being.setState(BeingStateExtractingWater.create(structure, false));
				}
				else
				{
					Resource drink = structure.findResource(EntityFlags.Drink);
					if (drink != null)
					{
						structure.transferItemTo(being, drink);
					}
					being.setState(BeingStateDrinking.create());
				}
			}
			else
			{
				being.setState(BeingStateDrinking.create());
			}	
		}

		public static NavigationNode getDrinkingNodeNearby(NavigationNode node)
		{
			// The start node is always in the list, so at least one candidate exists for the
			// random pick.
			List<NavigationNode> nodes = new List<NavigationNode>(5);
			nodes.Add(node);

			foreach (NavigationNode linkedNode in node.getLinks())
			{
				if (isValidDrinkingNode(linkedNode))
				{
					nodes.Add(linkedNode);
				}
			}

			return nodes[RandomGenerator.Instance.range(0, nodes.Count)];
		}

		private static bool isValidDrinkingNode(NavigationNode node)
		{
			return node.hasAnyFlag(NodeFlags.ShallowWater) && anyLandLinks(node);
		}

		/// <summary>
		/// True when some link leads to a node flagged as neither Water nor ShallowWater, that is,
		/// the node touches land.
		/// </summary>
		private static bool anyLandLinks(NavigationNode node)
		{
			foreach (NavigationNode linkedNode in node.getLinks())
			{
				if (!linkedNode.hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater))
				{
					return true;
				}
			}

			return false;
		}

		public override bool areTasksAllowed()
		{
			return false;
		}
	}
}
