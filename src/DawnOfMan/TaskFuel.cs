/*
 * Task that brings fuel to a structure. init builds a required-materials list with one unit of
 * each resource type whose fuel content is positive, and the task is done once the structure
 * reports that it is fueled.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using System.Collections.Generic;

	public class TaskFuel : TaskEntity
	{
		public TaskFuel()
		{ }

		public override void init()
		{
			base.init();

			// Each entry is cast to ResourceType; types with zero or negative fuel content are
			// left out of the list.
			List<EntityType> fuels = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
			int size = fuels.Count;
			mEntityAmounts = new EntityAmounts();
			for (int i = 0; i < size; i++)
			{
				ResourceType resourceType = (ResourceType)fuels[i];
				if (resourceType.getFuelContent() > 0)
					mEntityAmounts.add(fuels[i], 1);
			}
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Refuel);
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Refuel);
		}

		public override EntityAmounts getRequiredMaterials()
		{
			return mEntityAmounts;
		}

		public override bool isDone()
		{
			return getStructure().isFueled();
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Fuel;
		}

		private Structure getStructure()
		{
			return (Structure)mEntitySaveState.Entity.Value;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Fuel;
		}

		/// <summary>
		/// This field is assigned only in init, so getRequiredMaterials returns null if it is
		/// called before init.
		/// </summary>
		private EntityAmounts mEntityAmounts;
	}
}
