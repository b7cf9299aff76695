/*
 * Task that harvests a terrain tree. init raises the marker above the tree, validates the tree's
 * prototype index and chooses the gameplay parameters whose production mode is Harvesting; the
 * harvesting being state then uses those parameters. update keeps the task alive only in the
 * season named by those parameters, and the task is done when the tree is removed.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using System;
	using MeldeMex;

	public class TaskHarvest : TaskTerrain
	{
		private GameplayParameters mParameters;

		public TaskHarvest()
		{ }

		public override void init()
		{
			base.init();

			UnityEngine.Renderer renderer = TerrainManager.CurrentInstance.getTreePrototype(getTree()).Prefab.GetComponentInChildren<UnityEngine.Renderer>();
			// The marker is set once, at twice the renderer's half-height above the task position,
			// and the instance height scale is not applied.
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * renderer.bounds.extents.y * 2.0f;

			int prototypeIndex = getTree().getTreePrototypeIndex();
			// Valid indexes run from 0 to the prototype count minus one; any other value throws,
			// with the index and the tree in the message.
			if (prototypeIndex < 0 || prototypeIndex >= TerrainManager.CurrentInstance.getTreePrototypeCount())
				throw new Exception("Invalid prototype index: " + prototypeIndex + ", for tree: " + getTree());

			TreePrototypeParameters prototype = TerrainManager.CurrentInstance.getTreePrototype(prototypeIndex);
			// The secondary parameters are used when the primary production mode is not
			// Harvesting.
			mParameters = prototype.GameplayParameters.ProductionMode == ProductionMode.Harvesting ? prototype.GameplayParameters : prototype.SecondaryGameplayParameters;
		}

		public override BeingState createState()
		{
			return BeingStateHarvesting.create(getTree(), mParameters);
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Harvesting;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Harvest);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Harvest);
		}

		public override bool isDone()
		{
			return TerrainManager.CurrentInstance.treeIsRemoved(getTree());
		}

		public override string getTargetDescription()
		{
			return TerrainManager.CurrentInstance.getTreePrototype(getTree()).getLocalizedName();
		}

		public override Texture2D getTargetIcon()
		{
			return TerrainManager.CurrentInstance.getTreePrototype(getTree()).getIcon();
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override bool update(float realTime, float gameTime)
		{
			// The base update's result is discarded. The return value depends only on whether the
			// current season id equals SeasonalAvailability, so out of season update reports
			// false.
			base.update(realTime, gameTime);

			return mParameters.SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId();
		}

		public TreeRef getTree()
		{
			return (TreeRef)mTerrainSaveState.TerrainRef;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Harvest;
		}

		public override float getTargetDistance(Human human)
		{
			return GameplayConstants.HarvestDistance;
		}
	}
}
