/*
 * Creates gathering or mining tasks on terrain minables that yield any target resource. createTask
 * walks the resource types in order, skips any already at its limit, sorts that type's minables by
 * village distance and returns a task for the first one whose unlocking tech is known and that no
 * task targets; "Mine" minables also need at least one entity of the composite_tools tech type.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Attempts to collect the target resource type from the world via any means, simultaneously working to unlock new sources, if the appropriate tech is unlocked.
	/// </summary>
	public class WorkAreaTypeObtain : WorkAreaType
	{
		private TechType mCompositeToolsTech;

		/// <summary>
		/// The single-resource form pairs TaskGatherProp with TaskMine, while the array form pairs
		/// TaskMine with TaskMineUnderground.
		/// </summary>
		public WorkAreaTypeObtain(string id, string resourceTypeId, string requiredTechId = null) :
			base(id, new System.Type[] { typeof(TaskGatherProp), typeof(TaskMine) }, resourceTypeId, requiredTechId)
		{
			mCompositeToolsTech = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>("composite_tools");
		}

		public WorkAreaTypeObtain(string id, string[] resourceTypeIds, string requiredTechId = null) :
			base(id, new System.Type[] { typeof(TaskMine), typeof(TaskMineUnderground) }, resourceTypeIds, requiredTechId)
		{
			mCompositeToolsTech = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>("composite_tools");
		}

		public override Task createTask(Vector3 position, float radius, out bool exhausted)
		{
			// Starts true and turns false once any minable is seen for a resource still below its
			// limit, even one that is locked, targeted or needs tools; so true means nothing here
			// serves any resource that still has room.
			exhausted = true;
			bool haveTools = TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(mCompositeToolsTech) > 0;

			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
			for (int i = 0; i < mTargetResourceTypes.Length; ++i)
			{
				ResourceType resourceType = mTargetResourceTypes[i].Value;
				if (TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(resourceType) > 0)
				{
					var minables = TransientSingleton<TerrainManager>.CurrentInstance.findMinables(position, radius, resourceType.getId());
					if (minables != null)
					{
						EntityComparer comparer = new EntityComparer(position);
						minables.Sort(new System.Comparison<MinableRef>(comparer.villageDistance));
						int count = minables.Count;
						for (int j = 0; j < count; ++j)
						{
							exhausted = false;
							var mineRef = minables[j];
							TechType unlockTech = mineRef.getMinable().getTechType();
							if (unlockTech == null || TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(unlockTech))
							{
								if (!taskManager.anyTasksTargeting(new TaskTarget(mineRef)))
								{
									if (mineRef.getMinable().getContextAction() == "Mine")
									{
										// Without tools a "Mine" minable is passed over and the
										// loop moves on to the next nearest one instead of
										// returning.
										if (haveTools)
										{
											return taskManager.createTerrainTask<TaskMine>(mineRef);
										}
									}
									else
									{
										return taskManager.createTerrainTask<TaskGatherProp>(mineRef);
									}
								}
							}
						}
					}
				}
			}
			return null;
		}

		public override bool isValidLocation(Vector3 position, float radius)
		{
			// Unlike createTask, this ignores limits, techs and tools: any minable of any target
			// resource makes the location valid.
			for (int i = 0; i < mTargetResourceTypes.Length; ++i)
			{
				ResourceType resourceType = mTargetResourceTypes[i].Value;
				var minables = TransientSingleton<TerrainManager>.CurrentInstance.findMinables(position, radius, resourceType.getId());
				if (minables != null && minables.Count > 0)
				{
					return true;
				}
			}
			return false;
		}

		public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
		{
			// Only the first target resource type is reported here, even when the constructor was
			// given several.
			ResourceType resourceType = mTargetResourceTypes[0].Value;
			var minables = TransientSingleton<TerrainManager>.CurrentInstance.findMinables(position, radius, resourceType.getId());
			if (minables == null)
			{
				return null;
			}

			TerrainRef[] terrainRefs = new TerrainRef[minables.Count];
			for (int j = 0; j < minables.Count; ++j)
			{
				var mineRef = minables[j];
				terrainRefs[j] = mineRef;
			}

			return terrainRefs;
		}
	}
}
