/*
 * Presents a terrain tree as a temporary, selectable entity. Its context menu is built from the
 * tree prototype's primary and secondary gameplay parameters, or is a single cancel action when a
 * task already targets the tree. getContextAction turns one parameter set into at most one action,
 * chosen by its production mode. The icon, selection radius and resource state are read live from
 * the terrain manager and the tree reference.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A selectable entity wrapping a terrain tree.
	/// </summary>
	public class TreeEntity : PhysicalEntity
	{
		private TreeRef mTreeRef;

		public TreeEntity(TreeRef treeRef)
		{
			mTreeRef = treeRef;

			// Throwing here means init, the menu and the getters never run on a missing tree
			// reference.
			if (mTreeRef == null)
			{
				throw new System.Exception("Invalid tree ref in tree entity");
			}
		}

		public override void init()
		{
			mPhysicalEntitySaveState.Transform	= new SerializableTransform(mTreeRef.getPosition());

			setEntityType(new TreeEntityType(mTreeRef));
		}

		public override void destroy()
		{
			base.destroy();

			mTreeRef = null;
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
				// The primary and secondary parameter sets are handled alike, so a tree can show
				// zero, one or two actions.
				TreePrototypeParameters treePrototype = TerrainManager.CurrentInstance.getTreePrototype(mTreeRef);

				// Add the primary gameplayParameters action.
				ContextAction contextAction = getContextAction(treePrototype.GameplayParameters);
				if (contextAction != null)
				{
					list.Add(contextAction);
				}

				// Add the secondary shulet/bush/fruits gameplayParameters action.
				ContextAction secondaryContextAction = getContextAction(treePrototype.SecondaryGameplayParameters);
				if (secondaryContextAction != null)
				{
					list.Add(secondaryContextAction);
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

		/// <summary>
		/// Returns null when the parameter set produces nothing or its mode matches no branch.
		/// Branches later in the method overwrite earlier ones, but each depends on the single
		/// ProductionMode value, so at most one applies.
		/// </summary>
		public ContextAction getContextAction(GameplayParameters gameplayParameters)
		{
			// There is nothing to collect here...									
			if (gameplayParameters.ProducedResources.Length > 0)
			{
				TechType tech = null;
				string season =  gameplayParameters.SeasonalAvailability;
				ContextAction contextAction = null;
				// An empty CollectionTech leaves tech null, and that null is passed as the
				// required tech.
				if (gameplayParameters.CollectionTech.Length > 0) 
				{
					tech = EntityTypeManager.CurrentInstance.findById<TechType>(gameplayParameters.CollectionTech);
				}

				if (gameplayParameters.ProductionMode == ProductionMode.Cutting) 
				{
					contextAction =  new ContextAction(ContextActionType.CutDown, ContextActionFlags.DirectAllowed);
					contextAction.setRequiredAttributes(ResourceAttribute.Woodcutting, ResourceAttribute.Count);
					contextAction.setRequiredTech(tech);

				} 

				// Harvesting also needs the terrain manager to report resources left on this tree,
				// so a depleted harvest tree yields no action.
				if(isHarvestable(gameplayParameters))
				{
					contextAction = new ContextAction(ContextActionType.Harvest, ContextActionFlags.DirectAllowed);
					contextAction.setRequiredAttributes(ResourceAttribute.Harvesting, ResourceAttribute.Count);
					contextAction.setRequiredTech(tech);
					// The seasonal availability text is attached as the required season.
					if(season.Length >= 0)
						contextAction.setRequiredSeason(season);
				}

				if(gameplayParameters.ProductionMode == ProductionMode.Collection)
				{
					EntityAmounts amounts = new EntityAmounts(gameplayParameters.ProducedResources);
					ResourceType resourceType = null;
					// The collect target type is set only when the tree produces exactly one
					// resource. With several, it stays null.
					if(amounts.getEntryCount() == 1)
					{
						resourceType = amounts.getEntry(0).getResourceType(); 
					}

					contextAction = new ContextAction(ContextActionType.Collect, ContextActionFlags.PerformAnimation|(ContextActionFlags)0x50);
					contextAction.setTargetEntityType(resourceType);
					contextAction.setRequiredTech(tech);
					if(season.Length >= 0)
						contextAction.setRequiredSeason(season);
				}

				return contextAction;
			}

			return null;
		}

		public bool isHarvestable(GameplayParameters gameplayParameters)
		{
			return gameplayParameters.ProductionMode == ProductionMode.Harvesting && 
					TerrainManager.CurrentInstance.treeHasResources(mTreeRef);
		}

		public TreeRef getTreeRef()
		{
			return mTreeRef;
		}

		public override Texture2D getIcon()
		{
			return TerrainManager.CurrentInstance.getTreePrototype(mTreeRef).getIcon();
		}

		public override TerrainRef getWrappedTerrainEntity()
		{
			return mTreeRef;
		}

		public override float getSelectionRadius()
		{
			// The selection size comes from the tree reference itself rather than a fixed cell
			// size.
			return mTreeRef.getSelectionRadius();
		}
	}
}
