/*
 * Presents a terrain bank as a temporary, selectable entity whose context menu offers the
 * water-side jobs or cancels a job already aimed at it. init places the entity at the bank's
 * position and gives it a type named by the localized "bank" string. That must happen before the
 * entity is used, since its transform and type come only from there.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A selectable entity wrapping a terrain bank.
	/// </summary>
	public class BankEntity : PhysicalEntity
	{
		private BankRef mBankRef;

		public BankEntity(BankRef bankRef)
		{
			mBankRef = bankRef;
		}

		public override void init()
		{
			// The position is read once here, and the transform does not follow later changes to
			// the bank.
			mPhysicalEntitySaveState.Transform	= new SerializableTransform(mBankRef.getBank().getPosition());

			setEntityType(new BankEntityType(MeldeMex.StringList.get("bank")));
		}

		public override void destroy()
		{
			base.destroy();

			mBankRef = null;
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Bank);
		}

		public override bool isTemporary()
		{
			return true;
		}

		public override bool isSelectable()
		{
			return true;
		}

		/// <summary>
		/// Either every gather action is shown or only the cancel action, never a mix of the two.
		/// </summary>
		public override List<ContextAction> getContextActions()
		{
			List<ContextAction> list = new List<ContextAction>(8);

			if (!TaskManager.CurrentInstance.anyTasksTargeting(this))
			{
				// Fishing needs a worker with the Fishing attribute and may be done directly.
				ContextAction firstAction = new ContextAction(ContextActionType.Fish, ContextActionFlags.PerformAnimation|ContextActionFlags.DirectAllowed);
				firstAction.setRequiredAttributes(ResourceAttribute.Fishing, ResourceAttribute.Count);
				list.Add(firstAction);

				// Water extraction becomes available only once the pottery tech is known.
				ContextAction clayAction = new ContextAction(ContextActionType.ExtractWater, 0);
				clayAction.setRequiredTech(EntityTypeConstants.CurrentInstance.getPotteryType());
				list.Add(clayAction);

				// Mud extraction needs thatching and the RequiresMud flag.
				ContextAction mudAction = new ContextAction(ContextActionType.ExtractMud, ContextActionFlags.RequiresMud);
				mudAction.setRequiredTech(EntityTypeConstants.CurrentInstance.getThatchingType());
				list.Add(mudAction);
			}
			else
			{
				ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, 0);
				// The cancel action carries the task currently targeting this bank, so choosing it
				// removes that task.
				action.setTargetTask(TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
				list.Add(action);
			}

			return list;
		}

		public BankRef getBankRef()
		{
			return mBankRef;
		}

		public override TerrainRef getWrappedTerrainEntity()
		{
			return mBankRef;
		}
	}
}
