/*
 * Task that gathers a terrain detail. init reads the produced resources of the prototype for the
 * detail's layer, and the gathering being state receives that list. The task ends when the terrain
 * manager finds no details left for the reference.
 */
namespace DawnOfMan
{
	using UnityEngine;

	public class TaskGatherDetail : TaskTerrain
	{
		public EntityAmounts mResourcesToGather = null;

		public TaskGatherDetail()
		{ }

		public override void init()
		{
			base.init();

			DetailRef detailRef = (DetailRef)mTerrainSaveState.TerrainRef;
			mResourcesToGather = new EntityAmounts();
			// The target description and icon read entry 0 of this list, so the layer prototype's
			// produced resources must contain at least one entry.
			mResourcesToGather.add(TerrainManager.CurrentInstance.getDetailPrototype(detailRef.getLayerIndex()).ProducedResources);
		}

		public override BeingState createState()
		{
			DetailRef detailRef = (DetailRef)mTerrainSaveState.TerrainRef;
			return BeingStateGatheringDetail.create(detailRef, mResourcesToGather);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			// Any rather than All empty slots are required, so a performer with only some space
			// left can still take the task.
			return RequiredEmptySlots.Any;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Gather);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Gather);
		}

		public override bool isDone()
		{
			return !TerrainManager.CurrentInstance.anyDetails((DetailRef)mTerrainSaveState.TerrainRef);
		}

		public override string getTargetDescription()
		{
			return mResourcesToGather.getEntry(0).getResourceType().getName();
		}

		public override Texture2D getTargetIcon()
		{
			return mResourcesToGather.getEntry(0).getResourceType().getIcon();
		}

		public override bool isChildDoable()
		{
			return true;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.CollectMaterials;
		}
	}
}
