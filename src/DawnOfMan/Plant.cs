/*
 * Models a cultivated plant that wraps a terrain tree and drives it through a seasonal cycle. init
 * reads the plant type's primary and secondary gameplay parameters and its cultivation parameters
 * into a planting season, a harvest season, a production mode and a set of produced resources,
 * then paints the plant's cell. Each tick queues plant tasks in the planting season and harvest or
 * collect tasks in the harvest season, capped per tree type, while update scales the planted tree
 * up in the other seasons until it is grown. onSeasonStart resets planting progress, may disease
 * the crop, and clears harvested crops after their harvest season.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class Plant : PhysicalEntity
	{
		/// <summary>
		/// Per-plant state attached as the derived state of the physical entity's save state.
		/// PlantedTree is the tree being grown, CollectedTree is a tree set through setCollected,
		/// PlantingProgress accumulates through increasePlantingProgress, Diseased is decided at
		/// the start of the harvest season, and Grown gates harvesting.
		/// </summary>
		public class PlantSaveState
		{
			public TreeRef PlantedTree = null;
			public TreeRef CollectedTree = null;
			public float PlantingProgress = 0.0f;
			public bool Diseased = false;
			public bool Grown = false;
		}

		/// <summary>
		/// A 4 x 0.5 x 4 box centred on the origin. It serves as the fallback collision box and as
		/// the size of the plant's foundation cell. update and tick compare the current volume's
		/// size with it to tell whether the fallback box is still in use.
		/// </summary>
		private static readonly Bounds DefaultBounds = new Bounds(Constants.Vector3Zero, new Vector3(4.0f, 0.5f, 4.0f));

		private PlantSaveState mPlantSaveState = new PlantSaveState();
		private ProductionMode mProductionMode;
		private string mHarvestSeason;
		private string mPlantingSeason;
		/// <summary>
		/// Both rates are added to heightScale per second of timeStep. A tree starting at 0
		/// therefore needs 200 s of updates, or 4800 s for Collection plants, and growth only
		/// happens outside its planting and harvest seasons.
		/// </summary>
		private const float GrowthSpeed = (1.0f / 200.0f); // Secs to grow, ~3 mins
		private const float FruitTreeGrowthSpeed = (1.0f / 4800.0f); // Secs to grow, ~80 mins
		/// <summary>
		/// At or below this height scale a tree is treated as too small to collide. The plant then
		/// keeps the default box and an identity-rotation matrix.
		/// </summary>
		private const float MinCollisionScale = 0.1f;
		/// <summary>
		/// These three constants feed calculateMaxTasksPerTreeType, which caps the unassigned tasks
		/// per tree prototype.
		/// </summary>
		private const int MinTasksPerTreeType = 4;
		private const float TaskRatioPerTreeType = 0.2f;
		private const float TaskRatioPerPopulation = 0.05f;
		/// <summary>
		/// The sum of the ProducedResources of whichever primary or secondary parameters are in
		/// Collection or Harvesting mode. Harvest limits are checked against it, and its first
		/// entry is the Collect action's target type.
		/// </summary>
		EntityAmounts mProducedResources = new EntityAmounts();
		/// <summary>
		/// Set by tagForRemoval so that remove() skips this plant when repainting neighbouring
		/// fields.
		/// </summary>
		bool mRemoved = false;

		public Plant()
		{
			mPhysicalEntitySaveState.DerivedState = mPlantSaveState;
		}

		/// <summary>
		/// Enables repeat Plant plus Harvest or Collect, which generatePlantTask and
		/// generateHarvestTask require before they create tasks. Any other resolved mode gets no
		/// repeat actions.
		/// </summary>
		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			base.initState(entityId, entityType, parameters);

			ProductionMode productionMode = getProductionMode();
			if (productionMode == ProductionMode.Harvesting)
			{
				setRepeatContextAction(ContextActionType.Plant, true);
				setRepeatContextAction(ContextActionType.Harvest, true);
			}
			else if (productionMode == ProductionMode.Collection)
			{
				setRepeatContextAction(ContextActionType.Plant, true);
				setRepeatContextAction(ContextActionType.Collect, true);
			}
		}

		/// <summary>
		/// Caches the seasons, the mode and the produced resources that tick and the context
		/// actions rely on. It then computes the initial bounds and lays the plant's foundations.
		/// </summary>
		public override void init()
		{
			GameplayParameters gameplayParameters = getPlantType().getTreePrototypeParameters().GameplayParameters;
			GameplayParameters secondaryGameplayParameters = getPlantType().getTreePrototypeParameters().SecondaryGameplayParameters;
			CultivationParameters cultivationParameters = getPlantType().getTreePrototypeParameters().CultivationParameters;

			mPlantingSeason = cultivationParameters.PlantingSeason;
			mHarvestSeason = gameplayParameters.SeasonalAvailability;
			// If the primary parameters name no harvest season, the secondary parameters' season
			// is used instead.
			if (mHarvestSeason.Length == 0 && secondaryGameplayParameters.SeasonalAvailability.Length > 0)
			{
				mHarvestSeason = secondaryGameplayParameters.SeasonalAvailability;
			}

			mProductionMode = getProductionMode();

			if (gameplayParameters.ProductionMode == ProductionMode.Collection ||
				gameplayParameters.ProductionMode == ProductionMode.Harvesting)
			{
				mProducedResources.add(new EntityAmounts(gameplayParameters.ProducedResources));
			}
			if (secondaryGameplayParameters.ProductionMode == ProductionMode.Collection ||
				secondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting)
			{
				mProducedResources.add(new EntityAmounts(secondaryGameplayParameters.ProducedResources));
			}

			mBoundingVolume = calculateBoundingVolume();
			// Harvesting plants get the Crop texture; every other mode gets Field.
			TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(getCellBounds(), mProductionMode != ProductionMode.Harvesting ? TerrainTexture.Field : TerrainTexture.Crop);
		}

		/// <summary>
		/// When the primary mode is Cutting, the secondary mode is used. For example, primary
		/// Cutting with secondary Collection resolves to Collection, while primary Harvesting
		/// resolves to Harvesting whatever the secondary is.
		/// </summary>
		public ProductionMode getProductionMode()
		{
			GameplayParameters gameplayParameters = getPlantType().getTreePrototypeParameters().GameplayParameters;
			GameplayParameters secondaryGameplayParameters = getPlantType().getTreePrototypeParameters().SecondaryGameplayParameters;

			if (gameplayParameters.ProductionMode == ProductionMode.Cutting)
			{
				return secondaryGameplayParameters.ProductionMode;
			}
			return gameplayParameters.ProductionMode;
		}

		public void tagForRemoval()
		{
			mRemoved = true;
		}

		/// <summary>
		/// Releases both wrapped trees and the plant's foundations. The planted tree is also
		/// dropped from the terrain's harvested-tree records before it is removed.
		/// </summary>
		public void remove()
		{
			if (mPlantSaveState.PlantedTree != null)
			{
				TransientSingleton<TerrainManager>.CurrentInstance.removeHarvestedTree(mPlantSaveState.PlantedTree);
				TransientSingleton<TerrainManager>.CurrentInstance.removeTree(mPlantSaveState.PlantedTree);
				mPlantSaveState.PlantedTree = null;
			}

			if (mPlantSaveState.CollectedTree != null)
			{
				TransientSingleton<TerrainManager>.CurrentInstance.removeTree(mPlantSaveState.CollectedTree);
				mPlantSaveState.CollectedTree = null;
			}

			// Removing this cell's foundations can strip texture from overlapping neighbours, so
			// plants within 8 units get Field foundations laid again. If this plant is still in
			// the list and untagged, its own distance of 0 passes the check, so tagForRemoval
			// should be called first.
			TransientSingleton<TerrainManager>.CurrentInstance.removeFoundations(getCellBounds());

			// Replace fields on nearby plants
			List<Entity> plants = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Plant>();
			for (int i = 0; i < plants.Count; ++i)
			{
				Plant plant = (Plant)plants[i];
				if (!plant.mRemoved)
				{
					if (Vector3.Distance(plant.getPosition(), getPosition()) < 8.0f)
					{
						TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(plant.getCellBounds(), TerrainTexture.Field);
					}
				}
			}
		}

		public override void destroy()
		{
			base.destroy();
		}

		public override bool isSelectable()
		{
			return true;
		}

		/// <summary>
		/// Grows only an ungrown planted tree, and only in seasons that are neither the planting
		/// season nor the primary parameters' SeasonalAvailability. That season is read directly
		/// here, not taken from the cached mHarvestSeason.
		/// </summary>
		public override void update(float timeStep)
		{
			if (mPlantSaveState.PlantedTree != null && !mPlantSaveState.Grown)
			{
				CultivationParameters cultivationParameters = getPlantType().getTreePrototypeParameters().CultivationParameters;
				GameplayParameters gameplayParameters = getPlantType().getTreePrototypeParameters().GameplayParameters;

				string currentSeason = TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId();
				string plantingSeason = cultivationParameters.PlantingSeason;
				string harvestingSeason = gameplayParameters.SeasonalAvailability;

				if (currentSeason != harvestingSeason && currentSeason != plantingSeason)
				{
					TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
					TreeInstance treeInstance = terrainManager.getTreeInstance(mPlantSaveState.PlantedTree);
					if (treeInstance.heightScale < 1.0f)
					{
						float growthScale;
						if (mProductionMode == ProductionMode.Collection)
						{
							growthScale = treeInstance.heightScale + timeStep * FruitTreeGrowthSpeed;
							terrainManager.setTreeScale(mPlantSaveState.PlantedTree, growthScale, growthScale);
						}
						else
						{
							growthScale = treeInstance.heightScale + timeStep * GrowthSpeed;
							// Non-collection plants start wide: width is 0.75 + 0.25 × height. At
							// a height of 0.5 the width is therefore 0.875.
							terrainManager.setTreeScale(mPlantSaveState.PlantedTree, 0.75f + growthScale * 0.25f, growthScale);
						}

						// While the default box is in use and the tree has just passed the
						// collision threshold, a full tree volume is built. In every other case
						// only the existing volume's transform is refreshed.
						if (mBoundingVolume.getSize() == DefaultBounds.size && growthScale > MinCollisionScale)
						{
							mBoundingVolume = calculateBoundingVolume();
						}
						else
						{
							mBoundingVolume.setMatrix(getTreeMatrix(mPlantSaveState.PlantedTree));
						}

						// Grown gates generateHarvestTask and stays set until generatePlantTask
						// resets it.
						if (growthScale >= 1.0f)
						{
							mPlantSaveState.Grown = true;
						}
					}
				}
			}
		}

		public override void tick(float timeStep)
		{
			// Harvest tasks are considered before plant tasks within the same tick.
			generateHarvestTask();
			generatePlantTask();

			if (mPlantSaveState.PlantedTree != null)
			{
				TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
				// Once the terrain reports the tree removed, the bounds fall back to the default
				// box. calculateBoundingVolume then finds no tree above the collision threshold,
				// unless a collected tree remains.
				if (terrainManager.treeIsRemoved(mPlantSaveState.PlantedTree))
				{
					if (mBoundingVolume.getSize() != DefaultBounds.size)
					{
						mBoundingVolume = calculateBoundingVolume();
					}
				}
			}
		}

		/// <summary>
		/// Returns true if any produced resource still has room under its limit after subtracting
		/// predicted tree production. For example, with 12 left to the limit and 10 predicted, 2
		/// remains and the method returns true. With 10 predicted it returns false. An empty
		/// produced set also returns false.
		/// </summary>
		private bool anyProducedResourcesUnderLimit()
		{
			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
			EntityAmounts predictedProduction = taskManager.calculatePredictedTreeProduction();
			for (int i = 0; i < mProducedResources.getEntryCount(); ++i)
			{
				EntityAmount producedResource = mProducedResources.getEntry(i);
				ResourceType resourceType = producedResource.getResourceType();
				int amountToLimit = TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(resourceType);
				amountToLimit -= predictedProduction.getAmount(resourceType);
				if (amountToLimit > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty planting season means planting is allowed in any season. A task is only queued
		/// for an unplanted plant with repeat Plant on and no existing plant task, and only while
		/// the tree type is under its task cap.
		/// </summary>
		private void generatePlantTask()
		{
			if (mPlantingSeason.Length == 0 || mPlantingSeason == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())
			{
				if (mPlantSaveState.PlantedTree == null)
				{
					TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
					if (isRepeatContextAction(ContextActionType.Plant))
					{
						if (!taskManager.anyTasksTargeting<TaskPlant>(new TaskTarget(this)))
						{
							int treePrototypeIndex = getPlantType().getTreePrototypeIndex();
							int unassignedTaskCount = taskManager.calculateUnassignedTaskCount(treePrototypeIndex);
							int maxTasksPerTreeType = calculateMaxTasksPerTreeType(treePrototypeIndex);
							if (unassignedTaskCount < maxTasksPerTreeType)
							{
								Task task = taskManager.createEntityTask<TaskPlant>(this);
								task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
							}
							// This reset happens even when the cap blocked task creation.
							mPlantSaveState.Grown = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each guard returns early. A task is created only in the harvest season, with repeat
		/// Harvest or Collect on, once the tree is grown, while a resource is under its limit, and
		/// for a planted, healthy tree that still has resources.
		/// </summary>
		private void generateHarvestTask()
		{
			if (TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId() != mHarvestSeason)
			{
				return;
			}

			if (!isRepeatContextAction(ContextActionType.Harvest) && !isRepeatContextAction(ContextActionType.Collect))
			{
				return;
			}

			if (!mPlantSaveState.Grown)
			{
				return;
			}

			if (!anyProducedResourcesUnderLimit())
			{
				return;
			}

			if (mPlantSaveState.PlantedTree == null || mPlantSaveState.Diseased)
			{
				return;
			}

			if (!TransientSingleton<TerrainManager>.CurrentInstance.treeHasResources(mPlantSaveState.PlantedTree))
			{
				return;
			}

			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
			if (mProductionMode == ProductionMode.Harvesting)
			{
				if (!taskManager.anyTasksTargeting<TaskHarvest>(new TaskTarget(this)))
				{
					int treePrototypeIndex = getPlantType().getTreePrototypeIndex();
					int unassignedTaskCount = taskManager.calculateUnassignedTaskCount(treePrototypeIndex);
					int maxTasksPerTreeType = calculateMaxTasksPerTreeType(treePrototypeIndex);
					if (unassignedTaskCount < maxTasksPerTreeType)
					{
						// Harvest and collect tasks are terrain tasks on the tree itself. A
						// collect task is also linked back to this plant through setPlant.
						TaskHarvest task = taskManager.createTerrainTask<TaskHarvest>(mPlantSaveState.PlantedTree);
						task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
						TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
					}
				}
			}
			else if (mProductionMode == ProductionMode.Collection)
			{
				if (!taskManager.anyTasksTargeting<TaskCollect>(new TaskTarget(this)))
				{
					int treePrototypeIndex = getPlantType().getTreePrototypeIndex();
					int unassignedTaskCount = taskManager.calculateUnassignedTaskCount(treePrototypeIndex);
					int maxTasksPerTreeType = calculateMaxTasksPerTreeType(treePrototypeIndex);
					if (unassignedTaskCount < maxTasksPerTreeType)
					{
						TaskCollect task = taskManager.createTerrainTask<TaskCollect>(mPlantSaveState.PlantedTree);
						task.setPlant(this);
						task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
						TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
					}
				}
			}
		}

		/// <summary>
		/// Returns max(4, round(0.2 × plants of this prototype + 0.05 × residents)). For example,
		/// 30 plants and 40 residents give 6 + 2 = 8, while 10 plants and 20 residents give 3,
		/// which is raised to the minimum of 4.
		/// </summary>
		private int calculateMaxTasksPerTreeType(int treePrototypeIndex)
		{
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

			int plantCount = entityManager.countPlantsWithTreeIndex(treePrototypeIndex);
			return Mathf.Max(MinTasksPerTreeType,
				Mathf.RoundToInt(TaskRatioPerTreeType * (float)plantCount + TaskRatioPerPopulation * (float)entityManager.getResidentCount()));
		}

		public override void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
		{
			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

			// The planting season resets progress for a new planting, and the harvest season may
			// disease the crop. Any other season cancels harvest tasks on the planted tree for
			// every mode.
			if (season.Id == mPlantingSeason)
			{
				mPlantSaveState.PlantingProgress = 0.0f;
			}
			else if (season.Id == mHarvestSeason)
			{
				if (mPlantSaveState.PlantedTree != null)
				{
					int plantTypeIndex = mPlantSaveState.PlantedTree.getTreePrototypeIndex();
					// Disease is only rolled when this plant's tree prototype is the crop the
					// disease manager currently marks.
					if (TransientSingleton<DiseaseManager>.CurrentInstance.getDiseasedCropIndex() == plantTypeIndex)
					{
						// Attempt to disease the plant
						float individualDisease = TransientSingleton<DiseaseManager>.CurrentInstance.getIndividualDiseaseChance() -
							TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(plantTypeIndex).CultivationParameters.DiseaseResistance;

						if (Singleton<RandomGenerator>.Instance.randomBool(individualDisease))
						{
							// diseaseTree returns a new reference, which replaces the planted
							// tree.
							mPlantSaveState.PlantedTree = TransientSingleton<TerrainManager>.CurrentInstance.diseaseTree(mPlantSaveState.PlantedTree);
							TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("message_crop_disease") +
								": " + getName(), GlobalResources.getIcon(Icon.Disease), getIcon(), null, MessageFlags.Negative | MessageFlags.Condensable);
							mPlantSaveState.Diseased = true;
						}
					}
					else
					{
						// Diseased is cleared only here, that is, for a planted tree whose crop is
						// not the marked one.
						mPlantSaveState.Diseased = false;
					}
				}
			}
			else
			{
				// Harvesting crops lose their tree when the harvest season ends, and their pending
				// plant tasks are cancelled.
				if (mProductionMode == ProductionMode.Harvesting)
				{
					if (previousSeason.Id == mHarvestSeason)
					{
						if (mPlantSaveState.PlantedTree != null)
						{
							TransientSingleton<TerrainManager>.CurrentInstance.removeTree(mPlantSaveState.PlantedTree);
							mPlantSaveState.PlantedTree = null;
						}
					}
					taskManager.cancelTasks<TaskPlant>(new TaskTarget(this));
				}
				// PlantedTree may already be null here if it was just removed above.
				taskManager.cancelTasks<TaskHarvest>(new TaskTarget(mPlantSaveState.PlantedTree));
			}
		}

		/// <summary>
		/// Offers plant, harvest or collect, and remove when no task targets the plant. Otherwise
		/// it offers a cancel action for the targeting task. A priority toggle matching the current
		/// priority is always appended.
		/// </summary>
		public override List<ContextAction> getContextActions()
		{
			List<ContextAction> actions = new List<ContextAction>();

			if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(this))
			{
				ContextAction plantAction = new ContextAction(ContextActionType.Plant, ContextActionFlags.None);
				plantAction.setFlag(ContextActionFlags.RequiresFree | ContextActionFlags.RequiresOwner | ContextActionFlags.RequiresColony);
				if (mPlantingSeason.Length > 0)
				{
					plantAction.setRequiredSeason(mPlantingSeason);
				}
				actions.Add(plantAction);

				if (mProductionMode == ProductionMode.Harvesting)
				{
					ContextAction harvestAction = new ContextAction(ContextActionType.Harvest, GameAction.Count,
						ContextActionFlags.RequiresColony | ContextActionFlags.RequiresSkill | ContextActionFlags.RequiresPriority);
					harvestAction.setRequiredSeason(mHarvestSeason);
					actions.Add(harvestAction);
				}

				if (mProductionMode == ProductionMode.Collection)
				{
					ContextAction harvestAction = new ContextAction(ContextActionType.Collect,
						ContextActionFlags.RequiresColony | ContextActionFlags.RequiresDiscovery | ContextActionFlags.RequiresSkill | ContextActionFlags.RequiresPriority);
					// getEntry(0) requires init to have added at least one produced resource.
					harvestAction.setTargetEntityType(mProducedResources.getEntry(0).getResourceType());
					harvestAction.setRequiredSeason(mHarvestSeason);
					actions.Add(harvestAction);
				}

				actions.Add(new ContextAction(ContextActionType.RemovePlant, GameAction.Remove, ContextActionFlags.None));
			}
			else
			{
				Task task = TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this));
				ContextAction cancelAction = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
				cancelAction.setTargetTask(task);
				actions.Add(cancelAction);
			}

			if (shouldHavePriorityContextAction())
			{
				if (mPhysicalEntitySaveState.HighPriority)
				{
					actions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
				}
				else
				{
					actions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
				}
			}

			return actions;
		}

		public TreeRef getPlantedTree()
		{
			return mPlantSaveState.PlantedTree;
		}

		/// <summary>
		/// Setting either tree rebuilds the bounds so collision follows the new tree.
		/// </summary>
		public void setPlanted(TreeRef plantedTree)
		{
			mPlantSaveState.PlantedTree = plantedTree;
			mBoundingVolume = calculateBoundingVolume();
		}

		public void setCollected(TreeRef collectedTree)
		{
			mPlantSaveState.CollectedTree = collectedTree;
			mBoundingVolume = calculateBoundingVolume();
		}

		public bool isPlanted()
		{
			return mPlantSaveState.PlantedTree != null;
		}

		public PlantType getPlantType()
		{
			return (PlantType)mSaveState.EntityType.Value;
		}

		/// <summary>
		/// Progress is not clamped. For example, three steps of 0.4 reach 1.2, and the third call
		/// returns true.
		/// </summary>
		public bool increasePlantingProgress(float step)
		{
			mPlantSaveState.PlantingProgress += step;
			return mPlantSaveState.PlantingProgress >= 1.0f;
		}

		public float getPlantingProgress()
		{
			return mPlantSaveState.PlantingProgress;
		}

		public override TerrainRef getWrappedTerrainEntity()
		{
			return mPlantSaveState.PlantedTree;
		}

		/// <summary>
		/// Uses the planted tree's volume first, then the collected tree's, then the default box. A
		/// tree only counts once its height scale exceeds MinCollisionScale.
		/// </summary>
		public override OrientedVolume calculateBoundingVolume()
		{
			TreeRef plantedTree = getPlantedTree();
			if (plantedTree != null)
			{
				if (TransientSingleton<TerrainManager>.CurrentInstance.getTreeInstance(plantedTree).heightScale > MinCollisionScale)
				{
					TreeModel model = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(getPlantType().getTreePrototypeIndex());
					return new OrientedVolume(getTreeMatrix(plantedTree), model.getBounds());
				}
			}

			TreeRef collectedTree = mPlantSaveState.CollectedTree;
			if (collectedTree != null)
			{
				if (TransientSingleton<TerrainManager>.CurrentInstance.getTreeInstance(collectedTree).heightScale > MinCollisionScale)
				{
					TreeModel model = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(getPlantType().getTreePrototypeIndex());
					return new OrientedVolume(getTreeMatrix(collectedTree), model.getBounds());
				}
			}

			return new OrientedVolume(getTreeMatrix(null), new BoundingBox(DefaultBounds));
		}

		/// <summary>
		/// The terrain stores rotation in radians, so it is converted to degrees about Y. Width
		/// scales X and Z and height scales Y. Small or absent trees get an unrotated unit-scale
		/// matrix at the plant's position.
		/// </summary>
		private Matrix4x4 getTreeMatrix(TreeRef tree)
		{
			if (tree != null)
			{
				TreeInstance treeInstance = TransientSingleton<TerrainManager>.CurrentInstance.getTreeInstance(tree);
				if (treeInstance.heightScale > MinCollisionScale)
				{
					return Matrix4x4.TRS(tree.getPosition(), Quaternion.Euler(0.0f, treeInstance.rotation * Mathf.Rad2Deg, 0.0f),
					new Vector3(treeInstance.widthScale, treeInstance.heightScale, treeInstance.widthScale));
				}
			}
			return Matrix4x4.TRS(getPosition(), Quaternion.identity, Constants.Vector3One);
		}

		/// <summary>
		/// A default-sized cell centred on the plant, used for both adding and removing
		/// foundations.
		/// </summary>
		public Bounds getCellBounds()
		{
			return new Bounds(getPosition(), DefaultBounds.size);
		}

		public bool isDiseased()
		{
			return mPlantSaveState.Diseased;
		}

		public override bool shouldHavePriorityContextAction()
		{
			return true;
		}
	}
}
