/*
 * Presents a terrain detail cell as a temporary, selectable entity named and iconed after its
 * first produced resource. Its context menu offers either gathering or cancelling the task already
 * aimed at it. init must run before use, because it reads the detail prototype for the cell's
 * layer and builds the resource amounts, type and icon from it.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A selectable entity wrapping a terrain detail.
	/// </summary>
	public class DetailEntity : PhysicalEntity
	{
		/// <summary>
		/// A copy of the prototype's produced resources, built in init. Entry 0 supplies the
		/// displayed name and icon.
		/// </summary>
		private EntityAmounts mProducedResourceAmounts;
		private Texture2D mIcon;
		private DetailRef mDetailRef;

		public DetailEntity(DetailRef detailRef)
		{
			mDetailRef = detailRef;
		}

		public override void init()
		{
			// The position is read once from the detail reference when init runs.
			mPhysicalEntitySaveState.Transform	= new SerializableTransform(mDetailRef.getPosition());

			mProducedResourceAmounts = new EntityAmounts();
			// The prototype is looked up by the detail's layer index, so every cell on the same
			// layer shares one resource list.
			mProducedResourceAmounts.add(TerrainManager.CurrentInstance.getDetailPrototype(mDetailRef.getLayerIndex()).ProducedResources);

			setEntityType(new DetailEntityType(mProducedResourceAmounts.getEntry(0).getResourceType().getName()));

			mIcon = mProducedResourceAmounts.getEntry(0).getResourceType().getIcon();
		}

		public override bool isTemporary()
		{
			return true;
		}

		public override bool isSelectable()
		{
			return true;
		}

		public override List<ContextAction> getContextActions()
		{
			// The list always ends up with exactly one action: cancel or gather.
			List<ContextAction> list = new List<ContextAction>(1);

			// Task lookup and the cancel target both go through the wrapped terrain ref.
			if (TaskManager.CurrentInstance.anyTasksTargeting(new TaskTarget(this.getWrappedTerrainEntity())))
			{
				ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, 0);
				action.setTargetTask(TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(this.getWrappedTerrainEntity())));
				list.Add(action);
			}
			else
			{
				// Gathering may be issued directly and needs no tech or attribute.
				list.Add(new ContextAction(ContextActionType.GatherDetail, ContextActionFlags.DirectAllowed));
			}

			return list;
		}

		public override Texture2D getIcon()
		{
			return mIcon;
		}

		public EntityAmounts getProducedResourceAmounts()
		{
			return mProducedResourceAmounts;
		}

		public override float getSelectionRadius()
		{
			// The radius scales with the terrain's detail cell size. For example, a cell size of 2
			// gives 2 × 0.705 = 1.41.
			return TerrainManager.CurrentInstance.getDetailCellSize() * 0.705f;
		}

		public DetailRef getDetailRef()
		{
			return mDetailRef;
		}

		public override TerrainRef getWrappedTerrainEntity()
		{
			return mDetailRef;
		}
	}
}
