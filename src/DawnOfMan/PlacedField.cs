/*
 * Previews and plants a rectangular field of one tree prototype. Start and end points snap to a
 * grid whose spacing is 4 × SpacingMultiplier. Whenever the snapped end changes, a grid of up to
 * 5×5 points is built from start toward end. Each point is checked as a plant location and drawn
 * as a valid or invalid tile under one UI object. place creates a Plant only at the valid points,
 * and each FieldPosition pairs one grid point with its check result.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {
	public class FieldPosition {
		private Vector3 mPosition;
		private bool mValid;
		public FieldPosition(Vector3 position, bool valid) {
			mPosition = position;
			mValid = valid;
		}
		public Vector3 getPosition() {
			return mPosition;
		}
		public bool isValid() {
			return mValid;
		}
	}
	public class PlacedField : PlacedEntity {
		public const int MaxSize = 5;
		private TreePrototypeParameters mTreePrototypeParameters;
		private Vector2 mStartPosition;
		private Vector2 mEndPosition;
		private GameObject mUi;
		private List<FieldPosition> mPositions = new List<FieldPosition>();
		public PlacedField(TreePrototypeParameters treeProotypeParameters) {
			mTreePrototypeParameters = treeProotypeParameters;
		}
		public override void destroy() {
			GameObject.Destroy(mUi);
		}
		public override void updatePosition(Vector3 position) {
			mStartPosition = roundPosition2D(position);
		}
		public override void updateSecondaryPosition(Vector3 position) {
			// A zero start means no start point has been set, so the second point is ignored until
			// one is.
			if (mStartPosition != new Vector2()) {
				Vector2 endPosition = roundPosition2D(position);
				// The grid and its tiles are rebuilt only when the end snaps to a different cell.
				if (mEndPosition != endPosition) {
					mEndPosition = endPosition;
					GameObject.Destroy(mUi);
					mUi = new GameObject();
					mUi.name = "FieldUI";
					float spacing = mTreePrototypeParameters.CultivationParameters.SpacingMultiplier * 4.0f;
					mPositions.Clear();
					// Points per axis are ceil(|distance| / spacing) + 1, capped at 5: with
					// spacing 4, a span of 12 gives 4 and a span of 40 gives 11, capped to 5.
					int xCount = Mathf.Min(Mathf.CeilToInt(Mathf.Abs(mEndPosition.x - mStartPosition.x) / spacing) + 1, MaxSize);
					int zCount = Mathf.Min(Mathf.CeilToInt(Mathf.Abs(mEndPosition.y - mStartPosition.y) / spacing) + 1, MaxSize);
					// Mathf.Sign returns 1 for zero, so a zero-width axis steps positive, which is
					// harmless with a single point.
					float xDirection = Mathf.Sign(mEndPosition.x - mStartPosition.x);
					float zDirection = Mathf.Sign(mEndPosition.y - mStartPosition.y);
					for (int i = 0; i < xCount; i++) {
						for (int j = 0; j < zCount; j++) {
							Vector3 currentPosition = GameUtil.floorPosition(new Vector3(mStartPosition.x + spacing * i * xDirection, 0, mStartPosition.y + spacing * j * zDirection));
							bool valid = TransientSingleton<EntityManager>.CurrentInstance.isValidPlantLocation(currentPosition, spacing);
							// The stored position keeps this 0.25 lift, and place creates plants
							// at it.
							currentPosition.y += 0.25f;
							mPositions.Add(new FieldPosition(currentPosition, valid));
						}
					}
					int count = mPositions.Count;
					for (int i = 0; i < count; i++) {
						FieldPosition fieldPosition = mPositions[i];
						GlobalModel globalModel = (fieldPosition.isValid()) ? GlobalModel.FieldTile : GlobalModel.FieldTileInvalid;
						GameObject sprite = GameObject.Instantiate(GlobalResources.getModel(globalModel));
						sprite.transform.parent = mUi.transform;
						sprite.transform.position = fieldPosition.getPosition();
						RaycastHit hitInfo;
						// Casts from 50 units above down 100; on a hit the tile sits 0.2 above the
						// terrain, follows its normal and is scaled to half the grid spacing,
						// while a miss leaves it at the field point unscaled.
						if (Physics.Raycast(sprite.transform.position + Constants.Vector3Up * 50, Constants.Vector3Down, out hitInfo, 100, TerrainConstants.TerrainLayerMask)) {
							sprite.transform.position = hitInfo.point + Constants.Vector3Up * 0.2f;
							sprite.transform.up = hitInfo.normal;
							float size = 2 * mTreePrototypeParameters.CultivationParameters.SpacingMultiplier;
							sprite.transform.localScale = new Vector3(size, 1, size);
						}
					}
				}
			}
		}
		private float roundPosition(float position) {
			float spacing = mTreePrototypeParameters.CultivationParameters.SpacingMultiplier * 4.0f;
			// Floors to a multiple of the spacing and adds 1: with spacing 4, 9.7 becomes
			// floor(2.425) × 4 + 1 = 9.
			return Mathf.Floor(position / spacing) * spacing + 1.0f;
		}
		private Vector2 roundPosition2D(Vector3 position) {
			return new Vector2(roundPosition(position.x), roundPosition(position.z));
		}
		public override bool isValid() {
			// Counts any generated point, even if every point failed its check; place then creates
			// nothing.
			return mPositions.Count > 0;
		}
		public override void place() {
			string entityTypeName = PlantType.getPlantEntityTypeName(mTreePrototypeParameters);
			PlantType plantType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<PlantType>(entityTypeName);
			// The plant type is looked up by a name derived from the prototype and must exist.
			if (plantType == null) {
				throw new System.Exception("Could not find plant entity type: " + entityTypeName);
			}
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
			int count = mPositions.Count;
			for (int i = 0; i < count; i++) {
				FieldPosition fieldPosition = mPositions[i];
				if (fieldPosition.isValid()) {
					entityManager.createEntity<Plant>(plantType, new EntityParameters(fieldPosition.getPosition()));
				}
			}
		}
		public Vector3 getPosition() {
			// Indexes the first point, so an empty list throws ArgumentOutOfRangeException.
			return mPositions[0].getPosition();
		}
		public override bool isDoublePosition() {
			return true;
		}
		public override string getHint() {
			return StringList.get("field_placement_text");
		}
		public override SfxDefinition2D getPlaceSound() {
			return AudioList<AudioListGameUi>.Instance.FieldPlaced;
		}
	}
}
