/*
 * Task that gathers from a minable terrain prop. init caches the prop's resource type, which the
 * being state, description and icon then use. The task ends when the prop's amount reaches zero or
 * the first performer has no free resource slot.
 */
namespace DawnOfMan
{
	using UnityEngine;

	public class TaskGatherProp : TaskTerrain
	{
		private ResourceType mResourceType;

		public TaskGatherProp()
		{ }

		public override void init()
		{
			base.init();

			// The type is read once here; later queries use this cached value instead of going
			// back to the minable.
			mResourceType = getMinable().getResourceType();
		}

		public override BeingState createState()
		{
			return BeingStateGatheringProp.create((MinableRef)mTerrainSaveState.TerrainRef, mResourceType);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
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
			// Either condition alone ends the task, so a performer who is full stops even while
			// the prop still holds resources.
			return getMinable().getAmount() == 0 || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
		}

		private Minable getMinable()
		{
			return ((MinableRef)mTerrainSaveState.TerrainRef).getMinable();
		}

		public override string getTargetDescription()
		{
			return mResourceType.getName();
		}

		public override Texture2D getTargetIcon()
		{
			return mResourceType.getIcon();
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.CollectMaterials;
		}
	}
}
