/*
 * Previews a structure or transport before it is placed. A root object holds the chosen variant as
 * a child, with per-renderer material instances for tinting and arrow markers on door anchors.
 * Whenever the nearest navigation node changes, updateBuildableValidity offsets the spot, drops it
 * onto the terrain and runs one of three checks: mine, water placement or ordinary ground. A mine
 * check may switch the variant and hide a deposit. modify rotates in steps of the type's angle,
 * place creates a Structure or Transport with a build task, and destroy shows any hidden deposit
 * again.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class PlacedBuildable : PlacedEntity {
		private BuildableType mBuildableType;
		private GameObject mObject;
		private GameObject mChildObject;
		/// <summary>
		/// Terrain hit point from the last validation; gate rotation snaps the root back to it.
		/// </summary>
		private Vector3 mOriginalPosition;
		/// <summary>
		/// Deposit hidden under a mine preview; it must be shown again before the next check and in
		/// destroy.
		/// </summary>
		private GameObject mDeposit;
		/// <summary>
		/// One slot per door anchor; a slot is null when its anchor was merged into the previous
		/// arrow.
		/// </summary>
		private GameObject[] mDoorArrowModels;
		private Material[] mMaterials;
		private bool mValid = false;
		/// <summary>
		/// Starts at the zero vector, so the first updatePosition on any other node triggers
		/// validation.
		/// </summary>
		private Vector3 mNodePosition;
		private int mVariant;

		public PlacedBuildable(BuildableType buildableType) {
			mBuildableType = buildableType;
			mObject = new GameObject();
			mObject.name = "Placement" + Util.lowerCaseToCamelCase(buildableType.getId());
			initVariant();
		}
		private void initVariant() {
			mVariant = 0;
			if (mBuildableType is StructureType) {
				// Structures get a random variant index from the type's variant count; other
				// buildables always use variant 0.
				mVariant = Singleton<RandomGenerator>.Instance.range(0, (mBuildableType as StructureType).getVariantCount());
			}
			// Only the child model changes here; validity is not refreshed until the next position
			// change or an explicit update.
			setChildModel(GameObject.Instantiate<GameObject>(mBuildableType.getModel(mVariant)));
		}
		public override void resetVariant() {
			initVariant();
			updateBuildableValidity();
		}
		private void setChildModel(GameObject childObject) {
			if (mChildObject != null) {
				GameObject.Destroy(mChildObject);
			}
			mChildObject = childObject;
			// Keeps the model's local transform under the root, so rotating or moving the root
			// carries the child and its arrows.
			mChildObject.transform.SetParent(mObject.transform, false);
			mChildObject.name = "Child" + Util.lowerCaseToCamelCase(mBuildableType.getId());
			StructureType buildingType = (mBuildableType as StructureType);
			if (buildingType != null) {
				mChildObject.transform.localPosition = buildingType.getChildOffset();
			}
			Renderer[] renderers = mChildObject.GetComponentsInChildren<Renderer>();
			mMaterials = new Material[renderers.Length];
			for (int i = 0; i < renderers.Length; i++) {
				// Reading Renderer.material makes a per-renderer instance, so tinting affects only
				// this preview; destroy frees these instances.
				mMaterials[i] = renderers[i].material;
			}
			GameObject[] doors = Util.getObjectsWithTextTag(mChildObject, "DoorAnchor");
			if (doors != null) {
				mDoorArrowModels = new GameObject[doors.Length];
				GameObject previousDoor = null;
				for (int i = 0; i < doors.Length; i++) {
					// Consecutive anchors facing the same way share one arrow: with anchors at x=0
					// and x=2, the first arrow moves to x=1 and the second slot is left null.
					if (previousDoor != null && Vector3.Angle(doors[i].transform.forward, previousDoor.transform.forward) < Mathf.Epsilon) {
						previousDoor.transform.position = (previousDoor.transform.position + doors[i].transform.position) * 0.5f;
						mDoorArrowModels[i] = null;
					}
					else {
						GameObject handle = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.Arrow));
						handle.transform.SetParent(doors[i].transform, false);
						mDoorArrowModels[i] = handle;
						previousDoor = handle;
					}
				}
			}
		}
		public override void updatePosition(Vector3 position) {
			NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
			Vector3 nearestNodePosition = navigationGraph.findNearestAnyNode(position).getPosition();
			// Validation involves raycasts and placement queries, so it runs only when the snapped
			// node changes, not on every mouse update.
			if (mNodePosition != nearestNodePosition) {
				mNodePosition = nearestNodePosition;
				updateBuildableValidity();
			}
		}
		private void updateBuildableValidity() {
			StructureType structureType = mBuildableType as StructureType;
			Vector3 position = mNodePosition;
			if (structureType != null) {
				// Even-width structures are shifted by 2 units according to facing: +x shifts
				// forward, -z shifts right and forward, -x shifts right, and +z gets no shift
				// before the oriented placement offset.
				if (structureType.getCellSize().x % 2 == 0) {
					Vector3 forward = mObject.transform.forward;
					if (forward.x > 0.5f) {
						position += Constants.Vector3Forward * 2;
					}
					if (forward.z < -0.5f) {
						position += Constants.Vector3Right * 2;
						position += Constants.Vector3Forward * 2;
					}
					if (forward.x < -0.5f) {
						position += Constants.Vector3Right * 2;
					}
				}
				position += structureType.getOrientedPlacementOffset(mObject.transform.rotation);
			}
			RaycastHit hitInfo;
			// Casts from 100 units above down 200 units against terrain only; on a miss the
			// previous placement and validity stay as they were.
			if (Physics.Raycast(position + Constants.Vector3Up * 100, Constants.Vector3Down, out hitInfo, 200, TerrainConstants.TerrainLayerMask)) {
				mOriginalPosition = hitInfo.point;
				mObject.transform.position = mOriginalPosition;
				if (mBuildableType.hasAnyFlag(EntityFlags.Mine)) {
					mObject.transform.up = hitInfo.normal;
				}
				List<int> blockedDoorIndices = new List<int>(4);
				if (mBuildableType.hasAnyFlag(EntityFlags.Mine)) {
					// Shows the deposit hidden by the last check before asking again, because the
					// mine check may return a different one.
					if (mDeposit != null) {
						mDeposit.SetActive(true);
						mDeposit = null;
					}
					// The check may change mVariant and mDeposit through ref, and the child model
					// is rebuilt with the new variant when valid.
					bool validMineLocation = TransientSingleton<EntityManager>.CurrentInstance.isValidMineLocation(getBuildableType() as StructureType, mObject, ref mVariant, ref mDeposit);
					setValid(validMineLocation);
					if (validMineLocation) {
						setChildModel(GameObject.Instantiate<GameObject>(mBuildableType.getModel(mVariant)));
					}
					if (mDeposit != null) {
						mDeposit.SetActive(false);
					}
					
				}
				else if (mBuildableType.hasAnyFlag(EntityFlags.WaterPlacement)) {
					float pierAngle = 0.0f;
					bool isValidPierSpot = TransientSingleton<EntityManager>.CurrentInstance.isValidWaterBuildableLocation(getBuildableType() as StructureType, mObject, blockedDoorIndices, ref pierAngle);
					if (isValidPierSpot) {
						// Water buildables take their yaw from the check, not from the player,
						// which is why modify ignores them.
						mObject.transform.rotation = Quaternion.Euler(0, pierAngle, 0);
						Vector3 pierPosition = mObject.transform.position;
						pierPosition.y = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight(); // Have pier model extend into the water
						mObject.transform.position = pierPosition;
					}
					setValid(isValidPierSpot);
				}
				else {
					bool isValidLocation = TransientSingleton<EntityManager>.CurrentInstance.isValidBuildableLocation(getBuildableType(), mObject, blockedDoorIndices);
					// Only this path passes blocked doors on to setValid; on the mine and water
					// paths every arrow counts as unblocked.
					setValid(isValidLocation, blockedDoorIndices);
				}
				Buildable.snapPartsToFloor(mChildObject);
			}
			// Update doors
			if (mDoorArrowModels != null) {
				for (int i = 0; i < mDoorArrowModels.Length; i++) {
					GameObject arrow = mDoorArrowModels[i];
					if (arrow != null) {
						Vector3 arrowPosition = arrow.transform.position;
						Vector3 raytestPosition = arrowPosition + arrow.transform.forward;
						if (Physics.Raycast(raytestPosition + Constants.Vector3Up * 100, Constants.Vector3Down, out hitInfo, 200, TerrainConstants.TerrainLayerMask)) {
							arrowPosition.y = hitInfo.point.y;
							arrow.transform.position = arrowPosition;
						}
						arrow.transform.position = arrowPosition;
					}
				}
			}
		}
		public BuildableType getBuildableType() {
			return mBuildableType;
		}
		/// <summary>
		/// The deposit is shown again first; destroying the root removes the child and the arrows,
		/// and the material instances are freed separately.
		/// </summary>
		public override void destroy() {
			if (mDeposit != null) {
				mDeposit.SetActive(true);
			}
			mDeposit = null;
			GameObject.Destroy(mObject);
			for (int i = 0; i < mMaterials.Length; i++) {
				GameObject.Destroy(mMaterials[i]);
			}
			mObject = null;
			mBuildableType = null;
		}
		/// <summary>
		/// Tints every material instance white when valid and red when not, then picks a valid or
		/// invalid arrow per door.
		/// </summary>
		private void setValid(bool valid, List<int> blockedDoorIndices = null) {
			mValid = valid;
			// Color and model
			Color color = (!valid) ? Constants.ColorRed : Constants.ColorWhite;
			for (int i = 0; i < mMaterials.Length; i++) {
				mMaterials[i].color = color;
			}
			// Doors
			if (mDoorArrowModels != null) {
				for (int i = 0; i < mDoorArrowModels.Length; i++) {
					if (mDoorArrowModels[i] != null) {
						// A merged arrow stands for its own anchor and the nulled next one, so a
						// block on either makes it invalid.
						bool isDoorValid = blockedDoorIndices != null ? !blockedDoorIndices.Contains(i) : true;
						if (i < mDoorArrowModels.Length - 1 && mDoorArrowModels[i + 1] == null) { // Check the door that was deleted, but that doesn't count
							if (blockedDoorIndices != null && blockedDoorIndices.Contains(i + 1)) {
								isDoorValid = false;
							}
						}
						GameObject arrowModel = GlobalResources.getModel(isDoorValid ? GlobalModel.Arrow : GlobalModel.ArrowInvalid);
						// On replacement the new arrow keeps the old parent and world position.
						if (arrowModel.name != mDoorArrowModels[i].name) {
							Vector3 arrowPosition = mDoorArrowModels[i].transform.position;
							Transform arrowParent = mDoorArrowModels[i].transform.parent;
							GameObject.Destroy(mDoorArrowModels[i]);
							GameObject newArrow = GameObject.Instantiate<GameObject>(arrowModel);
							newArrow.transform.SetParent(arrowParent, false);
							newArrow.transform.position = arrowPosition;
							mDoorArrowModels[i] = newArrow;
						}
					}
				}
			}
		}
		public override bool isValid() {
			return mValid;
		}
		public Vector3 getPosition() {
			return mObject.transform.position;
		}

		public override void modify(float direction) {
			if (!mBuildableType.hasAnyFlag(EntityFlags.Mine | EntityFlags.WaterPlacement)) {
				// Adds one step in the sign of direction and wraps into [0, 2π): a yaw of 330°
				// plus a 90° step gives 420°, wrapped to 60°.
				float rotation = mObject.transform.rotation.eulerAngles.y * Constants.DegreesToRadians;
				rotation += Mathf.Sign(direction) * Constants.DegreesToRadians * mBuildableType.getRotationAngle();
				if (rotation < 0) {
					rotation += Constants.TwoPi;
				}
				else if (rotation >= Constants.TwoPi) {
					rotation -= Constants.TwoPi;
				}
				mObject.transform.rotation = Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0);
				// Cancel out regenerated child position if this is a gate
				if (mBuildableType.hasAnyFlag(EntityFlags.Gate)) {
					// Gates snap back to the last terrain hit and rebuild the child, which also
					// recreates their door arrows.
					mObject.transform.position = mOriginalPosition;
					// Regenerate door dimensions
					setChildModel(GameObject.Instantiate<GameObject>(mBuildableType.getModel(mVariant)));
				}
				
				Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.StructureModify);
				updateBuildableValidity();
			}
		}
		public override void place() {
			// Structure types become Structure entities and every other buildable a Transport.
			System.Type buildableType = (mBuildableType is StructureType) ? typeof(Structure) : typeof(Transport);
			Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBuildable(buildableType, mBuildableType, getPosition(), getRotation(), getVariant(), 0.0f, mBuildableType.getCosts(), WallModel.Count);
			buildable.generateBuildTask();
		}
		public Quaternion getRotation() {
			return mObject.transform.rotation;
		}
		public int getVariant() {
			return mVariant;
		}
		public override bool isModifiable() {
			return true;
		}
		public override string getHint() {
			if (mBuildableType.hasAnyFlag(EntityFlags.Mine)) {
				return StringList.get("mine_placement_text", (mBuildableType as StructureType).getProducedResource().getResourceType().getName(), GuiConstants.HighlightColor);
			}
			else {
				string minus = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierMinus).getDescription();
				string plus = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierPlus).getDescription();
				return StringList.get("structure_placement_text", minus, plus, GuiConstants.HighlightColor);
			}
		}
		/// <summary>
		/// Forward and right, each scaled by √2/2, add up to a unit vector along the 45° diagonal.
		/// </summary>
		private Vector3 getGateDiagonalOffset() {
			return mObject.transform.forward * Constants.SqrtOfTwo * 0.5f + mObject.transform.right * Constants.SqrtOfTwo * 0.5f;
		}
	}
}
