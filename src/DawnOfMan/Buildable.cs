/*
 * Models a constructible structure over its whole life: material delivery, building, condition
 * decay and recycling, with the data that has to persist kept in a nested save-state object. Build
 * progress runs from 0 to 1 through increaseBuildProgress; each change calls refreshModel, which
 * swaps the visible model when getModel picks a different one, and
 * updateConstructionMaterialProps, which redraws the loose material props around the site. Every
 * tick, while the structure is unfinished, build tasks are requested from the task manager. Once
 * it is built, condition decays over time. Recycling runs a reverse progress towards 1, then
 * spawns recovered resources.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace DawnOfMan
{
    public abstract class Buildable : PhysicalEntity
    {
        /// <summary>
        /// Persistent state for a buildable. It is hooked into the physical entity's save state by
        /// the constructor, and DerivedState leaves a slot for a subclass to chain its own state in
        /// the same way.
        /// </summary>
        public class BuildableSaveState
        {
            public float BuildProgress = 0f;
            /// <summary>
            /// Materials still to be delivered. Null once building has started, because
            /// increaseBuildProgress clears it.
            /// </summary>
            public EntityAmounts PendingConstructionMaterials;
            public float RecycleProgress = 0f;
            /// <summary>
            /// Progress threshold at which the material props are next redrawn. It advances in
            /// steps of 0.05.
            /// </summary>
            public float NextPropUpdate = 0f;
            public int Variant = 0;
            /// <summary>
            /// WallModel.Count acts as "no wall model"; any other value makes getModel keep using
            /// the construction model even once the structure is built.
            /// </summary>
            public WallModel WallModel = WallModel.Count;
            /// <summary>
            /// Number of workers currently building. When it drops to zero, the looping building
            /// sound stops.
            /// </summary>
            public int BuilderCount = 0;
            public object DerivedState;
        }

        protected BuildableSaveState mBuildableSaveState = new BuildableSaveState();

        //---------------

        protected GameObject mChildObject;
        private GameObject mConstructionMaterialProps;
        protected Stat mCondition;
        protected Renderer[] mRenderers;
        /// <summary>
        /// Slot returned by SfxPlayer for the looping building sound, or -1 when no sound is
        /// playing.
        /// </summary>
        private int mBuildingSoundSlotIndex = -1;
        //---------------

        public Buildable() : base()
        {
            // Linking the state here makes buildable data travel with the physical entity's save
            // state.
            mPhysicalEntitySaveState.DerivedState = mBuildableSaveState;
            // WarningSign.Count is passed as "no warning sign", the same value
            // calculateWarningSign returns when nothing applies.
            mCondition = addStat(StatType.Condition, Icon.Condition, WarningSign.Count);
        }

        // After initializing the physical entity, we can initialize the buildable.
        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            // Progress and pending materials come from the spawn parameters. The pending amounts
            // are cloned before being stored, because addConstructionMaterial later removes
            // entries from the stored object.
            EntityAmounts pendingMaterials = parameters.getPendingMaterials();
            mBuildableSaveState.BuildProgress = parameters.getBuildProgress();

            if (pendingMaterials != null)
                mBuildableSaveState.PendingConstructionMaterials = parameters.getPendingMaterials().clone();

            base.initState(entityId, entityType, parameters);
        }

        // This is where we can initialize stuff related to the rendering of the scene
        public override void init()
        {
            base.init();

            mChildObject = this.mRendererObject;
            // The child is named after its model because refreshModel compares names to decide
            // whether a new model must be instantiated.
            mChildObject.name = getModel().name;

            StructureType sType = getBuildableType() as StructureType;

            if (sType != null)
                mChildObject.transform.localPosition = sType.getChildOffset();

            // Props are drawn from the current progress, so a site that starts part-built shows
            // only the remaining share.
            updateConstructionMaterialProps();
            mBoundingVolume = calculateBoundingVolume();
            this.mObject.setLayerRecursive(this.getBuildableType().getLayer());
            mRenderers = this.mRendererObject.GetComponentsInChildren<Renderer>();
        }

        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            // Build tasks are requested first and condition decay is applied second; each one
            // checks isBuilt itself, so only one of them acts on a given tick.
            generateBuildTask();
            updateConditionDecay(timeStep);
        }

        public bool isBuilt()
        {
            return mBuildableSaveState.BuildProgress >= 1;
        }

        public bool isBeingRecycled()
        {
            return mBuildableSaveState.RecycleProgress > 0;
        }

        /// <summary>
        /// Returns false once building has started, since pending materials are cleared then.
        /// </summary>
        public bool isPendingConstructionMaterial(ResourceType materialResourceType)
        {
            EntityAmounts pendingMaterials = mBuildableSaveState.PendingConstructionMaterials;

            if (pendingMaterials == null)
                return false;

            return pendingMaterials.getAmount(materialResourceType) > 0;
        }

        // If this returns true, the entity has finished building
        public virtual bool increaseBuildProgress(float amount)
        {
            // Any progress at all discards the pending list, so materials can no longer be added
            // after the first build step.
            mBuildableSaveState.BuildProgress += amount;
            mBuildableSaveState.PendingConstructionMaterials = null;

            refreshModel();

            if (mBuildableSaveState.BuildProgress >= 1)
            {
                onBuilt();
                return true;
            }
            else
            {
                // Props are redrawn at most once per call, and the threshold moves by only 0.05.
                // For example, with a threshold of 0, progress 0.03 redraws and sets 0.05;
                // progress 0.06 redraws and sets 0.10. A single large jump advances the threshold
                // by just one step.
                if (mBuildableSaveState.BuildProgress > mBuildableSaveState.NextPropUpdate)
                {
                    updateConstructionMaterialProps();
                    mBuildableSaveState.NextPropUpdate += 0.05f;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true only when the model chosen by getModel differs by name from the current
        /// child, which is then replaced in place.
        /// </summary>
        protected bool refreshModel()
        {
            GameObject model = getModel();

            // A new model is needed
            if (model.name != mChildObject.name)
            {
                Vector3 childLocalPosition = mChildObject.transform.localPosition;

                // Unity defers Destroy until the end of the frame. Detaching the old child right
                // away keeps it out of this frame's child lookups, such as the renderer gathering
                // below.
                GameObject.Destroy(mChildObject);
                mChildObject.transform.parent = null;

                mChildObject = instantiateModel(model);
                mRendererObject = mChildObject;

                mChildObject.name = model.name;
                mChildObject.transform.SetParent(mObject.transform, false);
                // The saved local position is reapplied so that the child offset set in init
                // survives the model swap.
                mChildObject.transform.localPosition = childLocalPosition;

                if (mAnimationPlayer != null)
                {
                    mAnimationPlayer.setAnimation(mChildObject.GetComponentInChildren<Animation>());
                }

                mChildObject.setLayerRecursive(this.getBuildableType().getLayer());
                mBoundingVolume = calculateBoundingVolume();
                // Cached gameplay size is cleared because it may depend on the replaced model.
                mGameplaySize = null;

                // Parts are snapped to the ground at zero progress, so a fresh site sits on uneven
                // terrain even without the flag.
                if (hasAnyFlag(EntityFlags.SnapPartsToFloor) || getBuildProgress() == 0)
                    snapPartsToFloor(mChildObject);

                if (Selection.CurrentInstance.isSelected(this))
                    Selection.CurrentInstance.refresh(this);

                mRenderers = mRendererObject.GetComponentsInChildren<Renderer>();

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Snaps only when there is more than one child. Each child that has a Renderer is moved
        /// down to the floor position, unless the root object carries an Animation component.
        /// </summary>
        public static void snapPartsToFloor(GameObject gameObject)
        {
            int partCount = gameObject.transform.childCount;

            if (partCount > 1)
            {
                for (int i = 0; i < partCount; ++i)
                {
                    GameObject cubePart = gameObject.transform.GetChild(i).gameObject;

                    if (cubePart.GetComponent<Renderer>() != null && gameObject.GetComponent<Animation>() == null)
                        cubePart.transform.position = GameUtil.floorPosition(cubePart.transform.position);
                }
            }
        }

        private float getFillRatio()
        {
            SlotStorage slotStorage = mPhysicalEntitySaveState.SlotStorage;

            if (slotStorage != null)
            {
                int slotCount = slotStorage.getSlotCount();
                int totalAmount = 0;
                int totalCapacity = 0;

                for (int i = 0; i < slotCount; ++i)
                {
                    totalAmount += slotStorage.getSlot(i).getAmount();
                    totalCapacity += slotStorage.getSlot(i).getCapacity();
                }

                return totalAmount / (float)totalCapacity;
            }

            return 1;
        }

        /// <summary>
        /// Clamps progress to exactly 1, clears the props by redrawing while built, sets up the
        /// repeat actions and drops the high-priority mark.
        /// </summary>
        protected virtual void onBuilt()
        {
            mBuildableSaveState.BuildProgress = 1;

            updateConstructionMaterialProps();
            initRepeatContextActions();
            setHighPriority(false);
        }

        // Derived classes can override onBuild and call this to set up repeat context actions that are common to more
        // than one building type, or does _not_ follow the pattern BuildableType == ContextActionType.
        protected void initRepeatContextActions()
        {
            // Repair is always enabled. The other repeat actions depend on entity flags, or on
            // slot storage that holds animal slots.
            setRepeatContextAction(ContextActionType.Repair, true);

            if (hasAnyFlag(EntityFlags.Well))
                setRepeatContextAction(ContextActionType.ExtractWater, true);

            if (hasAnyFlag(EntityFlags.Mine))
                setRepeatContextAction(ContextActionType.Mine, true);

            if (hasAnyFlag(EntityFlags.Fireplace))
                setRepeatContextAction(ContextActionType.Refuel, true);

            if (mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.Animal))
                setRepeatContextAction(ContextActionType.KeepAnimals, true);
        }

        public float getBuildProgress()
        {
            return mBuildableSaveState.BuildProgress;
        }

        public EntityAmounts getPendingConstructionMaterials()
        {
            return mBuildableSaveState.PendingConstructionMaterials;
        }

        public bool anyPendingConstructionMaterials()
        {
            return mBuildableSaveState.PendingConstructionMaterials != null &&
                mBuildableSaveState.PendingConstructionMaterials.getEntryCount() > 0;
        }

        /// <summary>
        /// Expects PendingConstructionMaterials to be non-null, which holds only before any build
        /// progress. The delivered resource entity is destroyed and one unit of its type is taken
        /// off the pending list.
        /// </summary>
        protected void addConstructionMaterial(Resource resource)
        {
            EntityManager.CurrentInstance.destroyPhysicalEntity(resource);

            mBuildableSaveState.PendingConstructionMaterials.remove(resource.getResourceType(), 1);

            updateConstructionMaterialProps();
            GameGuiManager.CurrentInstance.requestRefresh(this);
        }

        public virtual void addMaterial(PhysicalEntity container, Resource resource, MaterialPurpose purpose)
        {
            addConstructionMaterial(resource);
        }

        public virtual bool canAddMaterial(MaterialPurpose purpose)
        {
            // Materials are accepted for any purpose until the structure is finished. Subclasses
            // can widen this.
            return !isBuilt();
        }

        private void updateConstructionMaterialProps()
        {
            GameObject.Destroy(mConstructionMaterialProps);
            mConstructionMaterialProps = null;

            if (!isBuilt())
            {
                // With the RemoveConstructionResources flag, every prop disappears as soon as
                // building starts. Otherwise the remaining fraction is 1 - progress.
                float remaining = hasAnyFlag(EntityFlags.RemoveConstructionResources) && mBuildableSaveState.BuildProgress > 0 ? 0 : 1 - mBuildableSaveState.BuildProgress;
                // Displayable materials are the full costs with the still-pending amounts removed,
                // that is, the ones already delivered.
                EntityAmounts materialsToDisplay = getBuildableType().getCosts().clone();

                if (mBuildableSaveState.PendingConstructionMaterials != null)
                {
                    materialsToDisplay.remove(mBuildableSaveState.PendingConstructionMaterials);
                }

                mConstructionMaterialProps = new GameObject();
                mConstructionMaterialProps.name = "Construction material props";
                mConstructionMaterialProps.transform.SetParent(mObject.transform, false);

                // Expands the amounts into one entry per unit. For example, 4 wood and 1 stone
                // give five entries.
                List<ResourceType> resourceTypes = new List<ResourceType>(16);
                int entryCount = materialsToDisplay.getEntryCount();

                for (int i = 0; i < entryCount; ++i)
                {
                    EntityAmount entry = materialsToDisplay.getEntry(i);

                    for (int j = 0; j < entry.getAmount(); ++j)
                        resourceTypes.Add(entry.getResourceType());
                }

                float radius = 1;
                StructureType sType = getBuildableType() as StructureType;

                if (sType != null)
                {
                    Vector2i cellSize = sType.getCellSize();
                    // Props scatter within half of the smaller cell dimension. A 3x5 structure
                    // gives a radius of 1.5.
                    radius = Mathf.Min(cellSize.x, cellSize.y) * 0.5f;
                }

                // For example, at progress 0.4, remaining is 0.6, and 0.6 × 5 entries rounds to 3.
                // The loop then shows entries 2 to 4 from the end of the list.
                int displayedEntryCount = Mathf.RoundToInt(remaining * resourceTypes.Count);

                for (int i = resourceTypes.Count - displayedEntryCount; i < resourceTypes.Count; ++i)
                {
                    // Seeded by entity id plus index, so every redraw puts each prop in the same
                    // position and rotation.
                    RandomGenerator random = new RandomGenerator(getId() + i);
                    GameObject resourceObject = GameObject.Instantiate(resourceTypes[i].getModel(0));
                    resourceObject.transform.SetParent(mConstructionMaterialProps.transform, false);
                    resourceObject.transform.position = getPosition() + random.rangeFlatVector(radius);
                    resourceObject.transform.rotation = Quaternion.Euler(0, random.range(0f, 360f), 0);
                }

                mConstructionMaterialProps.setLayerRecursive(GameConstants.StructurePropsLayerIndex);
            }
        }

        public virtual List<Resource> recycle()
        {
            return createRecycledMaterials();
        }

        /// <summary>
        /// Chance passed to randomBool for each material unit when a finished structure is
        /// recycled.
        /// </summary>
        private const float RecycleRecovery = 0.6f;

        private List<Resource> createRecycledMaterials()
        {
            List<Resource> spawnedResources = new List<Resource>();
            // Starts from the delivered materials: the costs minus whatever is still pending.
            EntityAmounts addedConstructionMaterials = getBuildableType().getCosts().clone();

            if (mBuildableSaveState.PendingConstructionMaterials != null)
            {
                addedConstructionMaterials.remove(mBuildableSaveState.PendingConstructionMaterials);
            }

            // In case the recycled buildable isn't built, we want to generate the _same_ number of resource types, but if
            // it is, some of them may be lost.
            RandomGenerator random = new RandomGenerator(getId());
            int resourceCount = 0;

            List<ResourceType> resourceTypes = new List<ResourceType>();

            // First spawn all added construction materials
            for (int i = 0; i < addedConstructionMaterials.getEntryCount(); i++)
            {
                EntityAmount amount = addedConstructionMaterials.getEntry(i);

                for (int j = 0; j < amount.getAmount(); j++)
                {
                    // An unfinished structure returns every delivered unit. A finished one keeps a
                    // unit only when randomBool(RecycleRecovery) succeeds.
                    if (!isBuilt() || random.randomBool(RecycleRecovery))
                    {
                        // Spawns a resource. Caller can choose to put it in queue, haul it to a stockpile, etc.
                        resourceTypes.Add(amount.getResourceType());
                    }
                    resourceCount++;
                }
            }

            // Placement uses the shared singleton generator rather than the seeded one, so drop
            // positions are not fixed by the id.
            for (int i = 0; i < resourceTypes.Count; ++i)
                spawnedResources.Add(EntityManager.CurrentInstance.createResourceOnFloor(resourceTypes[i], getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(getMaxHalfSize())));

            // Held items are dropped as well as the recovered materials.
            dropAllItems();

            return spawnedResources;
        }

        public BuildableType getBuildableType()
        {
            return (BuildableType)getEntityType();
        }

        public virtual bool increaseRecycleProgress(float amount, ref List<Resource> spawnedResources)
        {
            // Recycle progress can change the model, because getModel feeds it back as 1 -
            // progress. Anchors are updated only when the model was actually replaced.
            mBuildableSaveState.RecycleProgress += amount;

            if (refreshModel())
                updateAnchors();

            if (mBuildableSaveState.RecycleProgress >= 1)
            {
                // Clamping to 1 is what lets isRecycled test for exact equality.
                mBuildableSaveState.RecycleProgress = 1;
                spawnedResources = recycle();
                GameGuiManager.CurrentInstance.requestRefresh(this);
                return true;
            }
            else
                return false;
        }

        protected virtual void updateAnchors() { }

        public float getRecycleProgress()
        {
            return mBuildableSaveState.RecycleProgress;
        }

        public bool isRecycled()
        {
            return mBuildableSaveState.RecycleProgress == 1;
        }

        //! Used for deciding variant for e.g. fences.
        public int getVariant()
        {
            return mBuildableSaveState.Variant;
        }

        /// <summary>
        /// Chooses a model in this order. A built structure with a fill model uses the fill model
        /// by resource count. During recycling, the construction model runs backwards. While under
        /// construction, or when a wall model is set, the construction model uses the current
        /// progress. Otherwise the damaged model follows condition.
        /// </summary>
        public override GameObject getModel()
        {
            BuildableType buildableType = getBuildableType();

            //What PhysicalEntity does is return a model, and the caller instantiates it and
            //parents it.

            if (isBuilt() && buildableType.hasFillModel())
                return buildableType.getFillModel(countResources(), mBuildableSaveState.Variant);
            else if (mBuildableSaveState.RecycleProgress > 0)
                return buildableType.getConstructionModel(1 - mBuildableSaveState.RecycleProgress, mBuildableSaveState.Variant, mBuildableSaveState.WallModel);
            else if (mBuildableSaveState.BuildProgress < 1 || mBuildableSaveState.WallModel != WallModel.Count)
                return buildableType.getConstructionModel(mBuildableSaveState.BuildProgress, mBuildableSaveState.Variant, mBuildableSaveState.WallModel);
            else
                return buildableType.getDamagedModel(getConditionValue(), mBuildableSaveState.Variant);
        }

        public override void onSpawn()
        {
            initRepeatContextActions();
        }

        public void generateBuildTask()
        {
            if (isBuilt())
                return;

            TaskManager taskManager = TaskManager.CurrentInstance;

            // At most one build task targets a given buildable at a time.
            if (taskManager.anyTasksTargeting<TaskBuild>(new TaskTarget(this)))
                return;

            // Integer division. For example, with 25 residents and 10 people per task, the limit
            // is 1 + 2 = 3 build tasks for this buildable type.
            int maxTasksForThisBuildable = 1 + EntityManager.CurrentInstance.getResidentCount()/getBuildableType().getPeoplePerBuildTask();

            if ((taskManager.countBuildTasks(getBuildableType()) < maxTasksForThisBuildable))
                TaskManager.CurrentInstance.createEntityTask<TaskBuild>(this);
        }

        protected void updateConditionDecay(float timeStep)
        {
            if (isBuilt())
            {
                // Decay per tick is timeStep divided by the decay time. A 600-second decay time
                // and a 0.5-second step remove 1/1200 of condition. A zero or negative decay time
                // disables decay.
                float conditionDecayTime = getBuildableType().getConditionDecayTime();

                if (conditionDecayTime > 0)
                    this.decayCondition(timeStep / conditionDecayTime);
            }
        }

        public void decayCondition(float amount)
        {
            // Operational state is captured before the decay so that overrides of onConditionDecay
            // can detect a change across it.
            bool wasOperational = this.isOperational();

            mCondition.decay(amount);

            onConditionDecay(wasOperational);
        }

        protected virtual void onConditionDecay(bool wasOperational)
        {

        }

        public Stat getCondition()
        {
            return mCondition;
        }

        protected float getConditionValue()
        {
            return mCondition.getValue();
        }

        /// <summary>
        /// Default targeting ignores the targeter's position. Subclasses can override it to pick a
        /// point relative to the approaching worker.
        /// </summary>
        public virtual Vector3 getDynamicTargetingPosition(Vector3 targeterPosition)
        {
            return getTargetingPosition();
        }

        public virtual Vector3 getConstructionPosition(Vector3 targeterPosition)
        {
            return getPosition();
        }

        /// <summary>
        /// Starting the sound does nothing while a slot is already held, so only the first builder
        /// starts it.
        /// </summary>
        public void addBuilder()
        {
            startBuildingSound();
            mBuildableSaveState.BuilderCount++;
        }

        public void removeBuilder()
        {
            mBuildableSaveState.BuilderCount--;

            if (mBuildableSaveState.BuilderCount == 0)
                stopBuildingSound();
        }

        private void startBuildingSound()
        {
            if (mBuildingSoundSlotIndex == -1)
            {
                SfxDefinition buildingSound = AudioList<AudioListGame>.Instance.Building;

                if (buildingSound != null)
                    mBuildingSoundSlotIndex = SfxPlayer.Instance.play3D(buildingSound, getPosition(), AudioFlags.Loop | AudioFlags.Fade);
            }
        }

        private void stopBuildingSound()
        {
            if (mBuildingSoundSlotIndex != -1)
            {
                SfxPlayer.Instance.stop(mBuildingSoundSlotIndex, AudioFlags.Loop | AudioFlags.Fade);
                mBuildingSoundSlotIndex = -1;
            }
        }

        /// <summary>
        /// High-priority buildables show a yellow sign. WarningSign.Count means no sign.
        /// </summary>
        protected override WarningSign calculateWarningSign(ref Color color)
        {
            if (isHighPriority())
            {
                color = GuiSettings.Instance.BarYellow;
                return WarningSign.HighPriority;
            }

            return WarningSign.Count;
        }
    }
}
