using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	///Finds trees and wild plants that are ripe.
	/// </summary>
	public class WorkAreaTypeCollect : WorkAreaType
	{
		//Found instances will all be from this set.
		List<int> mValidTreeInstances = new List<int>();
		//A list of the prototype type indices this WorkAreaType can find.
		List<int> mTreeIndices = new List<int>();
		//A list of prototype type indices. This also includes indices for the harvested state, if the tree has one.
		List<int> mExtraTreeIndices = new List<int>();
		//Matches mTreeIndices by index.
		List<GameplayParameters> mParameters = new List<GameplayParameters>();

		public WorkAreaTypeCollect(string id, string resourceTypeId, string requiredTechId = null) :
			base(id, typeof(TaskCollect), resourceTypeId, requiredTechId)
		{
			// Both constructors share init, which fills mTreeIndices and mParameters in step, one
			// entry per matching prototype and resource id.
			init(new string[] { resourceTypeId });
		}
		public WorkAreaTypeCollect(string id, string[] resourceTypeIds, string requiredTechId = null) :
			base(id, typeof(TaskCollect), resourceTypeIds, requiredTechId)
		{
			init(resourceTypeIds);
		}

		/// <summary>
		/// A prototype is checked against its primary parameters first; the secondary ones are used
		/// only when the primary ones don't produce the resource, so each pass adds at most one
		/// entry per prototype.
		/// </summary>
		void init(string[] resourceTypeIds)
		{
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			int prototypeCount = terrainManager.getTreePrototypeCount();
			for (int i = 0; i < resourceTypeIds.Length; ++i)
			{
				for (int j = 0; j < prototypeCount; ++j)
				{
					TreePrototypeParameters treeParams = terrainManager.getTreePrototype(j);
					if (producesResource(treeParams.GameplayParameters, resourceTypeIds[i]))
					{
						// The same prototype can be added twice if it matches two resource ids,
						// once for each.
						addIndex(j);
						mParameters.Add(treeParams.GameplayParameters);
					}
					else if (producesResource(treeParams.SecondaryGameplayParameters, resourceTypeIds[i]))
					{
						addIndex(j);
						mParameters.Add(treeParams.SecondaryGameplayParameters);
					}
				}
			}
		}

		void addIndex(int i)
		{
			mTreeIndices.Add(i);
			mExtraTreeIndices.Add(i);
			// The harvested index goes only into mExtraTreeIndices, so a harvested plant keeps the
			// area valid but never becomes a task target.
			int harvestedIndex = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(i).getHarvestedIndex();
			if (harvestedIndex != -1)
			{
				mExtraTreeIndices.Add(harvestedIndex);
			}
		}

		bool producesResource(GameplayParameters gameplayParameters, string resourceTypeId)
		{
			// Only Collection and Harvesting count, and only the first entry of the produced
			// resources is compared; a plant whose wanted resource is listed second is not found.
			if (gameplayParameters.ProductionMode == ProductionMode.Collection ||
				gameplayParameters.ProductionMode == ProductionMode.Harvesting)
			{
				string producedResources = gameplayParameters.ProducedResources;
				if (producedResources.Length > 0)
				{
					EntityAmounts amounts = new EntityAmounts(producedResources);
					if (amounts.getEntry(0).getEntityTypeId() == resourceTypeId)
					{
						return true;
					}
				}
			}
			return false;
		}

		//The passed isn't being used. It would make an assumption that we can check the spawner directly. Instead look for trees in the area.
		public override Task createTask(Vector3 position, float radius, out bool exhausted)
		{
			exhausted = false;
			mValidTreeInstances.Clear();
			int typeCount = mTreeIndices.Count;
			for (int i = 0; i < typeCount; ++i)
			{
				// A prototype is offered only in the season that matches its availability, and
				// only once its collection tech is unlocked when one is set.
				if (mParameters[i].SeasonalAvailability == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())
				{
					bool addIt = true;
					string techId = mParameters[i].CollectionTech;
					if (techId.Length > 0)
					{
						addIt = TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(techId);
					}
					if (addIt)
					{
						mValidTreeInstances.Add(mTreeIndices[i]);
					}
				}
			}
			if (mValidTreeInstances.Count > 0)
			{
				TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
				List<TreeRef> wildPlants = TransientSingleton<TerrainManager>.CurrentInstance.findWildPlantsAndTrees(position, radius, mValidTreeInstances.ToArray());
				if (wildPlants != null)
				{
					EntityComparer comparer = new EntityComparer(position);
					// Nearest to the village first, so villagers work inward-out from home rather
					// than from the click position.
					wildPlants.Sort(new Comparison<TreeRef>(comparer.villageDistance));
					int count = wildPlants.Count;
					TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
					for (int i = 0; i < count; ++i)
					{
						TreeRef treeRef = wildPlants[i];
						// Both checks are needed: a tree can be grown but stripped, or carry
						// resources while still growing.
						if (terrainManager.treeHasResources(treeRef) && terrainManager.treeIsFullyGrown(treeRef))
						{
							//One worker per tree only. This is to simplify how tasks and work orders are aborted on partial success. Without this restriction, 
							//Entities might be able to complete individually viable work, but not complete the workorder once some are aborted.
							if (!taskManager.anyTasksTargeting(new TaskTarget(treeRef)))
							{
								// This returns the parameters of the first entry for this
								// prototype, which decide between collect and harvest.
								GameplayParameters gameplayParameters = findGameplayParameters(wildPlants[i].getTreePrototypeIndex());
								if (gameplayParameters.ProductionMode == ProductionMode.Collection)
								{
									return taskManager.createTerrainTask<TaskCollect>(wildPlants[i]);
								}
								else
								{
									return taskManager.createTerrainTask<TaskHarvest>(wildPlants[i]);
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when the prototype isn't in mTreeIndices; createTask only passes indices it
		/// searched for.
		/// </summary>
		GameplayParameters findGameplayParameters(int prototypeIndex)
		{
			for (int i = 0; i < mTreeIndices.Count; ++i)
			{
				if (mTreeIndices[i] == prototypeIndex)
				{
					return mParameters[i];
				}
			}
			return null;
		}

		public override bool isValidLocation(Vector3 position, float radius)
		{
			// Uses the extended list, so an area whose plants are all harvested still counts as
			// valid even when createTask finds nothing to do.
			List<TreeRef> plants = TransientSingleton<TerrainManager>.CurrentInstance.findWildPlantsAndTrees(position, radius, mExtraTreeIndices.ToArray());
			return plants != null && plants.Count > 0;
		}

		public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
		{
			List<TreeRef> plants = TransientSingleton<TerrainManager>.CurrentInstance.findWildPlantsAndTrees(position, radius, mExtraTreeIndices.ToArray());
			if (plants != null)
			{
				TerrainRef[] terrainRefs = new TerrainRef[plants.Count];
				for (int i = 0; i < plants.Count; ++i)
				{
					terrainRefs[i] = plants[i];
				}
				return terrainRefs;
			}
			return null;
		}
	}
}
