/*
 * Previews and places a bridge between two picked points. updatePosition only stores the start;
 * updateSecondaryPosition stores the end and rebuilds the preview in refresh. refresh snaps both
 * ends to shallow-water navigation nodes and levels them at water height plus 0.5. It stretches a
 * model between them and tints it red when invalid. place scales the type's costs by length, then
 * creates the bridge and its build task. The material is cloned per preview, so tinting leaves the
 * type's shared material alone, and destroy frees the clone with the model.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class PlacedBridge : PlacedEntity {
		public const int MaxSize = 5;
		private StructureType mBridgeType;
		private Vector3 mStartPosition;
		private Vector3 mEndPosition;
		private GameObject mObject;
		private float mLength;
		public float Stride = 2.0f;
		private Material mMaterial;
		private const float BridgeOffset = 0.5f;
		private const float MaxLength = 40.0f;
		private bool mValid = false;
		
		public PlacedBridge(StructureType bridgeType) {
			mBridgeType = bridgeType;
			// Clones the first renderer material of variant 0; this clone is handed to every
			// rebuilt model and recoloured by validity.
			mMaterial = GameObject.Instantiate<Material>(bridgeType.getModel(0).GetComponentInChildren<Renderer>().sharedMaterial);
		}
		public override void destroy() {
			GameObject.Destroy(mObject);
			GameObject.Destroy(mMaterial);
		}
		public override void updatePosition(Vector3 position) {
			mStartPosition = position;
		}
		public override void updateSecondaryPosition(Vector3 position) {
			mEndPosition = position;
			refresh();
		}
		private void refresh() {
			// A zero vector means the point is not set yet, so nothing is built until both ends
			// have been given.
			if (mStartPosition != new Vector3() && mEndPosition != new Vector3()) {
				GameObject.Destroy(mObject);
				NavigationGraph graph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
				NavigationNode startNode = findBestNode(graph.getNode(mStartPosition));
				NavigationNode endNode = findBestNode(graph.getNode(mEndPosition));
				Vector3 startPosition = startNode.getPosition();
				Vector3 endPosition = endNode.getPosition();
				// Both ends share one height, so the bridge is level at the water surface plus
				// BridgeOffset.
				startPosition.y = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + BridgeOffset;
				endPosition.y = startPosition.y;
				float length = Vector3.Distance(endPosition, startPosition);
				mObject = mBridgeType.createBridgeModel(1.0f, length, mMaterial);
				mObject.name = "Placement" + mObject.name;
				mObject.transform.position = startPosition;
				mObject.transform.forward = (endPosition - startPosition).normalized;
				// Valid only if both chosen nodes are shallow water and the span is under 40
				// units; findBestNode may fall back to a non-water node, which fails here.
				mValid = startNode.hasAnyFlag(NodeFlags.ShallowWater) && endNode.hasAnyFlag(NodeFlags.ShallowWater) && Vector3.Distance(startPosition, endPosition) < MaxLength;
				mMaterial.color = (!mValid) ? Constants.ColorRed : Constants.ColorWhite;
				mLength = length;
			}
		}
		public override bool isValid() {
			return mValid;
		}
		public override void place() {
			// Calculate costs based on size
			EntityAmounts costs = mBridgeType.getCosts().clone();
			// One cost unit per started 3 units of length, plus one: length 10 gives round(3.33) =
			// 3, so size 4 and every cost times 4.
			int size = Mathf.RoundToInt(mLength / 3.0f) + 1;
			for (int i = 0; i < costs.getEntryCount(); i++) {
				EntityAmount amount = costs.getEntry(i);
				amount.setAmount(amount.getAmount() * size);
			}
			Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBridge(mBridgeType, mObject.transform.position, mObject.transform.rotation, costs, mLength);
			TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskBuild>(buildable);
		}
		public override bool isDoublePosition() {
			return true;
		}
		public override bool isModifiable() {
			return false;
		}
		public override string getHint() {
			string minus = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierMinus).getDescription();
			string plus = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierPlus).getDescription();
			string text = StringList.get("bridge_placement_text", minus, plus, GuiConstants.HighlightColor);
			return text;
		}
		/// <summary>
		/// Returns the node if it is active shallow water, else its first linked node that is, else
		/// the original node unchanged.
		/// </summary>
		private NavigationNode findBestNode(NavigationNode node) {
			if (isValidNode(node)) {
				return node;
			}
			else {
				NavigationNode[] links = node.getLinks();
				for (int i = 0; i < links.Length; i++) {
					if (isValidNode(links[i])) {
						return links[i];
					}
				}
				return node;
			}
		}
		private bool isValidNode(NavigationNode node) {
			return node.isActive() && node.hasAnyFlag(NodeFlags.ShallowWater);
		}
	}

}
