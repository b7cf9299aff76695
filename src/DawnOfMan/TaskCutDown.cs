/*
 * Defines the task that fells a terrain tree. initState records the tree's original reference, the
 * marker object is kept above the top of the tree, and the work itself is done by a cutting-down
 * being state built from the tree prototype's gameplay parameters. initState must run before init,
 * because updatePosition and createState both read the tree reference that the base initState
 * stores. The task counts as done once the terrain manager reports the tree removed.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class TaskCutDown : TaskTerrain
	{
		private EntityAmounts mProducedEntityAmounts = null;

		private CutDownState mCutDownState = new CutDownState();
		/// <summary>
		/// The cut-down state is attached as the terrain save state's derived state, so it is
		/// stored along with the base task data.
		/// </summary>
		public TaskCutDown() => mTerrainSaveState.DerivedDtate = mCutDownState;

		public override void initState(int id, TerrainRef terrainRef)
		{
			base.initState(id, terrainRef);
			// The original tree is looked up once here and later passed to the being state in
			// createState.
			mCutDownState.OriginalTree = TerrainManager.CurrentInstance.findOriginalTree((TreeRef)terrainRef);
		}

		public override void init()
		{
			base.init();

			updatePosition();
		}

		public override BeingState createState()
		{
			var tree = getTree();
			TreeModel treeModel = TerrainManager.CurrentInstance.getTreeModel(tree.getTreePrototypeIndex());
			TreePrototypeParameters prototype = TerrainManager.CurrentInstance.getTreePrototype(treeModel.getIndex());

			// The primary parameters are used only when their production mode is Cutting.
			// Otherwise the secondary set is taken, so a tree whose primary mode is something else
			// can still be cut.
			GameplayParameters gameplayParameters = prototype.GameplayParameters.ProductionMode == ProductionMode.Cutting ? prototype.GameplayParameters : prototype.SecondaryGameplayParameters;
			return BeingStateCuttingDown.create(tree, mCutDownState.OriginalTree, gameplayParameters);
		}

		public override bool update(float realTime, float gameTime)
		{
			if (!base.update(realTime, gameTime))
				return false;

			updatePosition();
			return true;
		}

		private void updatePosition()
		{
			TreeRef tree = getTree();
			UnityEngine.TreeInstance unityTree = TerrainManager.CurrentInstance.getTreeInstance(tree);
			UnityEngine.Renderer renderer = TerrainManager.CurrentInstance.getTreePrototype(tree).Prefab.GetComponentInChildren<UnityEngine.Renderer>();

			// The marker height is twice the renderer's half-height, which is the prefab's full
			// height, scaled by this instance's heightScale. For example, extents.y 4 and
			// heightScale 1.5 put the marker 12 units above the task position.
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * renderer.bounds.extents.y * 2.0f * unityTree.heightScale;
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Woodcutting;
		}

		public override UnityEngine.Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.CutDown);
		}

		public override UnityEngine.Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.CutDown);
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

		public override float getTargetDistance(Human human)
		{
			return 1.5f;
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		private TreeRef getTree()
		{
			return (TreeRef)mTerrainSaveState.TerrainRef;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.CutTrees;
		}

		public override bool canFinalizeWithTransport()
		{
			return true;
		}

		public override int getPredictedProducedResources(ResourceType resourceType)
		{
			// The produced amounts are built on first query from the primary GameplayParameters
			// and then cached for later calls.
			if (mProducedEntityAmounts == null)
			{
				TreePrototypeParameters parameter = TerrainManager.CurrentInstance.getTreePrototype(getTree());
				mProducedEntityAmounts = new EntityAmounts(parameter.GameplayParameters.ProducedResources);
			}
			return mProducedEntityAmounts.getAmount(resourceType);
		}

		public class CutDownState
		{
			public TreeRef OriginalTree;
		};
	}
}
