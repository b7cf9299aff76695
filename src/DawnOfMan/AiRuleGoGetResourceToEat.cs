/*
 * Finds food for a hungry human, either a free cookable or edible resource or fruit on a wild
 * plant. run prefers a plant when the nearest resource is missing or farther than 50 units; below
 * critical nutrition it falls back to an emergency food source. onTarget tells the three kinds of
 * target apart by type, then loads, extracts or starts collecting. The plant search filters tree
 * prototypes by season and produce, then picks the nearest plant that is still ready to harvest.
 */
using System;
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetResourceToEat : AiRule
	{
		private const float PlantSearchRadius = 50f;

		/// <summary>
		/// Nutrition must be at or below this value for the rule to act.
		/// </summary>
		private float mMaxNutrition = 1.0f;

		public AiRuleGoGetResourceToEat(float maxNutrition = 1.0f)
		{
			mMaxNutrition = maxNutrition;
		}
		
		public override bool run(Being being)
		{
			Human human = (Human) being;
			EntityManager em = EntityManager.CurrentInstance;

			if (human.hasToEat() && human.getNutrition().getValue() <= mMaxNutrition)
			{
				Resource resource = em.findBestFreeResource(being, EntityFlags.Cookable | EntityFlags.Edible);
				// Plants are tried first only when there is no resource or it lies beyond the
				// search radius. If no plant is found, the resource is still used.
				if (resource == null || being.distance(resource) > PlantSearchRadius)
				{
					TreeRef collectable = findNearbyEadibleTree(being.getPosition());
					if (collectable != null)
					{
						human.dropHeavyItemsAndTransport();
						// A stop distance of 2 keeps the human just short of the plant.
						human.goTo(collectable, 2f, this);
						return true;
					}
				}

				if (resource != null)
				{
					human.dropHeavyItemsAndTransport();

					human.goTo(resource, this);
					return true;
				}

				// The emergency source is tried only when no resource was found and the plant
				// attempt did not return.
				if (human.getNutrition().isCritical())
				{
					Structure pantry = em.findNearestEmergencyFoodSource(human);
					if (pantry != null)
					{
						human.dropHeavyItemsAndTransport();
						human.goTo(pantry, this);
						return true;
					}
				}
			}
			return false;
		}

		private TreeRef findNearbyEadibleTree(Vector3 position)
		{
			// Collects tree prototype indices, not tree instances. These indices filter the
			// terrain query below.
			List<int> edibleTrees = new List<int>(16);

			int count = TerrainManager.CurrentInstance.getTreePrototypeCount();
			for (int i = 0; i < count; ++i)
			{
				TreePrototypeParameters parameters = TerrainManager.CurrentInstance.getTreePrototype(i);
				GameplayParameters gameplayParameters = getCollectableParameters(parameters);
				if (gameplayParameters != null)
				{
					string producedResources = gameplayParameters.ProducedResources;
					// Only prototypes whose collection parameters match the current season count.
					if (gameplayParameters.SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId())
					{
						// Produce is matched by substring, so any produced-resources text
						// containing berries, nuts or fruit qualifies.
						if (producedResources.Contains("berries") || producedResources.Contains("nuts") || producedResources.Contains("fruit"))
						{
							edibleTrees.Add(i);
						}
					}
				}
			}

			if (count > 0)
			{
				List<TreeRef> trees = TerrainManager.CurrentInstance.findWildPlantsAndTrees(position, PlantSearchRadius, edibleTrees.ToArray());

				if (trees != null)
				{
					TreeRef tree = null;
					float bestD = float.MaxValue;
					// Among the ready plants, keeps the nearest by squared distance, which needs
					// no square root.
					for (int i = 0; i < trees.Count; ++i)
					{
						if (isEadible(trees[i]))
						{
							float d = (trees[i].getPosition() - position).sqrMagnitude;
							if (d < bestD) 
							{
								tree = trees[i];
								bestD = d;
							}
						}
					}
					return tree;
				}
			}
			return null;
		}

		/// <summary>
		/// Prefers the primary parameters when they use collection mode, otherwise the secondary
		/// ones. Returns null when neither collects.
		/// </summary>
		private GameplayParameters getCollectableParameters(TreePrototypeParameters parameters)
		{
			if (parameters.GameplayParameters.ProductionMode == ProductionMode.Collection)
			{
				return parameters.GameplayParameters;
			}
			else if (parameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection)
			{
				return parameters.SecondaryGameplayParameters;
			}
			else
			{
				return null;
			}
		}

		private bool isEadible(TreeRef treeRef)
		{
			// A tree is ready when it has resources, is fully grown, no task targets it and its
			// action progress is zero, meaning nobody has started on it.
			if (TerrainManager.CurrentInstance.treeHasResources(treeRef) &&
				TerrainManager.CurrentInstance.treeIsFullyGrown(treeRef) &&
				!TaskManager.CurrentInstance.anyTasksTargeting(new TaskTarget(treeRef)) && 
				treeRef.getActionProgress() == 0.0f)
			{
				return true;
			}

			return false;
		}

		public override void onTarget(Being being)
		{
			Resource resource = being.getTargetEntity() as Resource;
			if (resource != null && !resource.isLocked())
			{
				// With no room for this resource type, the first carried item is dropped to make
				// space.
				if (being.getSpaceLeft(resource.getResourceType()) == 0)
				{
					being.extractItem(being.getFirstItem());
				}

				being.loadResourceFromStructureOrGround(resource);
				being.setIdle(AnimationType.Loading);
			}
			else
			{
				Structure pantry = being.getTargetEntity() as Structure;
				if (pantry != null)
				{
					Resource emergencyFood = pantry.extractEmergencyFood();
					if (emergencyFood != null)
					{
						being.loadResourceFromStructureOrGround(emergencyFood);
						being.setIdle(AnimationType.Loading);
					}
					else
					{
						being.setIdle();
					}
				}
				else
				{
					// Reaching this branch means the walk targeted a terrain tree. It is checked
					// again because it may have been harvested or claimed meanwhile.
					TreeRef treeRef = being.getTargetTerrainRef() as TreeRef;
					if (treeRef != null && isEadible(treeRef))
					{
						TreePrototypeParameters parameters = TerrainManager.CurrentInstance.getTreePrototype(treeRef.getTreePrototypeIndex());

						GameplayParameters gameplayParameters = getCollectableParameters(parameters);
						being.setState(BeingStateCollecting.create(treeRef, null, gameplayParameters));
					}
					else
					{
						being.setIdle();
					}
				}
			}
		}

		public override bool areTasksAllowed()
		{
			return false;
		}

		public override string getId()
		{
			if (mMaxNutrition < 1.0f)
			{
				return GetType().Name + mMaxNutrition;
			}

			return GetType().Name;
		}
	}
}
