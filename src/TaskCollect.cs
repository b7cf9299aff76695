/*
 * Sends humans to gather resources from a terrain tree, optionally tied to a plant entity. The
 * constructor links the collect save state into the terrain save state. init places the sign above
 * the tree and chooses which gameplay parameters describe collection. createState needs those
 * parameters, so init must run before it. update keeps the task alive only while the tree still
 * exists, still has resources, and its parameters match the current season.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskCollect : TaskTerrain
	{
		/// <summary>
		/// Parameters picked in init and passed to the collecting state; they also set the season
		/// check in update.
		/// </summary>
		private GameplayParameters mParameters;

		private TaskCollect.CollectSaveState mCollectSaveState = new TaskCollect.CollectSaveState();

		public TaskCollect()
		{
			// Storing the collect state inside the terrain save state means the plant reference is
			// saved along with it.
			mTerrainSaveState.DerivedDtate = mCollectSaveState;
		}

		override public void init()
		{
			base.init();
			TreePrototypeParameters prototypeParameters = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree());
			Renderer renderer = prototypeParameters.Prefab.GetComponentInChildren<Renderer>();
			// extents.y is half the height of the renderer bounds, so multiplying by 2 lifts the
			// sign by the full height of the tree model.
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * renderer.bounds.extents.y * 2.0f;
			TreeModel treeModel = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(getTree().getTreePrototypeIndex());
			TreePrototypeParameters protoParams = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(treeModel.getIndex());
			// When the primary parameters have a production mode other than Collection, the
			// secondary parameters describe collection.
			mParameters = (protoParams.GameplayParameters.ProductionMode != ProductionMode.Collection) ? protoParams.SecondaryGameplayParameters : protoParams.GameplayParameters;
		}

		public override BeingState createState()
		{
			return BeingStateCollecting.create(getTree(), mCollectSaveState.Plant.Value, mParameters);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.Any;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Collect);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Collect);
		}

		/// <summary>
		/// The same removed-or-empty test that update uses to drop the task.
		/// </summary>
		public override bool isDone()
		{
			TreeRef tree = getTree();
			return TransientSingleton<TerrainManager>.CurrentInstance.treeIsRemoved(tree) || !TransientSingleton<TerrainManager>.CurrentInstance.treeHasResources(tree);
		}

		public override string getTargetDescription()
		{
			return TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree()).getLocalizedName();
		}

		public override Texture2D getTargetIcon()
		{
			return TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree()).getIcon();
		}

		override public bool update(float realTime, float gameTime)
		{
			if (!base.update(realTime, gameTime))
			{
				return false;
			}

			TreeRef tree = getTree();
			if (TransientSingleton<TerrainManager>.CurrentInstance.treeIsRemoved(tree) || !TransientSingleton<TerrainManager>.CurrentInstance.treeHasResources(tree))
			{
				return false;
			}
			// The task is kept only in the season the parameters name as available.
			return mParameters.SeasonalAvailability == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId();
		}

		private TreeRef getTree()
		{
			return (TreeRef)mTerrainSaveState.TerrainRef;
		}

		class CollectSaveState
		{
			public EntityRef<Plant> Plant = new EntityRef<Plant>();
		}

		public override bool isChildDoable()
		{
			return true;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.CollectFood;
		}

		public override float getTargetDistance(Human human)
		{
			return GameplayConstants.CollectionDistance;
		}

		/// <summary>
		/// The plant stored here is the one passed to the collecting state in createState.
		/// </summary>
		public void setPlant(Plant plant)
		{
			mCollectSaveState.Plant.Value = plant;
		}
	}
}
