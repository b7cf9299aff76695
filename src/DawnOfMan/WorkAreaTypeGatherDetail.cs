using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	///Finds a significant number of touchable details.
	/// </summary>
	public class WorkAreaTypeGatherDetail : WorkAreaType
	{
		/// <summary>
		/// An area needs at least this many details to be valid, although a task can still be made
		/// for a single one.
		/// </summary>
		private const int MinDetails = 5;
		private int mDetailIndex = -1;

		public WorkAreaTypeGatherDetail(string id, string resourceTypeId) :
			base(id, typeof(TaskGatherDetail), resourceTypeId, null)
		{
			// Only the first detail layer whose first produced resource matches is used; any later
			// matching layer is ignored.
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			int detailCount = terrainManager.getDetailPrototypeCount();
			for (int i = 0; i < detailCount; ++i)
			{
				string producedResources = terrainManager.getDetailPrototype(i).ProducedResources;
				if (producedResources.Length > 0)
				{
					EntityAmounts amounts = new EntityAmounts(producedResources);
					if (amounts.getEntry(0).getEntityTypeId() == resourceTypeId)
					{
						mDetailIndex = i;
						break;
					}
				}
			}
			if (mDetailIndex == -1)
			{
				// A missing layer fails at construction rather than leaving mDetailIndex at -1 for
				// later searches.
				throw new GameException("Could not find detail layer that produces resource: " + resourceTypeId);
			}
		}

		public override Task createTask(Vector3 position, float radius, out bool exhausted)
		{
			exhausted = false;
			List<DetailRef> detailRefs = TransientSingleton<TerrainManager>.CurrentInstance.findDetails(position, radius, mDetailIndex);
			if (detailRefs != null)
			{
				EntityComparer comparer = new EntityComparer(position);
				// Nearest to the village first.
				detailRefs.Sort(new Comparison<DetailRef>(comparer.villageDistance));

				TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
				int count = detailRefs.Count;
				for (int i = 0; i < count; ++i)
				{
					//One worker per detail only. This is to simplify how tasks and work orders are aborted on partial success. Without this restriction, 
					//Entities might be able to complete individually viable work, but not complete the workorder once some are aborted.
					if (!taskManager.anyTasksTargeting(new TaskTarget(detailRefs[i])))
					{
						return taskManager.createTerrainTask<TaskGatherDetail>(detailRefs[i]);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A gather task on another detail layer does not belong to this area, even though the task
		/// type matches.
		/// </summary>
		public override bool isGeneratedTask(Task task)
		{
			//For the case where an entity is commanded to do this task on a detail specifically, we want to verify that said command matches our detail.
			//Otherwise we still wind up constructing our tasks.
			TaskGatherDetail taskGatherDetail = task as TaskGatherDetail;
			if (taskGatherDetail != null)
			{
				DetailRef detailRef = taskGatherDetail.getTerrainRef() as DetailRef;
				if (detailRef != null)
				{
					return detailRef.getLayerIndex() == mDetailIndex;
				}
			}
			return false;
		}

		public override bool isValidLocation(Vector3 position, float radius)
		{
			List<DetailRef> detailRefs = TransientSingleton<TerrainManager>.CurrentInstance.findDetails(position, radius, mDetailIndex);
			// Fewer than MinDetails, for example 4 details in range, makes the location invalid.
			return detailRefs != null && detailRefs.Count >= MinDetails;
		}

		public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
		{
			return convertToTerrainRefs(TransientSingleton<TerrainManager>.CurrentInstance.findDetails(position, radius, mDetailIndex));
		}
	}
}
