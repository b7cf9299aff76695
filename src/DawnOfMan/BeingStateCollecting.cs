/*
 * Drives a being collecting from a tree. The shared tree-action base times the work using the
 * collection time, while this class keeps the Plant reference and checks that the tree still has
 * resources and the season matches. When the action finishes and those checks still pass, it
 * collects the tree, spawns the produced resources at the being, marks the plant collected and
 * refreshes the GUI; the being then goes idle either way.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateCollecting : BeingStateTreeAction
	{
		private CollectingSaveState mCollectingSaveState = new CollectingSaveState();
		
		public BeingStateCollecting() { mTreeActionSaveState.DerivedState = mCollectingSaveState; }

		public static BeingStateCollecting create(TreeRef treeRef, Plant plant, GameplayParameters gameplayParameters)
		{
			BeingStateCollecting beingState = new BeingStateCollecting();
			beingState.initState(treeRef, plant, gameplayParameters);
			return beingState;
		}
		
		public void initState(TreeRef treeRef, Plant plant, GameplayParameters gameplayParameters)
		{
			mCollectingSaveState.Plant.Value = plant;
			initState(treeRef, GameplayConstants.CollectionTime, gameplayParameters);
		}

		public override void onInit()
		{
			mBeing.setActiveProp(null);
			mBeing.playAnimation(AnimationType.Collecting, WrapMode.Loop);
		}

		public override void tick(float timeStep)
		{
			if (canCollect())
				base.tick(timeStep);
			else
				mBeing.setIdle(AnimationType.Count, 0.0f);
		}

		public override void onTreeActionDone()
		{
			if (canCollect())
			{
				// The plant is marked collected only when collectTree returns a tree and the saved
				// plant still exists.
				TreeRef originalTree = TerrainManager.CurrentInstance.collectTree(mTreeActionSaveState.Tree);
				EntityManager.CurrentInstance.generateEntities(mTreeActionSaveState.ProducedResources, mBeing);
				if (originalTree != null)
				{
					Plant plant = mCollectingSaveState.Plant.Value;
					if (plant != null)
						plant.setCollected(originalTree);
				}
				GameGuiManager.CurrentInstance.requestRefresh(mTreeActionSaveState.Tree);
			}
			mBeing.setIdle(AnimationType.Count, 0.0f);
		}

		private bool canCollect()
		{
			// Both conditions must hold: for example, a tree that still has resources but is out
			// of its season stops the collection.
			return TerrainManager.CurrentInstance.treeHasResources(mTreeActionSaveState.Tree) &&
					mTreeActionSaveState.GameplayParameters.SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId();
		}

		private class CollectingSaveState
		{
			public EntityRef<Plant> Plant = new EntityRef<Plant>();
		}
	}
}
