using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Represents a work area placed by the user.
    /// </summary>
    public class PlacedWorkArea : PlacedEntity
    {
        private GameObject mObject;
        private int mWorkAreaTypeIndex;
        private float mRadius;
        private int mMaxTasks = 1;
        private GameObject mPerimeterObject;
        private bool mValid;

        private NavigationNode mPreviousNode;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workAreaTypeIndex">The index of the work area type.</param>
        public PlacedWorkArea(int workAreaTypeIndex)
        {
            // A new area always starts at the type's default radius with one task.
            privateInit(workAreaTypeIndex, TaskManager.CurrentInstance.getWorkAreaType(workAreaTypeIndex).getDefaultRadius(), 1);
        }

        /// <summary>
        /// Constructor, for an already existing work area.
        /// </summary>
        /// <param name="workAreaTypeIndex">The index of the work area type.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="maxTasks">The max tasks.</param>
        public PlacedWorkArea(int workAreaTypeIndex, float radius, int maxTasks)
        {
            privateInit(workAreaTypeIndex, radius, maxTasks);
        }

        /// <summary>
        /// Common constructor logic.
        /// </summary>
        /// <param name="workAreaTypeIndex">The index of the work area type.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="maxTasks">The max tasks.</param>
        private void privateInit(int workAreaTypeIndex, float radius, int maxTasks)
        {
            mWorkAreaTypeIndex = workAreaTypeIndex;
            mRadius = radius;
            mMaxTasks = maxTasks;

            mObject = WorkArea.createMarker(workAreaTypeIndex);
            updatePerimeter();
        }

        /// <summary>
        /// Updates the position of this placed entity.
        /// </summary>
        /// <param name="position">The new position.</param>
        public override void updatePosition(Vector3 position)
        {
            NavigationGraph graph = EntityManager.CurrentInstance.getNavigationGraph();
            NavigationNode node = graph.findNearestAnyNode(position);
            // Work is only repeated when the nearest navigation node changes, so the marker snaps
            // from node to node rather than following the cursor.
            if (node != mPreviousNode)
            {
                Vector3 nodePosition = node.getPosition();
                RaycastHit hitInfo;
                // Casts from 100 units above the node for 200 units, covering terrain up to 100
                // units above or below it; on a miss the marker stays where it was.
                if (Physics.Raycast(nodePosition + Constants.Vector3Up * 100.0f, Constants.Vector3Down, out hitInfo, 200.0f, TerrainConstants.TerrainLayerMask))
                {
                    mObject.transform.position = hitInfo.point;
                    // Faces the marker back towards the camera's flat viewing direction.
                    mObject.transform.forward = -GameCamera.CurrentInstance.getFlatDirection();

                    // set up color of perimeter
                    WorkAreaType workAreaType = TaskManager.CurrentInstance.getWorkAreaType(mWorkAreaTypeIndex);
                    // Validity depends on the radius at the current spot, so modify also
                    // recomputes it after a resize.
                    mValid = EntityManager.CurrentInstance.isValidWorkAreaLocation(workAreaType, mObject.transform.position, mRadius);

                    // force the destruction of this object, to avoid a tree population
                    Object.Destroy(mPerimeterObject);

                    mPerimeterObject = new GameObject();
                    mPerimeterObject.name = mObject.name + "Perimeter";
                    mPerimeterObject.transform.position = mObject.transform.position;

                    updatePerimeter();
                }

                mPreviousNode = node;
            }
        }

        /// <summary>
        /// Modify this placed entity.  Only applies to modifiable entities.
        /// </summary>
        /// <param name="modifier">Modifier value.</param>
        public override void modify(float modifier)
        {
            WorkAreaType workAreaType = TaskManager.CurrentInstance.getWorkAreaType(mWorkAreaTypeIndex);
            float minRadius = workAreaType.getMinRadius();
            float maxRadius = workAreaType.getMaxRadius();

            // The modifier is ignored once the radius sits at the bound it pushes against, which
            // also keeps the sound from playing.
            if ((mRadius > minRadius && modifier < 0)  || (mRadius < maxRadius && modifier > 0) )
            {
                // Each modifier unit changes the radius by 5 units, e.g. a modifier of 1 takes 20
                // to 25, clamped to the type's range.
                mRadius = Mathf.Clamp(mRadius + modifier * 5.0f, minRadius, maxRadius);
                mValid = EntityManager.CurrentInstance.isValidWorkAreaLocation(workAreaType, mObject.transform.position, mRadius);
                updatePerimeter();
                Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.StructureModify, AudioFlags.None, 1.0f);
            }
        }

        /// <summary>
        /// Always rebuilds a new perimeter object, so any earlier one must be destroyed first or it
        /// would stay in the scene.
        /// </summary>
        private void updatePerimeter()
        {
            WorkAreaType workAreaType = TaskManager.CurrentInstance.getWorkAreaType(mWorkAreaTypeIndex);

            // force the destruction of this object, to avoid a tree population
            Object.Destroy(mPerimeterObject);

            mPerimeterObject = new GameObject();
            mPerimeterObject.name = mObject.name + "Perimeter";
            mPerimeterObject.transform.position = mObject.transform.position;

            // The current mValid flag drives how the perimeter is drawn.
            WorkArea.updatePerimeter(workAreaType, mPerimeterObject, mRadius, mValid);
        }

        /// <summary>
        /// Destroy the work area that's being placed.
        /// </summary>
        public override void destroy()
        {
            // destroy permanently
            Object.Destroy(mObject);
            // Cleared so later calls such as place or getPosition cannot reach the destroyed
            // object.
            mObject = null;

            Object.Destroy(mPerimeterObject);
            mPerimeterObject = null;
        }

        /// <summary>
        /// Place this entity.
        /// </summary>
        public override void place()
        {
            WorkArea workArea = TaskManager.CurrentInstance.createWorkArea(mObject.transform.position, mRadius, mWorkAreaTypeIndex);
            // The placed preview already showed the outline, so the real area starts with its
            // perimeter hidden.
            workArea.setPerimeterVisible(false);
            workArea.setMaxTasks(mMaxTasks);
        }

        /// <summary>
        /// Identifies whether this placed entity is valid or not.
        /// </summary>
        /// <returns>Whether this placed entity is valid or not.</returns>
        public override bool isValid()
        {
            return mValid;
        }

        /// <summary>
        /// Gets the work area position.
        /// </summary>
        /// <returns>The work area position.</returns>
        public Vector3 getPosition()
        {
            return mObject.transform.position;
        }

        /// <summary>
        /// Gets whether this entity can be modified in size during placement.
        /// </summary>
        /// <returns>Whether this entity can be modified in size during placement.</returns>
        public override bool isModifiable()
        {
            return true;
        }

        /// <summary>
        /// Retrieves the placement hint.
        /// </summary>
        /// <returns>The placement hint.</returns>
        public override string getHint()
        {
            Settings settings = Singleton<Settings>.Instance;
            string decreaseControl = settings.getBinding(GameAction.PlacementModifierMinus).getDescription();
            string increaseControl = settings.getBinding(GameAction.PlacementModifierPlus).getDescription();

            return StringList.get("work_area_placement_text", decreaseControl, increaseControl, GuiConstants.HighlightColor);
        }
    }
}
