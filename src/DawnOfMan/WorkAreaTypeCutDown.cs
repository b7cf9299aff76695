using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	///Finds trees that have reached at least the minimum height and are not hidden.
	/// </summary>
	public class WorkAreaTypeCutDown : WorkAreaType
	{
		public WorkAreaTypeCutDown(string id) :
			base(id, typeof(TaskCutDown), new string[] { "log" }, "composite_tools")
		{
		}

		//The passed isn't being used. It would make an assumption that we can check the spawner directly. Instead look for trees in the area.
		public override Task createTask(Vector3 position, float radius, out bool exhausted)
		{
			// Never reports exhaustion, so the work area keeps looking for trees.
			exhausted = false;
			List<TreeRef> trees = TransientSingleton<TerrainManager>.CurrentInstance.findCuttableTrees(position, radius);

			if (trees != null)
			{
				EntityComparer comparer = new EntityComparer(position);
				// Nearest to the village first, so cutting starts close to home.
				trees.Sort(new Comparison<TreeRef>(comparer.villageDistance));

				TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
				for (int i = 0; i < trees.Count; ++i)
				{
					//One worker per tree only. This is to simplify how tasks and work orders are aborted on partial success. Without this restriction, 
					//Entities might be able to complete individually viable work, but not complete the workorder once some are aborted.
					if (!taskManager.anyTasksTargeting(new TaskTarget(trees[i])))
					{
						// Returns the first untargeted tree; null when every tree in range already
						// has a worker.
						return taskManager.createTerrainTask<TaskCutDown>(trees[i]);
					}
				}
			}
			return null;
		}

		public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
		{
			return convertToTerrainRefs(TransientSingleton<TerrainManager>.CurrentInstance.findCuttableTrees(position, radius));
		}

		public override bool isValidLocation(Vector3 position, float radius)
		{
			List<TreeRef> trees = TransientSingleton<TerrainManager>.CurrentInstance.findCuttableTrees(position, radius);
			return trees != null && trees.Count > 0;
		}
	}
}
