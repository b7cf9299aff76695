/*
 * Represents an order to construct a buildable entity that is read from the task's entity save
 * state. Humans who take the task enter a building state for that buildable. The buildable
 * supplies the construction materials still needed, and the task counts as done once the buildable
 * reports it is built. Cancelling recycles the buildable and then destroys its physical entity.
 * Buildables whose costs include megaliths get a different limit on how many humans can work at
 * once.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskBuild : TaskEntity
	{
		public TaskBuild() : base()
		{ }

		public override void init()
		{
			base.init();
		}

		public override BeingState createState()
		{
			return BeingStateBuilding.create(getBuildable());
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Build);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Build);
		}

		public override EntityAmounts getRequiredMaterials()
		{
			return getBuildable().getPendingConstructionMaterials();
		}

		public override bool isDone()
		{
			return getBuildable().isBuilt();
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Construction;
		}

		/// <summary>
		/// Casts the stored entity to Buildable, so every method that calls this relies on the task
		/// having been created for a Buildable.
		/// </summary>
		private Buildable getBuildable()
		{
			return (Buildable)mEntitySaveState.Entity.Value;
		}

		public override void onCancel()
		{
			Buildable buildable = getBuildable();
			buildable.recycle();
			TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(buildable);
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Build;
		}

		public override TaskIndicator getTaskIndicator()
		{
			return TaskIndicator.None;
		}

		/// <summary>
		/// A megalith build with materials still pending is capped by the scarcest of very heavy
		/// transports, pending megaliths and at most three sites, times the rolling megalith's
		/// attachments. For example, 2 transports, 5 megaliths and 4 attachments give Min(2, 5, 3)
		/// * 4 = 8 performers.
		/// </summary>
		public override int getMaxPerformers()
		{
			BuildableType buildableType = getBuildable().getBuildableType();
			if (buildableType.getCosts().contains(TransientSingleton<EntityTypeConstants>.CurrentInstance.getMegalithType()))
			{
				EntityAmounts materials = getBuildable().getPendingConstructionMaterials();
				// Once no construction materials are pending, the buildable type's own builder
				// limit applies instead.
				if (materials != null && materials.calculateTotalCount() > 0)
				{
					int attachmentCount = TransientSingleton<EntityTypeConstants>.CurrentInstance.getRollingMegalithType().getMaxAttachments();
					int transports = TransientSingleton<EntityManager>.CurrentInstance.countEntitiesWithFlags<Transport>(EntityFlags.VeryHeavy);
					int megaliths = materials.getAmount(TransientSingleton<EntityTypeConstants>.CurrentInstance.getMegalithType());
					int sites = 3;
					return Mathf.Min(transports, megaliths, sites) * attachmentCount;
				}
			}
			return buildableType.getMaxBuilders();
		}

		public override bool isJoinable()
		{
			return true;
		}

		public override bool canDoHungry()
		{
			return false;
		}
	}
}
