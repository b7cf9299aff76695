using UnityEngine;
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan
{
    /// <summary>
    /// Convenience class representing a wall that has been placed by the user, before final placement.
    /// </summary>
    public class PlacedWall : PlacedEntity
    {
        /// <summary>
        /// Not used by any code in this class; the number of markers is bounded by the 100-step cap
        /// in doShapeLinear instead.
        /// </summary>
        public const int MaxSize = 5;
        private StructureType mWallType;
        private WallShape mWallShape = WallShape.LinearA;
        private Vector2 mStartPosition;
        private Vector2 mEndPosition;
        private List<Vector3> mPositions = new List<Vector3>();
        private GameObject mUi;
        public float Stride = 2.0f;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wallType">The type of wall represented.</param>
        public PlacedWall(StructureType wallType)
        {
            mWallType = wallType;
        }

        /// <summary>
        /// Destroy this placed wall.
        /// </summary>
        public override void destroy()
        {
            Object.Destroy(mUi);
        }

        /// <summary>
        /// Updates the position of this placed wall.
        /// </summary>
        /// <param name="position">The new position.</param>
        public override void updatePosition(Vector3 position)
        {
            // Only the start point is stored here; markers are rebuilt when the secondary position
            // changes, so moving the start alone leaves the old preview in place.
            mStartPosition = new Vector2(
                MathUtil.Quantize(position.x, Stride),
                MathUtil.Quantize(position.z, Stride));
        }

        public override void updateSecondaryPosition(Vector3 position)
        {
            Vector2 newEndPosition = new Vector2(
                MathUtil.Quantize(position.x, Stride),
                MathUtil.Quantize(position.z, Stride));

            // Rebuilding the preview destroys and re-instantiates every marker, so it only happens
            // when the quantized end cell actually changes.
            if (newEndPosition != mEndPosition)
            {
                mEndPosition = newEndPosition;
                refresh();
            }
        }

        /// <summary>
        /// Refreshes the end positions.
        /// </summary>
        private void refresh()
        {
            // A zero vector doubles as "not yet set", so a wall whose start or end snaps exactly
            // to the world origin shows no preview.
            if (mStartPosition != Vector2.zero && mEndPosition != Vector2.zero)
            {
                // destroy current UI
                Object.Destroy(mUi);
                mUi = new GameObject();
                mUi.name = "WallUI";

                // Positions are rebuilt from scratch for each shape; isValid and place read this
                // list directly.
                mPositions.Clear();

                switch (mWallShape)
                {
                    case WallShape.LinearA:
                        {
                            doShapeLinear(mStartPosition, mEndPosition);
                            break;
                        }
                    case WallShape.LinearB:
                        {
                            // LinearB walks from the end back to the start, which changes which
                            // axis is stepped first and so the corner of the L shape.
                            doShapeLinear(mEndPosition, mStartPosition);
                            break;
                        }
                }

                int count = mPositions.Count;
                for (int i = 0; i < count; ++i)
                {
                    GameObject marker = GlobalResources.getModel(GlobalModel.PlacementMarker);
                    GameObject wallMarker = Object.Instantiate(marker);
                    wallMarker.transform.localScale = new Vector3(1.0f, 0.1f, 1.0f);
                    wallMarker.transform.parent = mUi.transform;
                    wallMarker.transform.position = mPositions[i];

                    RaycastHit hitInfo;
                    // Casts down from 50 units above the marker for up to 100 units, so terrain
                    // within 50 units above or below the marker height is found; otherwise the
                    // marker keeps its unsnapped position.
                    if (Physics.Raycast(wallMarker.transform.position + Constants.Vector3Up * 50.0f, Constants.Vector3Down, out hitInfo, 100.0f, TerrainConstants.TerrainLayerMask))
                    {
                        // Lifted slightly off the ground so the flattened marker does not sink
                        // into the terrain.
                        wallMarker.transform.position = hitInfo.point + Constants.Vector3Up * 0.2f;
                        wallMarker.transform.up = hitInfo.normal;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an axis-aligned staircase from start to end, one Stride per step along whichever
        /// axis still has the larger remaining distance. Example with Stride 2, from (0,0) to
        /// (6,2): steps x to 2, then x to 4 (x remains larger), then x and y tie at 2 so y steps,
        /// then x to 6.
        /// </summary>
        private void doShapeLinear(Vector2 start, Vector2 end)
        {
            Vector2 delta = end - start;

            Vector2 current = start;
            addPosition(start);

            int iteration = 0;
            // The 0.1 tolerance absorbs float error, since start and end are both multiples of
            // Stride.
            while (Mathf.Abs(delta.x) > 0.1f || Mathf.Abs(delta.y) > 0.1f)
            {
                float deltaX = Mathf.Sign(delta.x);
                float deltaY = Mathf.Sign(delta.y);

                // On a tie the y axis is stepped.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    current.x += Stride * deltaX;
                }
                else
                {
                    current.y += Stride * deltaY;
                }

                addPosition(current);
                delta = end - current;
                ++iteration;

                // bail if we get into trouble
                if (iteration > 100)
                {
                    break;
                }
            } 
        }

        /// <summary>
        /// Not reachable from the shape switch in refresh. Walks half a circle in 0.1-unit arc
        /// steps from start towards end, squashing the offset along the perpendicular of the
        /// diameter by squashFactor.
        /// </summary>
        private void doShapeSemiCircle(Vector2 start, Vector2 end, float direction, float squashFactor)
        {
            Vector2 current = start;
            addPosition(start);

            Vector2 center = (start + end) * 0.5f;
            Vector2 originalStartOffset = start - center;

            // the "squash" direction of the semi-circle will be the perpendicular to the direction from center to end.
            Vector2 endOffsetPerpendicular = new Vector2(originalStartOffset.y, -originalStartOffset.x);
            Vector2 squashDirection = endOffsetPerpendicular.normalized;

            float radius = (center - start).magnitude;
            // Radians per step that give roughly 0.1 world units of arc; a zero radius (start
            // equals end) yields an infinite step and the loop runs only once.
            float stepSize = 0.1f / radius;
            float angle = 0.0f;
            float maxAngle = Mathf.PI;

            while(angle < maxAngle)
            {
                Vector2 sourceOffset = MathUtil.rotate(originalStartOffset, angle * direction);

                float squashDot = Vector2.Dot(sourceOffset, squashDirection);  // how much source offset in the squash direction
                Vector2 dotOffsetSquashed = -squashDirection * squashDot * (1.0f - squashFactor);

                Vector2 targetPosition = center + sourceOffset + dotOffsetSquashed;
                targetPosition.x = MathUtil.Quantize(targetPosition.x, Stride);
                targetPosition.y = MathUtil.Quantize(targetPosition.y, Stride);

                // avoid duplicate walls (since it's quantized, they'll overlap sooner than this algorithm will stop)
                if ((targetPosition-current).sqrMagnitude > 0.1f)
                {
                    // if diagonal, we need to fill the gap with an extra tile
                    if (Mathf.Abs(targetPosition.x - current.x) > 0.1f && Mathf.Abs(targetPosition.y - current.y) > 0.1f)
                    {
                        // Inserts the corner cell so a diagonal move still leaves an
                        // edge-connected chain of segments.
                        addPosition(new Vector2(targetPosition.x, current.y));
                    }

                    addPosition(targetPosition);
                    current = targetPosition;
                }

                angle += stepSize;
            }
        }



        /// <summary>
        /// Positions that fail the wall location check are silently dropped, which can leave gaps
        /// in the line.
        /// </summary>
        private void addPosition(Vector2 current)
        {
            Vector3 position = GameUtil.floorPosition(new Vector3(current.x, 0.0f, current.y));

            if (EntityManager.CurrentInstance.isValidWallLocation(position))
            {
                // The height offset is applied before the duplicate check, so comparison uses the
                // raised position.
                position.y += 0.25f;

                // Contains compares Vector3 with Unity's approximate equality, so near-identical
                // cells from different steps are merged.
                if (!mPositions.Contains(position))
                {
                    mPositions.Add(position);
                }
            }
        }

        /// <summary>
        /// Tells whether the current orientation is valid or not.
        /// </summary>
        /// <returns>Whether the current orientation is valid or not.</returns>
        public override bool isValid()
        {
            return mPositions.Count > 0;
        }

        /// <summary>
        /// Places a buildable after this placement has occurred.
        /// </summary>
        public override void place()
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            RandomGenerator randomGenerator = RandomGenerator.Instance;
            int size = mPositions.Count;
            int previousRandomIndex = -1;
            int variantCount = mWallType.getVariantCount();
            for (int i = 0; i < size; ++i)
            {
                // The variant count is re-read on each iteration even though variantCount holds
                // it.
                int randomIndex = randomGenerator.range(mWallType.getVariantCount());
                // Avoids two adjacent segments with the same variant; with a single variant the
                // modulo returns 0 again, so repeats remain.
                if (randomIndex == previousRandomIndex)
                {
                    randomIndex = (previousRandomIndex + 1) % variantCount;
                }

                Buildable building = entityManager.createBuildable(typeof(Structure), mWallType, mPositions[i], new Quaternion(), randomIndex, 0.0f, mWallType.getCosts(), WallModel.Count);
                building.generateBuildTask();
                previousRandomIndex = randomIndex;
            }
        }

        public override bool isDoublePosition()
        {
            return true;
        }

        /// <summary>
        /// Tells whether or not this particular type of entity is modifiable, via the modify() method.
        /// </summary>
        /// <returns>Whether or not this particular type of entity is modifiable.</returns>
        public override bool isModifiable()
        {
            return true;
        }

        /// <summary>
        /// Modify this placed entity.  Does not apply to all types of placed entities.
        /// </summary>
        /// <param name="direction">Direction of the modification.</param>
        public override void modify(float direction)
        {
            if (direction > 0)
            {
                // Only the first two WallShape values are cycled, so the modulo 2 must change if
                // more shapes are made reachable.
                mWallShape = (WallShape)(((int)mWallShape + 1) % 2);
            }
            else
            {
                // Adding 2 before the modulo keeps the result non-negative when decrementing from
                // 0.
                mWallShape = (WallShape)(((int)mWallShape - 1 + 2) % 2);
            }

            refresh();
        }

        /// <summary>
        /// Retrieves the position to use for linking any child entities.
        /// </summary>
        /// <returns>The child linkage position.</returns>
        public Vector3 getPosition()
        {
            // Throws if no valid positions exist; callers should check isValid first.
            return mPositions[0];
        }

        /// <summary>
        /// Retrieves the hint.
        /// </summary>
        /// <returns>The hint string.</returns>
        public override string getHint()
        {
            Settings settings = Settings.Instance;
            string decreaseControl = settings.getBinding(GameAction.PlacementModifierMinus).getDescription();
            string increaseControl = settings.getBinding(GameAction.PlacementModifierPlus).getDescription();

            return StringList.get("wall_placement_text", decreaseControl, increaseControl, GuiConstants.HighlightColor);
        }
    }
}
