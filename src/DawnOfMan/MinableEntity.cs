/*
 * Presents a minable deposit as a temporary, selectable entity whose context menu starts or
 * cancels extraction. init copies the deposit's position, resource type and tech, and picks the
 * selection look from the Selection3d flag. Each time the menu is built it rereads the deposit's
 * remaining amount and its action name. destroy detaches the borrowed game object before the base
 * teardown.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A selectable entity wrapping a minable deposit.
	/// </summary>
	public class MinableEntity : PhysicalEntity
	{
		private TechType mTech;
		private ResourceType mResourceType;
		private MinableRef mMinableRef;

		public MinableEntity(MinableRef minableRef)
		{
			mMinableRef = minableRef;
		}

		public override void init()
		{
			Minable minable = mMinableRef.getMinable();

			mPhysicalEntitySaveState.Transform	= new SerializableTransform(minable.getGameObject().transform.position);
			mResourceType = minable.getResourceType();
			mTech = minable.getTechType();

			// For Selection3d deposits, the deposit's own game object becomes this entity's object
			// and is outlined with the metallic selection material. Other deposits get a type with
			// no material.
			if (minable.hasAnyFlag(MinableFlags.Selection3d))
			{
				mObject = minable.getGameObject();
				setEntityType(new MinableEntityType(mResourceType.getName(), mResourceType.getId(), GlobalResources.getMaterial(GlobalMaterial.SelectionMetallic)));
			}
			else
			{
				setEntityType(new MinableEntityType(mResourceType.getName(), mResourceType.getId(), null));
			}
		}

		public override Texture2D getIcon()
		{
			return mResourceType.getIcon();
		}

		/// <summary>
		/// The resource icon is treated as a colour icon.
		/// </summary>
		public override bool hasColorIcon()
		{
			return true;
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
			List<ContextAction> list = new List<ContextAction>();

			if (!TaskManager.CurrentInstance.anyTasksTargeting(this))
			{
				// An exhausted deposit, with amount 0 or less, offers no action at all, so the
				// list comes back empty.
				if (mMinableRef.getMinable().getAmount() > 0)
				{
					// The deposit names its action as text, which must match a ContextActionType
					// member exactly. Otherwise Enum.Parse throws.
					ContextActionType contextAction = (ContextActionType)System.Enum.Parse(typeof(ContextActionType), mMinableRef.getMinable().getContextAction());

					ContextAction action = new ContextAction(contextAction, ContextActionFlags.RequiresUse|ContextActionFlags.PerformAnimation);

					// Only the Mine action also requires a worker with the Mining attribute, while
					// every parsed action requires the deposit's tech.
					if (contextAction == ContextActionType.Mine)
					{
						action.setRequiredAttributes(ResourceAttribute.Mining, ResourceAttribute.Count);
					}

					action.setRequiredTech(mTech);

					list.Add(action);
				}
			}
			else
			{
				ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, 0);
				action.setTargetTask(TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(this)));
				list.Add(action);
			}

			return list;
		}

		public MinableRef getMinableRef()
		{
			return mMinableRef;
		}

		public override TerrainRef getWrappedTerrainEntity()
		{
			return mMinableRef;
		}

		public override void destroy()
		{
			// mObject is cleared before base.destroy runs, so the base teardown no longer sees the
			// deposit's game object that init assigned.
			mObject = null;
			base.destroy();
		}
	}
}
