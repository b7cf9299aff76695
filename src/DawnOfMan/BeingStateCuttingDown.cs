/*
 * Chops down a tree and animates its fall. The tree-action base counts up to the cutting-down
 * time, using a speed factor taken from the woodcutting tool. onTreeActionDone spawns a tree
 * model, removes the terrain tree with a regrowth cooldown, deselects it and wears the axe. update
 * tips that model over FallTime seconds, then spawns the produced resources at the human, destroys
 * the model and goes idle with the loading animation. If the state ends while the model still
 * exists, end drops the resources at the model's position and destroy removes it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateCuttingDown : BeingStateTreeAction
	{
		/// <summary>
		/// A scene object that is not part of the save data; onInit rebuilds it when the saved
		/// action time shows the chopping is complete.
		/// </summary>
		private GameObject mFallingTree;
		private const float FallTime = 8.0f;
		private CuttingDownSaveState mCuttingDownSaveState = new CuttingDownSaveState();
		
		public BeingStateCuttingDown() { mTreeActionSaveState.DerivedState = mCuttingDownSaveState; }

		public static BeingStateCuttingDown create(TreeRef tree, TreeRef originalTree, GameplayParameters gameplayParameters)
		{
			BeingStateCuttingDown beingState = new BeingStateCuttingDown();
			beingState.initState(tree, originalTree, gameplayParameters);
			return beingState;
		}
		
		public void initState(TreeRef tree, TreeRef originalTree, GameplayParameters gameplayParameters)
		{
			initState(tree, GameplayConstants.CuttingDownTime, gameplayParameters);
			mCuttingDownSaveState.FallProgress = 0.0f;
			mCuttingDownSaveState.OriginalTree = originalTree;
		}

		public override void onInit()
		{
			base.onInit();
			
			Human human = (Human)mBeing;
			// A saved time at or past the cutting time means the tree was already felled, so the
			// falling model is recreated from the tree prototype instead of resuming the chopping
			// animation.
			if (mTreeActionSaveState.Time >= GameplayConstants.CuttingDownTime)
			{
				TerrainManager terrainManager = TerrainManager.CurrentInstance;
           		mFallingTree = GameObject.Instantiate(terrainManager.getTreePrototype(mTreeActionSaveState.Tree).Prefab);
				mFallingTree.transform.position = mTreeActionSaveState.Tree.getPosition();
			}
			else
			{
				human.playAnimation(AnimationType.CuttingDown, WrapMode.Loop, AudioList<AudioListGame>.Instance.CuttingDown);
				human.setActiveProp(mBeing.findToolType(ResourceAttribute.Woodcutting));
			}
		}

		public override void onFirstInit()
		{
			Human human = (Human)mBeing;
			// Read once on first entry and stored in save data, so later inits keep the same speed
			// factor.
			mTreeActionSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Woodcutting);
		}

		public override void end()
		{
			if (mFallingTree != null)
				EntityManager.CurrentInstance.generateEntities(mTreeActionSaveState.ProducedResources, mFallingTree.transform.position);
		}

		public override void destroy()
		{
			if (mFallingTree != null)
			{
				GameObject.Destroy(mFallingTree);
				mFallingTree = null;
			}
		}

		public override void onTreeActionDone()
		{
			GameObject fallenTreeModel = TerrainManager.CurrentInstance.getTreeModel(mTreeActionSaveState.Tree.getTreePrototypeIndex()).getModel();
			mBeing.playAnimation(AnimationType.Idle, WrapMode.Loop);
			
			mFallingTree = GameObject.Instantiate(fallenTreeModel);
			mFallingTree.transform.position = mTreeActionSaveState.Tree.getPosition();
			mFallingTree.name = "Falling Tree";
			mFallingTree.SetActive(true);
			SfxPlayer.Instance.play3D(AudioList<AudioListGame>.Instance.TreeFalling, mFallingTree.transform.position);

			mBeing.playAnimation(AnimationType.Idle, WrapMode.Loop);
			
			TerrainManager.CurrentInstance.cutDownTree(mTreeActionSaveState.Tree, GameplayConstants.TreeRegrowthCooldown);
			Selection.CurrentInstance.deselect(mTreeActionSaveState.Tree);
			
			Resource axe = mBeing.findTool(ResourceAttribute.Woodcutting);
			if (axe != null)
				axe.onUsage(GameplayConstants.WoodcuttingToolDecay);
		}

		public override void update(float timeStep)
		{
			Human human = (Human)mBeing;

			if (mFallingTree != null)
			{
				mCuttingDownSaveState.FallProgress += timeStep / FallTime;
				Vector3 rotation = mFallingTree.transform.rotation.eulerAngles;
				// The fall curve is p² + 0.2p, clamped to 1. For example, p = 0.5 gives 0.35,
				// which is 31.5 degrees of tilt, and the tree lies flat from about p = 0.905. Yaw
				// is kept and roll is zeroed.
				float fallFactor = mCuttingDownSaveState.FallProgress * mCuttingDownSaveState.FallProgress;
				fallFactor += mCuttingDownSaveState.FallProgress * 0.2f;
				fallFactor = Mathf.Min(fallFactor, 1.0f);
				mFallingTree.transform.rotation = Quaternion.Euler(fallFactor * 90.0f, rotation.y, 0.0f);

				// Progress passes 1 after FallTime, 8 seconds of updates, and only then are
				// resources spawned and the model removed.
				if (mCuttingDownSaveState.FallProgress > 1.0f)
				{
					EntityManager.CurrentInstance.generateEntities(mTreeActionSaveState.ProducedResources, human);
					human.setAutoResourceProp();

					GameObject.Destroy(mFallingTree);
					mFallingTree = null;
					
					mBeing.setIdle(AnimationType.Loading, 0.0f);
				}
			}
		}

		public override string getTargetDescription()
		{
			return MeldeMex.StringList.get(TerrainManager.CurrentInstance.getTreePrototype(mTreeActionSaveState.Tree).Name);
		}

		public override void tick(float timeStep)
		{
			bool canCut = true;

			if (!mTreeActionSaveState.ActionDone)
			{
				// If the target tree was removed before the chopping finished, the state switches
				// once to the original tree; with no original left, the being goes idle.
				if (TerrainManager.CurrentInstance.treeIsRemoved(mTreeActionSaveState.Tree))
				{
					if (mCuttingDownSaveState.OriginalTree != null)
					{
						mTreeActionSaveState.Tree = mCuttingDownSaveState.OriginalTree;
						mCuttingDownSaveState.OriginalTree = null;
					}
					else
					{
						canCut = false;
					}
				}
			}
			
			if (canCut)
				base.tick(timeStep);
			else
				mBeing.setIdle(AnimationType.Count, 0.0f);
		}

		private class CuttingDownSaveState
		{
			public float FallProgress = 0.0f;
			public TreeRef OriginalTree;
		}
	}
}
