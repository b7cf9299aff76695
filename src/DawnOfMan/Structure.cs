/*
 * Represents a placed building across its whole life. initState fills a new structure's save state
 * from its parameters. init and onBuilt rebuild the runtime-only fields (navigation blocking,
 * doors, anchors, model, effects) from that save state, and destroy and recycle undo the
 * navigation changes. tick and update drive crafting through the CraftQueue, gate timers, fire and
 * fuel, repeat-task creation and watchtower attacks. Walls choose their model and rotation from
 * the walls and gates found in the surrounding 3x3 grid of placement cells, and they re-orient
 * their neighbours when placed or recycled. Delivered resources are routed by MaterialPurpose to
 * crafting, construction, repair, animal keeping or fuel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;
using System.Linq;

namespace DawnOfMan
{
    public class Structure : Buildable
    {
        #region Variables

        /// <summary>
        /// Holds the fields of a structure that persist. The constructor attaches it to
        /// mBuildableSaveState as DerivedState, so these values travel with the buildable state.
        /// Everything else in the class is rebuilt in init. Timers here are counted down by the
        /// timeStep passed to tick.
        /// </summary>
        public class StructureSaveState
        {
            /// <summary>
            /// Starts as the type's repair costs (see initState and resetRepairMaterials).
            /// addRepairMaterial removes each delivered resource type from it, and it is null when
            /// the type has no repair costs.
            /// </summary>
            public EntityAmounts PendingRepairMaterials;
            public TaskRef KeepAnimalsTask;
            /// <summary>
            /// Null unless the type has recipes or produced transports. Many wrappers check for
            /// null, but craft, cancelCrafting, getCraftRecipe, hasCraftRecipe,
            /// calculatePredictedFreeSpace and the two active callbacks use it directly, so they
            /// require a crafting structure.
            /// </summary>
            public CraftQueue CraftQueue;
            /// <summary>
            /// Time left on the current fire, set to FireTime by startFire and counted down in
            /// updateFireParticles. Any positive value makes isFireActive true, which is why
            /// fireDone sets Mathf.Epsilon to end the fire on the next tick.
            /// </summary>
            public float FireTimer = 0;
            /// <summary>
            /// Mine-only amounts: initState sets both to the type's produced resource amount, and
            /// onBuilt adds the minable's amount to both. For example, 100 from the type plus 400
            /// from the minable gives 500 left of 500 total.
            /// </summary>
            public int ResourcesLeft = 0;
            public int TotalResources = 0;
            /// <summary>
            /// Gate state; defaults to open so a newly placed gate starts passable.
            /// </summary>
            public bool Open = true;
            /// <summary>
            /// Time accumulated towards the next watchtower shot; updateAttack subtracts one
            /// cooldown per shot and keeps the remainder.
            /// </summary>
            public float AttackTime = 0;
            /// <summary>
            /// Round-robin index of the slot whose occupant gets the next shot, wrapped by the slot
            /// count.
            /// </summary>
            public int AttackerIndex = 0;
            /// <summary>
            /// Index of the anchor handed out last; nextHumanAnchor advances it before reading, so
            /// with three anchors the calls return 1, 2, 0, 1 and so on.
            /// </summary>
            public int NextHumanAnchor = 0;
            /// <summary>
            /// Set after the first recursive wall orientation, so later init calls do not re-orient
            /// this wall and its neighbours again.
            /// </summary>
            public bool Orientated = false;
            /// <summary>
            /// Set by onTotallyDamaged; from then on attackDamage ignores hits and returns false.
            /// </summary>
            public bool TotallyDamaged = false;
            /// <summary>
            /// Seconds until the gate may be toggled again; setOpen sets it to 5 and refuses to act
            /// until updateGateTimers has clamped it back to exactly 0.
            /// </summary>
            public float GateCooldownTime = 0;
            /// <summary>
            /// Delay before the door node follows a toggle: 2 seconds when opening, 3 when closing.
            /// updateGateTimers applies the node change when it runs out.
            /// </summary>
            public float GateEffectTime = 0;
            /// <summary>
            /// Bridge length along getDirection(). It sizes the collider, the bridge model, the
            /// bounding box and the end node position, and it locates the far targeting point.
            /// </summary>
            public float Length = 0;
            /// <summary>
            /// Number of addCrafter calls not yet matched by removeCrafter; init restarts the
            /// crafting animation when it is positive.
            /// </summary>
            public int CrafterCount = 0;
        }

        /// <summary>
        /// Created for every structure in the constructor but only enabled for fireplaces in init.
        /// initState sets it to 0.5, just below the 0.6 that isFueled requires.
        /// </summary>
        private Stat mFuel; 

        /// <summary>
        /// Defaults to the structure position in init. updateAnchors replaces it with the
        /// TargetAnchor position, and initDoors sets it to the node inside a non-gate door.
        /// </summary>
        private Vector3 mTargetingPosition;

        /// <summary>
        /// Navigation node at the door anchor processed last by initDoors. Gates toggle it with
        /// Open, and destroy reactivates it.
        /// </summary>
        private NavigationNode mDoorNode;
        
        /// <summary>
        /// Intermediate nodes created by createBridgeNodes; removeBridgeCollider unlinks the first
        /// and last from the end nodes and destroys them all.
        /// </summary>
        private List<NavigationNode> mBridgeNodes;
        private GameObject mBridgeColliderObject;

        /// <summary>
        /// Anchor objects found by text tag under the current child model; updateAnchors refreshes
        /// them after each model change.
        /// </summary>
        private GameObject mTargetAnchor;
        /// <summary>
        /// Door anchors taken from the type's first model, not from the live instance. Their
        /// positions are therefore local and are converted with mChildObject.transform wherever
        /// they are used.
        /// </summary>
        private GameObject[] mDoors;
        private GameObject[] mResourceAnchors;
        private GameObject[] mHumanAnchors;
        private GameObject[] mBlockNodeAnchors;
        /// <summary>
        /// Parent of the visible-storage props; updateVisibleStorage destroys and recreates it on
        /// every refresh.
        /// </summary>
        private GameObject mStorageProps;

        /// <summary>
        /// Set when setNodesActive(false) blocks the footprint, so destroy and restoreNavNodes know
        /// to reactivate it. removeGateWalls clears it on the walls it removes, so their cells are
        /// not reactivated through this flag.
        /// </summary>
        private bool mRestoreNavNodes = false;

        /// <summary>
        /// Condition below 0.25 makes isOperational false; onConditionDecay calls onNotOperational
        /// when a decay crosses this line.
        /// </summary>
        private const float MinOperationalCondition = 0.25f;
        
        /// <summary>
        /// Length of a fire started by startFire, in the same units as timeStep.
        /// </summary>
        private const float FireTime = 60;
        
        /// <summary>
        /// Grid step used for wall neighbour cells and for the two side cells of a gate.
        /// </summary>
        public const float PlacementCellSize = 2;

        /// <summary>
        /// Vertical spacing between visible-storage prop layers.
        /// </summary>
        private const float LayerHeight = 0.333f;
        
        /// <summary>
        /// Layer thresholds for updateVisibleStorage. A resource index past StorageLayers[n] moves
        /// to layer n+1, only every StorageLayerSkip[n]-th index gets a prop, and
        /// StorageLayerRadius[n] shrinks the scatter. The result is a tapering pile: indices 0-10
        /// all show, 11-18 show the even ones, 19-29 show multiples of 3, and 30-40 show multiples
        /// of 4.
        /// </summary>
        private static readonly int[] StorageLayers = {10, 18, 29, 40};
        private static readonly int[] StorageLayerSkip = {1, 2, 3, 4};
        private static readonly float[] StorageLayerRadius = {1, 0.75f, 0.5f, 0.25f};

        /// <summary>
        /// True between setTransitionShader and setStaticShader; setTransition does nothing
        /// otherwise.
        /// </summary>
        private bool mTransitioning = false;
        /// <summary>
        /// Texture set currently applied as static textures. setTransitionShader skips when asked
        /// for this same set, and onConditionDecay reapplies it after a snow model refresh.
        /// </summary>
        private TextureSet mTextureSet = TextureSet.Regular;

        /// <summary>
        /// -1 means no fire loop is playing; updateFireParticles starts and stops the loop based on
        /// whether fire particles exist.
        /// </summary>
        private int mFireSoundId = -1;
        private ParticleWrapper mFireParticles = null;
        
        /// <summary>
        /// Created lazily on the first crafting progress. It stays null when the type has no
        /// crafting particles, so increaseRecipeCraftingProgress retries each time.
        /// </summary>
        private ParticleWrapper mCraftingParticles = null;

        /// <summary>
        /// -1 means no crafting loop is playing; startCraftingSound and stopCraftingSound use this
        /// as their guard.
        /// </summary>
        private int mCraftingSoundSlotIndex = -1;

        private StructureSaveState mStructureSaveState = new StructureSaveState();

        #endregion

        #region Construction
    
        /// <summary>
        /// Attaches the structure-specific save state before anything else touches it. The fuel
        /// stat exists on every structure so the fields above are never null.
        /// </summary>
        public Structure()
        {
            mBuildableSaveState.DerivedState = mStructureSaveState;

            mFuel = addStat(StatType.Fuel, Icon.Fuel, WarningSign.Count);
        }

        /// <summary>
        /// Fills the save state for a new structure. The wall model and bridge length come from the
        /// parameters and are written before base.initState; the craft queue, repair list, variant,
        /// mine amounts and fuel are set after it.
        /// </summary>
        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            mBuildableSaveState.WallModel = parameters.getWallModel();
            mStructureSaveState.Length = parameters.getLength();
            
            base.initState(entityId, entityType, parameters);

            StructureType structureType = (StructureType) entityType;
            
            EntityTypeRef<Recipe>[] recipes = getStructureType().getRecipes();
            EntityTypeRef<TransportType>[] producedTransports = getStructureType().getProducedTransports();

            // The queue is created when the type has recipes, produced transports, or both.
            // Otherwise CraftQueue stays null and every crafting path that checks it is skipped.
            if (recipes != null || producedTransports != null)
            {
                mStructureSaveState.CraftQueue = new CraftQueue(recipes, producedTransports);
                
                if (recipes != null)
                {
                    // EnableContinousRecipes on the structure marks every recipe continuous. The
                    // next loop also marks recipes flagged ContinousByDefault, so a recipe ends up
                    // continuous if either flag applies.
                    if (hasAnyFlag(EntityFlags.EnableContinousRecipes))
                    {
                        for (int i = 0; i < recipes.Length; i++)
                        {
                            mStructureSaveState.CraftQueue.setRecipeContinuous(i, true);
                        }
                    }

                    for (int i = 0; i < recipes.Length; i++)
                    {
                        Recipe recipe = recipes[i].Value;

                        if (recipe.hasAnyFlag(EntityFlags.ContinousByDefault))
                        {
                            mStructureSaveState.CraftQueue.setRecipeContinuous(i, true);
                        }
                    }
                }
            }

            // Pending repair starts at the type's full repair costs. It stays null when there are
            // none, which isPendingRepairMaterial treats as nothing pending.
            EntityAmounts repairCosts = getStructureType().getRepairCosts();

            if (repairCosts != null)
            {
                mStructureSaveState.PendingRepairMaterials = repairCosts.clone();
            }

            int variant = parameters.getVariant();

            // -1 requests a random variant drawn with the type's variant count; any other value is
            // used as given.
            if (variant == -1)
            {
                mBuildableSaveState.Variant = Singleton<RandomGenerator>.Instance.range(structureType.getVariantCount());
            }
            else
            {
                mBuildableSaveState.Variant = variant;
            }
            
            // Mines start with the produced resource amount of their type; onBuilt later adds the
            // amount of the minable found at the site.
            if (hasAnyFlag(EntityFlags.Mine))
            {
                mStructureSaveState.ResourcesLeft = getStructureType().getProducedResource().getAmount();
                mStructureSaveState.TotalResources = mStructureSaveState.ResourcesLeft;
            }

            mFuel.setValue(0.5f);

            // Placing a gate removes any wall standing on its centre or on either side cell, since
            // the gate occupies those three cells.
            if (hasAnyFlag(EntityFlags.Gate))
            {
                removeGateWalls();
            }
        }

        /// <summary>
        /// Goes through setOpen, so the built check and the cooldown still apply.
        /// </summary>
        public void toggleOpen()
        {
            setOpen(!mStructureSaveState.Open);
        }

        public bool isOpen()
        {
            return mStructureSaveState.Open;
        }

        /// <summary>
        /// Jumps the door animation straight to the last frame that matches the saved Open state,
        /// so a loaded gate shows the right pose without replaying the animation or its sound.
        /// </summary>
        private void initGateDoors()
        {
            AnimationType animationType;

            if (mStructureSaveState.Open)
            {
                animationType = AnimationType.Open;
            }
            else
            {
                animationType = AnimationType.Close;
            }

            playLastFrame(animationType);
        }

        /// <summary>
        /// Ignored until the gate is built, while the cooldown is running, or when the state is
        /// unchanged. It only flips Open, plays sound and animation and starts both timers. The
        /// door node itself changes later in updateGateTimers; for example, closing blocks the node
        /// after 3 seconds and allows another toggle after 5.
        /// </summary>
        public void setOpen(bool open)
        {
            if (isBuilt() && mStructureSaveState.GateCooldownTime == 0)
            {
                if (open != mStructureSaveState.Open)
                {
                    mStructureSaveState.Open = open;
                     
                    Singleton<SfxPlayer>.Instance.play3D(open ? AudioList<AudioListGame>.Instance.GateOpen : AudioList<AudioListGame>.Instance.GateClose, getPosition());

                    AnimationType animationType;

                    if (open)
                    {
                        animationType = AnimationType.Open;
                    }
                    else
                    {
                        animationType = AnimationType.Close;
                    }

                    playAnimation(animationType, WrapMode.ClampForever);

                    mStructureSaveState.GateCooldownTime = 5;
                    mStructureSaveState.GateEffectTime = open ? 2 : 3;
                }
            }
        }

        /// <summary>
        /// Rebuilds runtime state from the saved state, and the order of steps matters. The
        /// footprint is blocked before initDoors so that the door and inside nodes it activates are
        /// not blocked again. orientate runs before refreshModel so the chosen wall model is used.
        /// updateAnchors follows refreshModel because anchors are searched in the new model.
        /// </summary>
        public override void init()
        {
            base.init();

            // Any build progress means construction has started, so the foundations and blocked
            // nodes that increaseBuildProgress created on the first progress are restored here.
            if (mBuildableSaveState.BuildProgress > 0)
            {
                addFoundations();
                
                if (!hasAnyFlag(EntityFlags.NoCollision))
                {
                    setNodesActive(false);
                }
            }

            // Doors and the bridge collider only belong to finished structures that are not being
            // taken down.
            if (isBuilt() && !isBeingRecycled())
            {
                initDoors();

                addBridgeCollider();
            }
            
            // Default targeting point; updateAnchors below replaces it when the model has a
            // TargetAnchor.
            mTargetingPosition = getPosition();

            // Marks the footprint nodes with the Structure flag, plus SightBlocker for walls and
            // gates; destroy removes the same flags.
            setNodeFlags(getNodeFlags(), true);

            // A fire that was burning when saved gets its particles back; the sound follows in
            // updateFireParticles.
            if (mStructureSaveState.FireTimer > 0)
            {
                startFireParticles();
            }

            mFuel.setEnabled(hasAnyFlag(EntityFlags.Fireplace));

            if (mStructureSaveState.CraftQueue != null)
            {
                mStructureSaveState.CraftQueue.init(this);
            }

            orientate();

            refreshModel();

            updateAnchors();

            // Deactivates the navigation nodes under every BlockNodeAnchor of the current model;
            // destroy reverses this.
            setBlockedNodeAnchors(true);

            if (hasAnyFlag(EntityFlags.Gate))
            {
                initGateDoors();
            }

            // Requests a refresh of the craft props after the model and anchors exist.
            if (mStructureSaveState.CraftQueue != null)
            {
                mStructureSaveState.CraftQueue.requestUpdateCraftProps();
            }
            
            updateVisibleStorage();

            // Unbuilt structures are always snapped, and built ones only when their type asks for
            // it.
            if (hasAnyFlag(EntityFlags.SnapPartsToFloor) || getBuildProgress() == 0)
            {
                snapPartsToFloor(mChildObject);
            }

            // Crafters that were working when saved keep the crafting animation running.
            if (mStructureSaveState.CrafterCount > 0)
            {
                startCraftingAnimation();
            }
        }

        /// <summary>
        /// Every structure marks its nodes as Structure. Walls and gates also block sight, and an
        /// open gate removes the sight blocker from its door node in updateGateTimers.
        /// </summary>
        private NodeFlags getNodeFlags()
        {
            NodeFlags nodeFlags = NodeFlags.Structure;

            if (hasAnyFlag(EntityFlags.Wall | EntityFlags.Gate))
            {
                nodeFlags |= NodeFlags.SightBlocker;
            }

            return nodeFlags;
        }

        /// <summary>
        /// Re-reads every anchor from the current child model. Callers run this after refreshModel
        /// reports a change, since the cached objects belong to the model that was replaced.
        /// </summary>
        protected override void updateAnchors()
        {
            mResourceAnchors = Util.getObjectsWithTextTag(mChildObject, "ResourceAnchor");
            mHumanAnchors = Util.getObjectsWithTextTag(mChildObject, "HumanAnchor");
            mBlockNodeAnchors = Util.getObjectsWithTextTag(mChildObject, "BlockNodeAnchor");
            
            mTargetAnchor = Util.getObjectWithTextTag(mChildObject, "TargetAnchor");

            if (mTargetAnchor != null)
            {
                mTargetingPosition = mTargetAnchor.transform.position;
            }
        }
        
        /// <summary>
        /// Opens passages into the blocked footprint. For a gate, the door node follows the Open
        /// state. For other structures, the door node and the node two units back along the door's
        /// forward direction are activated, and the inner node becomes the targeting point. With
        /// several doors, mDoorNode and the targeting point end up at the last one. FakeDoors keeps
        /// mDoors set but skips all node changes.
        /// </summary>
        private void initDoors()
        {
            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

            mDoors = Util.getObjectsWithTextTag(getStructureType().getModel(0), "DoorAnchor");

            if (mDoors != null)
            {
                if (!hasAnyFlag(EntityFlags.FakeDoors))
                {
                    for (int i = 0; i < mDoors.Length; i++)
                    {
                        GameObject door = mDoors[i];

                        // Anchor positions are local to the model, so they are converted to world
                        // space through the instance's child transform.
                        Vector3 position = mChildObject.transform.TransformPoint(door.transform.position);
                        Vector3 direction = mChildObject.transform.TransformDirection(door.transform.forward);

                        mDoorNode = navigationGraph.getNode(position);
                        NavigationNode insideNode = navigationGraph.getNode(position - direction * 2);

                        if (hasAnyFlag(EntityFlags.Gate))
                        {
                            mDoorNode.setActive(mStructureSaveState.Open);
                        }
                        else
                        {
                            mTargetingPosition = insideNode.getPosition();
                            
                            mDoorNode.setActive(true);
                            insideNode.setActive(true);
                        }
                    }
                }
            }

            // Cached nearest walkable node; tick recomputes it whenever the cached node becomes
            // inactive.
            mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
        }

        /// <summary>
        /// Undoes what init and onBuilt did to the navigation graph before base.destroy runs. This
        /// must come first because setBlockedNodeAnchors throws once the structure counts as
        /// destroyed. A second destroy call throws instead of reactivating nodes twice.
        /// </summary>
        public override void destroy()
        {
            if (isDestroyed())
            {
                throw new Exception("Trying to destroy already destroyed structure: " + getEntityType().getId());
            }

            // Reactivates the footprint only if this structure blocked it and nothing cleared the
            // flag since.
            if (mRestoreNavNodes)
            {
                setNodesActive(true);
            }

            setNodeFlags(getNodeFlags(), false);

            // The door node is reactivated even for a closed gate, so the cell is walkable after
            // the gate is gone.
            if (mDoorNode != null)
            {
                mDoorNode.setActive(true);
            }

            setBlockedNodeAnchors(false);

            stopCraftingSound();
            stopCraftingParticles();
            
            stopFireParticles();

            // Fades out the fire loop and clears its id, so no handle is left pointing at a
            // stopped sound.
            if (mFireSoundId != -1)
            {
                Singleton<SfxPlayer>.Instance.stop(mFireSoundId, AudioFlags.Fade, 1f);
                mFireSoundId = -1;
            }
            
            mResourceAnchors = null;

            base.destroy();
        }

        /// <summary>
        /// Besides the base recycling, an unfinished structure removes its construction
        /// foundations. A wall makes the walls around it re-pick their model without itself,
        /// non-recursively and with no extra wall.
        /// </summary>
        public override List<Resource> recycle()
        {
            List<Resource> spawnedResources = base.recycle();

            if (!isBuilt())
            {
                // Remove tempslope that exists for construction
                if (!hasAnyFlag(EntityFlags.Mine | EntityFlags.Bridge))
                {
                    TransientSingleton<TerrainManager>.CurrentInstance.removeFoundations(getCellBounds());
                }
            }

            if (hasAnyFlag(EntityFlags.Wall))
            {
                // Returns the walls or gates in the 3x3 cells around this one, including the
                // centre cell.
                Structure[,] neighbourWalls = getNeighbourWallsOrgates(null);

                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Structure neighbourWall = neighbourWalls[i, j];

                        if (neighbourWall != null)
                        {
                            if (neighbourWall.hasAnyFlag(EntityFlags.Wall))
                            {
                                neighbourWall.orientateWallPrivate(false, null);
                            }
                        }
                    }
                }
            }

            return spawnedResources;
        }

        /// <summary>
        /// On the first recycle step (progress still 0), the bridge collider and bridge nodes are
        /// removed and the GUI is refreshed so the structure's panel reflects the teardown.
        /// </summary>
        public override bool increaseRecycleProgress(float amount, ref List<Resource> spawnedResources)
        {
            if (mBuildableSaveState.RecycleProgress == 0)
            {
                removeBridgeCollider();

                TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
            }

            return base.increaseRecycleProgress(amount, ref spawnedResources);
        }

        /// <summary>
        /// On the first build step (progress still 0), the foundations are laid and the footprint
        /// is blocked; init repeats the same for saved structures that already have progress.
        /// </summary>
        public override bool increaseBuildProgress(float amount)
        {
            if (mBuildableSaveState.BuildProgress == 0)
            {
                addFoundations();

                if (!hasAnyFlag(EntityFlags.NoCollision))
                {
                    setNodesActive(false);
                }
            }
            
            return base.increaseBuildProgress(amount);
        }
        
        /// <summary>
        /// Ordinary structures get a dirt foundation over their cell bounds. The third argument is
        /// false for water-placed types, and the last value is 1 for walls and -1 otherwise.
        /// Bridges instead get one unit-sized cut at each end: at the position and Length along the
        /// direction.
        /// </summary>
        private void addFoundations()
        {
            if (!hasAnyFlag(EntityFlags.Mine | EntityFlags.Bridge))
            {
                TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(getCellBounds(), TerrainTexture.Dirt, !hasAnyFlag(EntityFlags.WaterPlacement), hasAnyFlag(EntityFlags.Wall) ? 1f : -1f);
            }

            if (hasAnyFlag(EntityFlags.Bridge))
            {
                // Add terrain cutout around start and end of bridge
                TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(new Bounds(getPosition(), Constants.Vector3One), TerrainTexture.Dirt, false, -1);
                TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(new Bounds(getPosition() + getDirection() * mStructureSaveState.Length, Constants.Vector3One), TerrainTexture.Dirt, false, -1);
            }
        }

        /// <summary>
        /// Runs the recursive wall orientation once per wall and records that in the save state;
        /// non-walls do nothing.
        /// </summary>
        public void orientate()
        {
            if (hasAnyFlag(EntityFlags.Wall))
            {
                if (!mStructureSaveState.Orientated)
                {
                    orientateWallPrivate(true, null);

                    mStructureSaveState.Orientated = true;
                }
            }
        }

        /// <summary>
        /// Checks whether the object's yaw is within 0.1 degrees of 45, 135, 225 or 315. For
        /// example, 44.95 counts as diagonal and 90 does not.
        /// </summary>
        public static bool isDiagonal(GameObject obj)
        {
            float yRot = Mathf.Abs(obj.transform.rotation.eulerAngles.y);
            return Mathf.Abs(yRot - 45) < .1f || Mathf.Abs(yRot - 135) < .1f || Mathf.Abs(yRot - 225) < .1f || Mathf.Abs(yRot - 315) < .1f;
        }

        /// <summary>
        /// Samples a 3x3 grid of cells 2 units apart centred on this structure. Entry [i,j] is
        /// offset by ((i-1)*2, 0, (j-1)*2), so [0,1] is -x, [2,1] is +x, [1,0] is -z, [1,2] is +z
        /// and [1,1] is the structure's own cell. extraWall is passed through to anyWallNear.
        /// </summary>
        private Structure[,] getNeighbourWallsOrgates(Structure extraWall)
        {
            float wallLength = PlacementCellSize;

            Structure[,] neighbourWalls = new Structure[3, 3];

            Vector3 position = getPosition();

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Structure neighbourWall = anyWallNear(position + new Vector3(-wallLength + i * wallLength, 0, -wallLength + j * wallLength), extraWall);
                    
                    neighbourWalls[i, j] = neighbourWall;
                }
            }

            return neighbourWalls;
        }

        /// <summary>
        /// Chooses the wall model and yaw from the four orthogonal neighbours and, for diagonals,
        /// the corner cells. In recursive mode the neighbours first re-orient themselves with this
        /// wall passed as extraWall, so they see it even if the entity list would not report it.
        /// The sentinel WallModel.Count means no special model; it is also the value stored for a
        /// plain straight wall.
        /// </summary>
        private void orientateWallPrivate(bool recursive, Structure extraWall)
        {
            if (hasAnyFlag(EntityFlags.Wall))
            {
                Structure[,] neighbourWalls = getNeighbourWallsOrgates(extraWall);

                if (recursive)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            Structure neighbourWall = neighbourWalls[i, j];

                            if (neighbourWall != null)
                            {
                                if (neighbourWall.hasAnyFlag(EntityFlags.Wall))
                                {
                                    neighbourWall.orientateWallPrivate(false, this);
                                }
                            }
                        }
                    }
                }

                // Checks run from the most connected shape down: three or more orthogonal
                // neighbours, then diagonal, then corner, then straight. Each later stage runs
                // only while the model is still the sentinel.
                float newRot = 0;
                WallModel wallModel = WallModel.Count;
                int count = 0;

                if (neighbourWalls[0, 1] != null)
                {
                    count++;
                }

                if (neighbourWalls[2, 1] != null)
                {
                    count++;
                }

                if (neighbourWalls[1, 0] != null)
                {
                    count++;
                }

                if (neighbourWalls[1, 2] != null)
                {
                    count++;
                }

                // The rotation points at the missing side. Missing -x gives 90, missing +z gives
                // 180, and missing +x gives 270. When +x is present and -z is missing, or when all
                // four neighbours are present, the rotation is 0.
                if (count >= 3)
                {
                    wallModel = WallModel.Triple;

                    if (neighbourWalls[0, 1] == null)
                    {
                        newRot = 90;
                    }
                    else if (neighbourWalls[1, 2] == null)
                    {
                        newRot = 180;
                    }
                    else if (neighbourWalls[2, 1] != null)
                    {
                        newRot = 0;
                    }
                    else
                    {
                        newRot = 270;
                    }
                }

                if (wallModel == WallModel.Count)
                {
                    // An L of two orthogonal neighbours plus one of the two corner cells off that
                    // L counts as a diagonal run. For example, neighbours at -x and -z with the
                    // corner at (-x,+z) or (+x,-z) give Diagonal at 270.
                    if (neighbourWalls[0, 1] != null && neighbourWalls[1, 0] != null && (neighbourWalls[0, 2] != null || neighbourWalls[2, 0] != null))
                    {
                        wallModel = WallModel.Diagonal;
                        newRot = 270;
                    }
                    else if (neighbourWalls[2, 1] != null && neighbourWalls[1, 0] != null && (neighbourWalls[2, 2] != null || neighbourWalls[0, 0] != null))
                    {
                        wallModel = WallModel.Diagonal;
                        newRot = 180;
                    }
                    else if (neighbourWalls[2, 1] != null && neighbourWalls[1, 2] != null && (neighbourWalls[2, 0] != null || neighbourWalls[0, 2] != null))
                    {
                        wallModel = WallModel.Diagonal;
                        newRot = 90;
                    }
                    else if (neighbourWalls[1, 2] != null && neighbourWalls[0, 1] != null && (neighbourWalls[0, 0] != null || neighbourWalls[2, 2] != null))
                    {
                        wallModel = WallModel.Diagonal;
                        newRot = 0;
                    }
                }

                if (wallModel == WallModel.Count)
                {
                    // Two orthogonal neighbours at right angles without the diagonal corner give a
                    // 90 degree corner, rotated to face the pair.
                    if (neighbourWalls[0, 1] != null && neighbourWalls[1, 0] != null)
                    {
                        wallModel = WallModel.Corner90;
                        newRot = 270;
                    }
                    else if (neighbourWalls[2, 1] != null && neighbourWalls[1, 0] != null)
                    {
                        wallModel = WallModel.Corner90;
                        newRot = 180;
                    }
                    else if (neighbourWalls[2, 1] != null && neighbourWalls[1, 2] != null)
                    {
                        wallModel = WallModel.Corner90;
                        newRot = 90;
                    }
                    else if (neighbourWalls[1, 2] != null && neighbourWalls[0, 1] != null)
                    {
                        wallModel = WallModel.Corner90;
                        newRot = 0;
                    }
                }

                // A straight wall with a neighbour on the z axis turns 90 degrees; an isolated
                // wall or one with only x-axis neighbours stays at 0.
                if (wallModel == WallModel.Count)
                {
                    if (neighbourWalls[1, 0] != null || neighbourWalls[1, 2] != null)
                    {
                        newRot = 90;
                    }
                }

                // Rotation is reapplied every time, but the model is only rebuilt, and the anchors
                // re-read, when the stored wall model actually changes.
                mObject.transform.rotation = Quaternion.Euler(0, newRot, 0);

                if (mBuildableSaveState.WallModel != wallModel)
                {
                    mBuildableSaveState.WallModel = wallModel;

                    refreshModel();

                    updateAnchors();
                }
            }
        }

        /// <summary>
        /// Returns the first wall or gate whose position is within 2 units of the given point,
        /// measured flat on the ground. wallDist is the squared distance 4, compared against
        /// squared magnitudes. extraWall is tested before the entity list. Structures with any
        /// recycle progress are skipped. Gates match at their two side cells, not at their centre:
        /// a gate at the origin with right = +x matches a query at (2.5, 0, 0), since its right
        /// cell is 0.25 squared units away.
        /// </summary>
        private Structure anyWallNear(Vector3 position, Structure extraWall)
        {
            List<Entity> structures = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Structure>();

            const float wallDist = PlacementCellSize * PlacementCellSize;

            Vector3 flatPosition = MathUtil.flatten(position);

            if (extraWall != null)
            {
                float dist = (MathUtil.flatten(extraWall.getPosition() - flatPosition)).sqrMagnitude;

                if (dist < wallDist)
                {
                    return extraWall;
                }
            }

            for (int i = 0; i < structures.Count; i++)
            {
                Structure structure = (Structure) structures[i];

                if (structure.getRecycleProgress() == 0)
                {
                    if (structure.hasAnyFlag(EntityFlags.Wall))
                    {
                        float dist = (MathUtil.flatten(structure.getPosition() - flatPosition)).sqrMagnitude;

                        if (dist < wallDist)
                        {
                            // Wall nearby
                            return structure;
                        }
                    }

                    if (structure.hasAnyFlag(EntityFlags.Gate))
                    {
                        Vector3 gateLeftPos =  (structure.getPosition() - structure.getGameObject().transform.right * PlacementCellSize);
                        Vector3 gateRightPos = (structure.getPosition() + structure.getGameObject().transform.right * PlacementCellSize);
                        
                        float leftdist = (MathUtil.flatten(gateLeftPos - flatPosition)).sqrMagnitude;
                        if (leftdist < wallDist)
                        {
                            return structure;
                        }

                        float rightdist = (MathUtil.flatten(gateRightPos - flatPosition)).sqrMagnitude;
                        
                        if (rightdist < wallDist)
                        {
                            return structure;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Scans every wall and removes each one that overlaps the new gate. A removed wall is
        /// recycled, its restore flag is cleared, the tasks aimed at it are cancelled, and it is
        /// destroyed. The recycle call also re-orients its neighbours.
        /// </summary>
        private void removeGateWalls()
        {
            List<Entity> structures = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Structure>();
            
            for (int i = 0; i < structures.Count; i++)
            {
                Structure structure = (Structure) structures[i];

                if (structure.hasAnyFlag(EntityFlags.Wall))
                {
                    if (isWallInsideGate(this, structure))
                    {
                        structure.recycle();
                        structure.mRestoreNavNodes = false;

                        TransientSingleton<TaskManager>.CurrentInstance.cancelTasks(new TaskTarget(structure));

                        TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(structure);
                    }
                }
            }
        }

        /// <summary>
        /// True when the wall lies within 1 unit (full 3D distance) of the gate centre or of either
        /// side cell 2 units along the gate's right vector. For example, a gate at the origin
        /// facing +z matches walls near (-2,0,0), (0,0,0) and (2,0,0).
        /// </summary>
        private bool isWallInsideGate(Structure gate, Structure wall)
        {
            float tolerance = 1;
            
            if ((gate.getPosition() - wall.getPosition()).magnitude < tolerance)
            {
                return true;
            }

            Vector3 gateRight = gate.getRight();
            Vector3 gateRightPos = gate.getPosition() + gateRight * PlacementCellSize;

            if ((gateRightPos - wall.getPosition()).magnitude < tolerance)
            {
                return true;
            }

            Vector3 gateLeftPos = gate.getPosition() - gateRight * PlacementCellSize;

            if ((gateLeftPos - wall.getPosition()).magnitude < tolerance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Circular structures never count as flipped, so their footprint keeps its cell size
        /// regardless of yaw.
        /// </summary>
        public Bounds getCellBounds()
        {
            return getCellBounds(mObject, getStructureType(), hasAnyFlag(EntityFlags.Circular) ? false : isFlipped(mObject));
        }

        /// <summary>
        /// Builds an axis-aligned footprint whose x/z extents are the cell size, so the cell size
        /// acts as a half extent. The y extent comes from the first mesh found. The center is set
        /// equal to the extents, which puts the min corner at the structure position plus the child
        /// offset. For example, cell size (2,3), mesh y extent 1.5 and position (10,0,20) give x
        /// 10..14, y 0..3 and z 20..26. A flipped (90/270) structure swaps the x/y cell size and
        /// the x/z offset.
        /// </summary>
        public static Bounds getCellBounds(GameObject structureObject, StructureType structureType, bool flipped)
        {
            Bounds bounds;

            Vector2i cellSize = structureType.getCellSize();
            
            Vector3 childOffset = structureType.getChildOffset();
            
            if (flipped)
            {
                int temp = cellSize.x;

                cellSize.x = cellSize.y;
                cellSize.y = temp;

                float xTemp = childOffset.x;
                childOffset.x = childOffset.z;
                childOffset.z = xTemp;
            }

            bounds = structureObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;

            bounds.extents = new Vector3(cellSize.x, bounds.extents.y, cellSize.y);
            bounds.center = bounds.extents;
            bounds.center += childOffset;

            bounds.center += structureObject.transform.position;

            return bounds;
        }

        #endregion

        #region Logic

        /// <summary>
        /// Only structures with a craft queue, watchtowers or an animation player take part in
        /// update; tick runs regardless of this.
        /// </summary>
        public override bool hasToUpdate()
        {
            return mStructureSaveState.CraftQueue != null || hasAnyFlag(EntityFlags.Watchtower) || mAnimationPlayer != null;
        }

        /// <summary>
        /// update carries the craft queue's own update and watchtower shooting; the operational
        /// crafting steps live in tick.
        /// </summary>
        public override void update(float timeStep)
        {
            base.update(timeStep);

            if (mStructureSaveState.CraftQueue != null)
            {
                mStructureSaveState.CraftQueue.update(timeStep);
            }

            if (hasAnyFlag(EntityFlags.Watchtower))
            {
                updateAttack(timeStep);
            }
        }

        /// <summary>
        /// Crafting only advances while operational. Within a tick, labourless progress comes
        /// first, then continuous production can queue recipes, then ready recipes are updated, and
        /// finally tasks are created. Fuel only drains while a fire burns, by timeStep /
        /// FuelDecayTime per tick.
        /// </summary>
        public override void tick(float timeStep)
        {
            base.tick(timeStep);
            
            if (isOperational())
            {
                if (mStructureSaveState.CraftQueue != null)
                {
                    mStructureSaveState.CraftQueue.updateLaborlessCraftingProgress(timeStep);
                    mStructureSaveState.CraftQueue.updateContinousProduction();
                    mStructureSaveState.CraftQueue.updateReadyRecipes();
                    mStructureSaveState.CraftQueue.updateTasks();
                }
            }

            updateGateTimers(timeStep);
            
            updateFireParticles(timeStep);

            updateRepeatContextActions();

            if (isFireActive())
            {
                mFuel.decay(timeStep / GameplayConstants.FuelDecayTime);
            }
            
            // Recomputes the cached nearest node only when the cached one has been deactivated,
            // for example by a gate closing.
            if (mNearestActiveNode != null && !mNearestActiveNode.isActive())
            {
                mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
            }
        }

        /// <summary>
        /// Counts down both gate timers and clamps the cooldown to exactly 0, because setOpen only
        /// accepts a toggle at 0. When the effect timer expires, the door node takes the current
        /// Open state, its SightBlocker flag is set or cleared to match, and the entity manager is
        /// told the graph changed.
        /// </summary>
        private void updateGateTimers(float timeStep)
        {
            if (mStructureSaveState.GateCooldownTime > 0)
            {
                mStructureSaveState.GateCooldownTime -= timeStep;

                if (mStructureSaveState.GateCooldownTime < 0)
                {
                    mStructureSaveState.GateCooldownTime = 0;
                }
            }

            if (mStructureSaveState.GateEffectTime > 0)
            {
                mStructureSaveState.GateEffectTime -= timeStep;

                if (mStructureSaveState.GateEffectTime <= 0)
                {
                    mStructureSaveState.GateEffectTime = 0;

                    mDoorNode.setActive(mStructureSaveState.Open);

                    if (mStructureSaveState.Open)
                    {
                        mDoorNode.removeFlags(NodeFlags.SightBlocker);
                    }
                    else
                    {
                        mDoorNode.addFlags(NodeFlags.SightBlocker);
                    }

                    TransientSingleton<EntityManager>.CurrentInstance.onNavigationGraphUpdated();
                }
            }
        }

        /// <summary>
        /// Fires at most one shot per cooldown of 1.5 / slot count, checking the slots in turn.
        /// With 3 slots a slot is checked every 0.5 s, so each occupant gets a chance every 1.5 s.
        /// The index advances even when the slot is empty. A shot needs a Human with a hunting tool
        /// and a human threat within 1.5 times that tool's hunting range. It is thrown from 70% of
        /// the structure's height.
        /// </summary>
        private void updateAttack(float timeStep)
        {
            float attackCooldown = 1.5f / getSlotCount();
            
            mStructureSaveState.AttackTime += timeStep;

            if (mStructureSaveState.AttackTime > attackCooldown)
            {
                mStructureSaveState.AttackTime -= attackCooldown;

                Slot iterationSlot = mPhysicalEntitySaveState.SlotStorage.getSlot(mStructureSaveState.AttackerIndex);

                mStructureSaveState.AttackerIndex = (mStructureSaveState.AttackerIndex + 1) % (mPhysicalEntitySaveState.SlotStorage.getSlotCount());

                if (iterationSlot.getAmount() > 0)
                {
                    Human human = iterationSlot.getEntity(0) as Human;

                    if (human != null)
                    {
                        ResourceType ranged = human.findToolType(ResourceAttribute.Hunting);

                        if (ranged != null)
                        {
                            Being targetEnemy = TransientSingleton<EntityManager>.CurrentInstance.findNearestHumanThreat(getPosition());

                            if (targetEnemy != null)
                            {
                                float enemyDist = (targetEnemy.getPosition() - getPosition()).magnitude;

                                if (enemyDist < ranged.getRange(ResourceAttribute.Hunting) * 1.5f)
                                {
                                    Vector3 throwPosition = getPosition();
                                    throwPosition.y += getHeight() * 0.7f;
                                    
                                    TransientSingleton<EntityManager>.CurrentInstance.getMissileManager().throwAtTarget(throwPosition, human, targetEnemy, ranged, onMissileHit);
                                    
                                    Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.AttackRanged, getPosition());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Damage is normalised to a fraction of the target's maximum health. For example,
        /// efficiency 0.8, ranged damage 50 and max health 200 give 0.2. A kill on an animal counts
        /// as a hunt. Violence is reported for hits and misses alike, as long as the missile still
        /// has a target.
        /// </summary>
        private void onMissileHit(Missile missile, bool hit)
        {
            PhysicalEntity target = missile.getTarget();

            if (target != null)
            {
                if (hit)
                {
                    Human attacker = (Human) missile.getAttacker();
                                
                    float objDamage = attacker.getEfficiencyRatio() * missile.getWeapon().getRangedDamage() / target.getMaxHealth();

                    if (target.attackDamage(objDamage, attacker))
                    {
                        if (target as Animal != null)
                        {
                            TransientSingleton<KnowledgeManager>.CurrentInstance.onAnimalHunted((Animal)target);
                            TransientSingleton<AttackManager>.CurrentInstance.onDanger(null);
                        }
                    }
                }
                
                TransientSingleton<EntityManager>.CurrentInstance.onViolence(this, target);
            }
        }

        /// <summary>
        /// Counts the fire down and removes the particles when it expires. For non-interior types
        /// the looping fire sound then follows the particles: it starts when particles exist and no
        /// loop is playing, and fades out when they are gone.
        /// </summary>
        private void updateFireParticles(float timeStep)
        {
            if (mStructureSaveState.FireTimer > 0)
            {
                mStructureSaveState.FireTimer -= timeStep;

                if (mStructureSaveState.FireTimer <= 0)
                {
                    stopFireParticles();
                }
            }

            if (!getStructureType().isInterior())
            {
                if (mFireParticles != null)
                {
                    if (mFireSoundId == -1)
                    {
                        mFireSoundId = Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.HearthFire, getPosition(), AudioFlags.Loop | AudioFlags.Fade, 1f);
                    }
                } 
                else
                {
                    if (mFireSoundId != -1)
                    {
                        Singleton<SfxPlayer>.Instance.stop(mFireSoundId, AudioFlags.Fade, 1f);
                        mFireSoundId = -1;
                    }
                }
            }
        }

        /// <summary>
        /// A material is pending when the repair list exists and still holds a positive amount of
        /// that type.
        /// </summary>
        public bool isPendingRepairMaterial(ResourceType materialResourceType)
        {
            EntityAmounts pendingRepairMaterials = mStructureSaveState.PendingRepairMaterials;

            if (pendingRepairMaterials == null)
            {
                return false;
            }

            int pendingRepairAmount = pendingRepairMaterials.getAmount(materialResourceType);

            return  pendingRepairAmount > 0;
        }
        
        /// <summary>
        /// Runs once construction completes. It opens the doors, swaps in the finished model and
        /// its anchors, adds the minable's resources for mines, blocks the anchor nodes, builds the
        /// bridge collider and recomputes the bounding volume for the final model.
        /// </summary>
        protected override void onBuilt()
        {
            base.onBuilt();

            initDoors();

            refreshModel();

            updateAnchors();

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);

            if (hasAnyFlag(EntityFlags.Mine))
            {
                // The minable under the mine is told the mine exists after its amount has been
                // added to the remaining and total counts.
                Minable minable = TransientSingleton<TerrainManager>.CurrentInstance.findMinable(getPosition()).getMinable();
                mStructureSaveState.ResourcesLeft += minable.getAmount();
                mStructureSaveState.TotalResources += minable.getAmount();

                minable.onMineBuilt();
            }

            setBlockedNodeAnchors(true);

            addBridgeCollider();

            mBoundingVolume = calculateBoundingVolume();
        }

        /// <summary>
        /// Built bridges get a box collider on the bridge layer, 2 wide, 1 high and Length long.
        /// Its local center is (0, -0.5, Length/2), so its top sits at the bridge's pivot height.
        /// The graph nodes at both ends are lifted to the bridge height and joined by a chain of
        /// bridge nodes.
        /// </summary>
        private void addBridgeCollider()
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                if (isBuilt())
                {
                    mBridgeColliderObject = new GameObject();
                    mBridgeColliderObject.name = "BridgeCollider";
                    mBridgeColliderObject.layer = GameConstants.BridgesLayerIndex;

                    BoxCollider collider = mBridgeColliderObject.AddComponent<BoxCollider>();
                    collider.size = new Vector3(2, 1, mStructureSaveState.Length);
                    // Parenting without keeping the world position makes the local position set
                    // below relative to the bridge object.
                    collider.transform.SetParent(mObject.transform, false);
                    mBridgeColliderObject.transform.localPosition = new Vector3(0, -0.5f, mStructureSaveState.Length * 0.5f);

                    NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

                    Vector3 distance = getDirection() * mStructureSaveState.Length;
                    NavigationNode startNode = navigationGraph.getNode(getPosition());
                    NavigationNode endNode = navigationGraph.getNode(getPosition() + distance);

                    startNode.setY(getPosition().y);
                    endNode.setY(getPosition().y);

                    mBridgeNodes = createBridgeNodes(startNode, endNode);
                }
            }
        }

        /// <summary>
        /// Reverses addBridgeCollider. The collider is destroyed, the end nodes return to floor
        /// height, they are unlinked from the first and last bridge nodes, and every intermediate
        /// node is destroyed. mBridgeNodes must already have been built.
        /// </summary>
        private void removeBridgeCollider()
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                GameObject.Destroy(mBridgeColliderObject);
                mBridgeColliderObject = null;

                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                
                Vector3 distance = getDirection() * mStructureSaveState.Length;
                NavigationNode startNode = navigationGraph.getNode(getPosition());
                NavigationNode endNode = navigationGraph.getNode(getPosition() + distance);

                startNode.setY(GameUtil.floorPosition(getPosition()).y);
                endNode.setY(GameUtil.floorPosition(getPosition()).y);
                
                startNode.removeLink(mBridgeNodes[0]);
                endNode.removeLink(mBridgeNodes[mBridgeNodes.Count - 1]);
                
                for (int i = 0; i < mBridgeNodes.Count; i++)
                {
                    mBridgeNodes[i].destroy();
                }
            }
        }

        /// <summary>
        /// Returns whether condition reached its maximum. The GUI refreshes only when the structure
        /// becomes operational, and the anchors are re-read when the condition change swaps the
        /// model.
        /// </summary>
        public bool increaseCondition(float amount)
        {
            bool wasOperational = isOperational();
            bool isMax = mCondition.increase(amount);

            if (!wasOperational && isOperational())
            {
                TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
            }

            if (refreshModel())
            {
                updateAnchors();
            }

            return isMax;
        }


        #endregion

        #region Query Methods

        public StructureType getStructureType()
        {
            return (StructureType)mSaveState.EntityType.Value;
        }

        /// <summary>
        /// Returns null whenever condition is above the repair threshold, even if deliveries are
        /// still outstanding in the list.
        /// </summary>
        public EntityAmounts getPendingRepairMaterials()
        {
            if (needsRepair())
            {
                return mStructureSaveState.PendingRepairMaterials;
            }

            return null;
        }

        /// <summary>
        /// Returns what a recipe still lacks. Ready recipes need nothing and return null. Without
        /// locked resources, the full inputs are returned. Otherwise the locked resources are
        /// removed from a clone of the inputs: for example, inputs of 3 wood and 2 stone with 1
        /// wood locked leave 2 wood and 2 stone.
        /// </summary>
        public EntityAmounts getPendingCraftingMaterials(CraftRecipe craftRecipe)
        {
            if (!craftRecipe.isReady())
            {
                EntityAmounts pendingCraftingMaterials = null;

                EntityAmounts lockedStateResources = findLockedStateResources(false);

                if (lockedStateResources == null)
                {
                    // No locked state resources, simply return all craft materials
                    return craftRecipe.getRecipe().getInputs();
                }

                // Subtract locked resources from recipe input
                pendingCraftingMaterials = craftRecipe.getRecipe().getInputs().clone();

                pendingCraftingMaterials.remove(lockedStateResources);

                return pendingCraftingMaterials;
            }

            return null;
        }

        /// <summary>
        /// Compares each matching input against everything the structure holds of that type, across
        /// all slots. For example, a recipe needing 3 wood with 1 wood stored returns true, and
        /// with 3 stored returns false.
        /// </summary>
        public bool isPendingCraftingMaterial(CraftRecipe craftRecipe, ResourceType resourceType)
        {
            Recipe recipe = craftRecipe.getRecipe();

            if (recipe != null)
            {
                EntityAmounts recipeInput = recipe.getInputs();

                int inCount = recipeInput.getEntryCount();
                    
                for (int i = 0; i < inCount; i++)
                {
                    ResourceType inResourceType = recipeInput.getEntry(i).getResourceType();

                    if (resourceType == inResourceType)
                    {
                        int requiredLeft = recipeInput.getEntry(i).getAmount() - getContainedAmount(inResourceType);

                        if (requiredLeft > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Construction material is accepted only before completion and repair material only after
        /// it. Every other purpose needs the structure to be operational. A destroyed structure
        /// accepts nothing.
        /// </summary>
        public override bool canAddMaterial(MaterialPurpose purpose)
        {
            if (isDestroyed())
            {
                return false;
            }

            switch (purpose)
            {
                case MaterialPurpose.Construction:
                    return !isBuilt();
                case MaterialPurpose.Repair:
                    return isBuilt();
                default:
                    return isOperational();
            }
        }

        /// <summary>
        /// Rejects deliveries canAddMaterial forbids by throwing. A purpose without a case here is
        /// accepted and ignored.
        /// </summary>
        public override void addMaterial(PhysicalEntity container, Resource resource, MaterialPurpose purpose)
        {
            if (!canAddMaterial(purpose))
            {
                throw new Exception("Trying to deliver resource: " + resource + " to structure: " + this + ", for purpose: " + purpose);
            }

            switch (purpose)
            {
                case MaterialPurpose.Craft:
                    addCraftMaterial(resource);
                    break;
                case MaterialPurpose.Construction:
                    addConstructionMaterial(resource);
                    break;
                case MaterialPurpose.Repair:
                    addRepairMaterial(resource);
                    break;
                case MaterialPurpose.KeepAnimals:
                    addAnimalKeepMaterial(container, resource);
                    break;
                case MaterialPurpose.Fuel:
                    addFuelMaterial(resource);
                    break;
            }
        }

        /// <summary>
        /// When there is no room for the delivered type, the first item in the first resource slot
        /// that holds neither drink nor herbivore food is evicted. The delivery is then moved from
        /// its container into the structure.
        /// </summary>
        private void addAnimalKeepMaterial(PhysicalEntity container, Resource resource)
        {
            bool canStoreEntity = this.canStoreEntity(resource.getResourceType());

            if (!canStoreEntity)
            {
                for (int slotIndex = 0; slotIndex < mPhysicalEntitySaveState.SlotStorage.getSlotCount(); slotIndex++)
                {
                    Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(slotIndex);

                    if (slot.getSlotType() == SlotType.Resource)
                    {
                        EntityType entityType = slot.getEntityType();

                        if (entityType != null)
                        {
                            if (!entityType.hasAnyFlag(EntityFlags.Drink | EntityFlags.HerbivoreEdible))
                            {
                                // Non-animal food found, kick it out...
                                extractItem(slot.getEntity(0));
                                break;
                            }
                        }
                    }
                }
            }
            
            container.transferItemTo(this, resource);
        }   

        /// <summary>
        /// When there is no room for the delivered type, the whole first resource slot whose item
        /// is unlocked and not needed by any unready recipe is emptied. The delivery moves in only
        /// if room now exists; otherwise it stays with its parent. Ready recipes and continuous
        /// production are then updated, since the new input may complete a recipe.
        /// </summary>
        private void addCraftMaterial(Resource resource)
        {
            if (mStructureSaveState.CraftQueue == null)
            {
                throw new Exception("Trying to deliver craft resource: " + resource + " to structure with no craft queue: " + this);
            }

            bool canStoreEntity = this.canStoreEntity(resource.getResourceType());

            if (!canStoreEntity)
            {
                for (int slotIndex = 0; slotIndex < mPhysicalEntitySaveState.SlotStorage.getSlotCount(); slotIndex++)
                {
                    Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(slotIndex);

                    if (slot.getSlotType() == SlotType.Resource)
                    {
                        if (slot.getAmount() > 0)
                        {
                            Resource slotResource = (Resource) slot.getEntity(0);

                            if (!slotResource.isLocked() && !isRequiredForCrafting(slotResource.getResourceType()))
                            {
                                while (slot.getAmount() > 0)
                                {
                                    // Slot does not contain any required state resources, kick it out...

                                    extractItem(slot.getEntity(0));
                                }

                                break;
                            }
                        }
                    }
                }
            }

            if (this.canStoreEntity(resource.getResourceType()))
            {
                resource.getParent().transferItemTo(this, resource);
                
                mStructureSaveState.CraftQueue.updateReadyRecipes();
                mStructureSaveState.CraftQueue.updateContinousProduction();
            }
        }
        /// <summary>
        /// Repair material is consumed on arrival: the resource is destroyed and its type is
        /// removed from the pending list, and the GUI refreshes to show the new list.
        /// </summary>
        private void addRepairMaterial(Resource resource)
        {
            TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);

            mStructureSaveState.PendingRepairMaterials.remove(resource.getResourceType());

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
        }

        /// <summary>
        /// Fuel is consumed on arrival and adds its type's fuel content to the fuel stat.
        /// </summary>
        private void addFuelMaterial(Resource resource)
        {
            TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);

            mFuel.increase(resource.getResourceType().getFuelContent());
        }


        /// <summary>
        /// Restarts the repair list from the type's full repair costs, or clears it when the type
        /// has none.
        /// </summary>
        public void resetRepairMaterials()
        {
            EntityAmounts repairCosts = getStructureType().getRepairCosts();

            if (repairCosts != null)
            {
                mStructureSaveState.PendingRepairMaterials = repairCosts.clone();
            }
            else
            {
                mStructureSaveState.PendingRepairMaterials = null;
            }
        }

        public bool needsRepair()
        {
            return mCondition.getValue() < getStructureType().getConditionRepairThreshold();
        }

        /// <summary>
        /// All four must hold. For example, a built, undamaged-by-recycling structure at condition
        /// 0.2 is not operational, because 0.2 is below the 0.25 minimum.
        /// </summary>
        public override bool isOperational()
        {
            return !isDestroyed() && isBuilt() && mCondition.getValue() >= MinOperationalCondition && mBuildableSaveState.RecycleProgress == 0;
        }
        
        public int getCraftRecipeCount()
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.getCraftRecipeCount();
            }

            return 0;
        }

        /// <summary>
        /// The particle check doubles as a first-progress check: particles and the crafting sound
        /// start together. The sound's own guard stops the loop from being started twice. Returns
        /// what the craft queue returns for this progress step.
        /// </summary>
        public bool increaseRecipeCraftingProgress(CraftRecipe craftRecipe, float timeStep, Human performer)
        {
            if (mCraftingParticles == null)
            {
                startCraftingParticles();

                startCraftingSound();
            }

            if (mStructureSaveState.CraftQueue.increaseRecipeCraftingProgress(craftRecipe, timeStep, performer))
            {
                return true;
            }

            return false;
        }
        
        public CraftRecipe getCraftRecipe(int i)
        {
            return mStructureSaveState.CraftQueue.getCraftRecipe(i);
        }

        public CraftRecipe findCraftRecipe(int id)
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.findCraftRecipe(id);
            }

            return null;
        }

        public bool isRecipeContinous(int i)
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.isRecipeContinous(i);
            }

            return false;
        }
        
        public bool isProducedTransportContinuous(int i)
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.isProducedTransportContinuous(i);
            }

            return false;
        }

        /// <summary>
        /// Dispatches on the kind of entity type: recipes and produced transports each have their
        /// own continuous setting, and anything else counts as not continuous.
        /// </summary>
        public bool isProductionContinuous(EntityType entityType)
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                Recipe recipe = entityType as Recipe;

                if (recipe != null)
                {
                    return mStructureSaveState.CraftQueue.isRecipeContinous(recipe);
                }

                TransportType transportType = entityType as TransportType;

                if (transportType != null)
                {
                    return mStructureSaveState.CraftQueue.isProducedTransportContinuous(transportType);
                }
            }

            return false;
        }

        public bool hasCraftRecipe(int id)
        { 
            return mStructureSaveState.CraftQueue.hasCraftRecipe(id);
        }

        /// <summary>
        /// GUI toggle callback; the index arrives boxed as an object and must be an int recipe
        /// index.
        /// </summary>
        public void setRecipeActiveCallback(object index, bool active)
        {
            mStructureSaveState.CraftQueue.setRecipeContinuous((int)index, active);
            
            Singleton<GuiManager>.Instance.clearTooltip();
        }

        /// <summary>
        /// Same as the recipe callback, but for produced transports.
        /// </summary>
        public void setProducedTransportActiveCallback(object index, bool active)
        {
            mStructureSaveState.CraftQueue.setProducedTransportContinuous((int)index, active);
            
            Singleton<GuiManager>.Instance.clearTooltip();
        }

        /// <summary>
        /// Builds the action menu. While tasks target a built structure and no repeat actions are
        /// set, the only entry offered (besides priority) is cancelling the targeting task.
        /// Otherwise type-specific actions need the structure to be operational, repair appears
        /// only when needed, and recycle is always offered. Unbuilt structures only offer
        /// cancelling construction.
        /// </summary>
        public override List<ContextAction> getContextActions()
        {
            List<ContextAction> actions = new List<ContextAction>(8);

            if (isBuilt())
            {
                if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(this) && !anyRepeatContextActions())
                {
                    ContextAction cancelRecycleAction = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
                    cancelRecycleAction.setTargetTask(TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(new TaskTarget(this)));

                    actions.Add(cancelRecycleAction);
                }
                else
                {
                    if (isOperational())
                    {
                        if (hasAnyFlag(EntityFlags.Mine))
                        {
                            // Mining is flagged to repeat; updateRepeatContextActions then keeps
                            // creating mining tasks while there is room and the limit allows.
                            ContextAction mine = new ContextAction(ContextActionType.Mine, ContextActionFlags.ShouldRepeat | ContextActionFlags.RequiresOperational);
                            mine.setRequiredAttributes(ResourceAttribute.Mining, ResourceAttribute.Count);
                            actions.Add(mine);
                        }
                        if (hasAnyFlag(EntityFlags.Fireplace))
                        {
                            actions.Add(new ContextAction(ContextActionType.Refuel, GameAction.Count, ContextActionFlags.RequiresOperational | ContextActionFlags.ShouldRepeat));
                        }
                        if (hasAnyFlag(EntityFlags.Gate))
                        {
                            actions.Add(new ContextAction(ContextActionType.OpenClose, GameAction.Count, ContextActionFlags.RequiresOperational));
                        }

                        if (hasAnyFlag(EntityFlags.Well))
                        {
                            ContextAction extractWater = new ContextAction(ContextActionType.ExtractWater, ContextActionFlags.RequiresOperational | ContextActionFlags.ShouldRepeat);
                            extractWater.setRequiredTech(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPotteryType());

                            actions.Add(extractWater);
                        }

                        if (mPhysicalEntitySaveState.SlotStorage != null)
                        {
                            if (mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.Animal))
                            {
                                actions.Add(new ContextAction(ContextActionType.KeepAnimals, GameAction.Count, ContextActionFlags.ShouldRepeat | ContextActionFlags.ShouldHavePriority));
                            }
                        }

                        if (getStructureType().getRecipes() != null || getStructureType().getProducedResource() != null)
                        {
                            actions.Add(new ContextAction(ContextActionType.Limits, ContextActionFlags.RequiresOperational));
                        }

                        StructureType upgradeType = (StructureType)getStructureType().getUpgrade();

                        if (upgradeType != null)
                        {
                            // Only the upgrade type's first requirement is used as the required
                            // tech, or null when it has none.
                            TechType requriement = upgradeType.getRequirementCount() > 0 ? upgradeType.getRequirement(0) : null;

                            ContextAction upgradeAction = new ContextAction(ContextActionType.Upgrade, ContextActionFlags.RequiresOperational);
                            upgradeAction.setRequiredTech(requriement);
                            upgradeAction.setTargetEntityType(upgradeType);
                            upgradeAction.setIcon(upgradeType.getIcon());
                            
                            actions.Add(upgradeAction);
                        }
                        
                        if (canEmptySlots())
                        {
                            actions.Add(new ContextAction(ContextActionType.Empty, ContextActionFlags.RequiresOperational));
                        }
                    }

                    if (needsRepair())
                    {
                        actions.Add(new ContextAction(ContextActionType.Repair, ContextActionFlags.ShouldRepeat | ContextActionFlags.RequiresNoTension));
                    }

                    actions.Add(new ContextAction(ContextActionType.Recycle, GameAction.Remove, ContextActionFlags.None));
                }
            }
            else
            {
                actions.Add(new ContextAction(ContextActionType.CancelConstruction, ContextActionFlags.None));
            }

            if (shouldHavePriorityContextAction())
            {
                if (mPhysicalEntitySaveState.HighPriority)
                {
                    actions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
                }
                else
                {
                    actions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
                }
            }

            return actions;
        }

        /// <summary>
        /// Priority control is offered for every unbuilt structure, and for operational ones that
        /// keep animal food or craft recipes.
        /// </summary>
        public override bool shouldHavePriorityContextAction()
        {
            if (!isBuilt())
            {
                return true;
            }

            if (isOperational())
            {
                if (mPhysicalEntitySaveState.SlotStorage != null)
                {
                    if (mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.AnimalFood))
                    {
                        return true;
                    }
                }

                if (getStructureType().getRecipes() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only recipes that are not yet ready count, so inputs of a ready recipe are not protected
        /// from eviction in addCraftMaterial.
        /// </summary>
        public bool isRequiredForCrafting(ResourceType resourceType)
        {
            int count = getCraftRecipeCount();

            for (int i = 0; i < count; i++)
            {
                if (!getCraftRecipe(i).isReady())
                {
                    if (getCraftRecipe(i).getRecipe().isInput(resourceType))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inventory changes can change the model, the craft props and the visible storage pile, so
        /// all three are refreshed. Craft props only update while operational.
        /// </summary>
        public override void onInventoryUpdated()
        {
            if (isOperational())
            {
                if (mStructureSaveState.CraftQueue != null)
                {
                    mStructureSaveState.CraftQueue.requestUpdateCraftProps();
                }
            }

            if (refreshModel())
            {
                updateAnchors();
            }

            updateVisibleStorage();
        }

        /// <summary>
        /// Restarts the fire timer at the full FireTime and creates particles if none exist.
        /// </summary>
        public void startFire()
        {
            mStructureSaveState.FireTimer = FireTime;

            if (mFireParticles == null)
            {
                startFireParticles();
            }
        }

        /// <summary>
        /// Ends the fire only when fuel is at its minimum. The tiny positive timer makes
        /// updateFireParticles stop the particles on the next tick.
        /// </summary>
        public void fireDone()
        {
            if (mFuel.isMin())
            {
                mStructureSaveState.FireTimer = Mathf.Epsilon;
            }
        }

        public bool isFireActive()
        {
            return mStructureSaveState.FireTimer > 0;
        }

        /// <summary>
        /// The fire effect is placed 0.1 above the structure position, and at most one exists at a
        /// time.
        /// </summary>
        private void startFireParticles()
        {
            if (mFireParticles == null)
            {
                Vector3 position = getPosition();
                position.y += 0.1f;

                mFireParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(getStructureType().getFireParticles(), position, ParticleTimeScale.None);
            }
        }
        
        private void startCraftingParticles()
        {
            GameObject particles = getStructureType().getCraftingParticles();

            if (particles != null)
            {
                Vector3 position = getPosition();
                position.y += 0.1f;
                
                mCraftingParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(particles, position, getRotation(), ParticleTimeScale.None);
            }
        }
        
        private void stopCraftingParticles()
        {
            if (mCraftingParticles != null)
            {
                mCraftingParticles.stop(1);
                mCraftingParticles = null;
            }
        }

        private void stopFireParticles()
        {
            if (mFireParticles != null)
            {
                mFireParticles.stop(0);
                mFireParticles = null;
            }
        }

        /// <summary>
        /// Fraction of the mine's resources left. For example, 120 left of 500 gives 0.24.
        /// </summary>
        public float getResourcesLeftRatio()
        {
            return (float)mStructureSaveState.ResourcesLeft / mStructureSaveState.TotalResources;
        }

        public int getResourcesLeft()
        {
            return mStructureSaveState.ResourcesLeft;
        }

        public int getTotalResources()
        {
            return mStructureSaveState.TotalResources;
        }

        /// <summary>
        /// Decrements the remaining count and stops at zero, so the count never goes negative.
        /// </summary>
        public void decreaseResourceAmount()
        {
            if (mStructureSaveState.ResourcesLeft > 0)
            {
                mStructureSaveState.ResourcesLeft--;
            }
        }

        /// <summary>
        /// Reactivates the blocked footprint and removes the Structure node flag, then clears
        /// mRestoreNavNodes so a later destroy does not repeat it.
        /// </summary>
        public void restoreNavNodes()
        {
            if (mRestoreNavNodes)
            {
                setNodesActive(true);
                setNodeFlags(NodeFlags.Structure, false);

                mRestoreNavNodes = false;
            }
        }

        /// <summary>
        /// Activates or deactivates the footprint nodes. Bridges are left alone because their nodes
        /// are created after building. A gate touches two areas of radius 2 at its side cells,
        /// leaving the centre to its door node. Deactivating records mRestoreNavNodes so the
        /// footprint can be restored later, and every call notifies the entity manager.
        /// </summary>
        private void setNodesActive(bool active)
        {
            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                // Don't do anything here: instead each node is set to bridge after they are created after build is done
            }
            else if (hasAnyFlag(EntityFlags.Circular))
            {
                navigationGraph.setActive(getCellBounds(), active);
            }
            else if (hasAnyFlag(EntityFlags.Gate))
            {
                navigationGraph.setActive(getPosition() + getRight() * 2, 2, active);
                navigationGraph.setActive(getPosition() - getRight() * 2, 2, active);
            }
            else
            {
                navigationGraph.setActive(getCellBounds(), active);
            }

            if (!active)
            {
                mRestoreNavNodes = true;
            }

            TransientSingleton<EntityManager>.CurrentInstance.onNavigationGraphUpdated();
        }

        /// <summary>
        /// Lays a chain of bridge nodes from the start node towards the end node. count =
        /// max(round(length/2) - 1, 1) and step = length / count, with node i at i*step from the
        /// start. The last node links to the end node. For length 10: count 4, step 2.5, nodes at
        /// 0, 2.5, 5 and 7.5, then the end node at 10.
        /// </summary>
        private List<NavigationNode> createBridgeNodes(NavigationNode startNode, NavigationNode endNode)
        {
            Vector3 distance = endNode.getPosition() - startNode.getPosition();
            
            Vector3 direction = distance.normalized;

            startNode.setY(getPosition().y);
            endNode.setY(getPosition().y);

            List<NavigationNode> bridgeNodes = new List<NavigationNode>();
            
            float bridgeLength = Vector3.Distance(startNode.getPosition(), endNode.getPosition());

            int count = Mathf.Max(Mathf.RoundToInt(bridgeLength * 0.5f) - 1, 1);

            float step = bridgeLength / count;

            NavigationNode previousNode = startNode;
            
            for (int i = 0; i < count; i++)
            {
                NavigationNode intermidiateNode = new NavigationNode(startNode.getPosition() + direction * i * step, NodeFlags.Bridge);
                bridgeNodes.Add(intermidiateNode);
                NavigationGraph.linkNodes(previousNode, intermidiateNode);
                previousNode = intermidiateNode;
            }

            NavigationGraph.linkNodes(previousNode, endNode);

            return bridgeNodes;
        }

        /// <summary>
        /// Adds or removes node flags over the same area setNodesActive uses: cell bounds, or the
        /// two side cells of radius 2 for a gate.
        /// </summary>
        public void setNodeFlags(NodeFlags nodeflags, bool add)
        {
            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

            if (hasAnyFlag(EntityFlags.Circular))
            {
                navigationGraph.setFlags(getCellBounds(), nodeflags, add);
            }
            else if (hasAnyFlag(EntityFlags.Gate))
            {
                navigationGraph.setFlags(getPosition() + getRight() * 2, 2, nodeflags, add);
                navigationGraph.setFlags(getPosition() - getRight() * 2, 2, nodeflags, add);
            }
            else
            {
                navigationGraph.setFlags(getCellBounds(), nodeflags, add);
            }
        }

        /// <summary>
        /// Normalises the rounded yaw into 0..359 before comparing. For example, 269.6 rounds to
        /// 270 and counts as flipped, while 180 does not.
        /// </summary>
        public static bool isFlipped(GameObject gameObject)
        {
            int yRot = (Mathf.RoundToInt(gameObject.transform.rotation.eulerAngles.y) + 360) % 360;

            return yRot == 90 || yRot == 270;
        }

        /// <summary>
        /// Each BlockNodeAnchor's world position selects one graph node, which is set inactive when
        /// blocking and active when unblocking. Calling this after destruction throws.
        /// </summary>
        private void setBlockedNodeAnchors(bool blocked)
        {
            if (isDestroyed())
            {
                throw new Exception("Trying to set blocked node anchors on destroyed object");
            }
            
            if (mBlockNodeAnchors != null)
            {
                for (int i = 0; i < mBlockNodeAnchors.Length; i++)
                {
                    TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(mBlockNodeAnchors[i].transform.position).setActive(!blocked);
                }
            }
        }
        
        /// <summary>
        /// Starts a texture-set blend on structure-layer renderers only. Each renderer gets its own
        /// material instance through Renderer.material, which is handed to storeMaterial. The
        /// transition shader receives the target set's textures, with the blend at 0. It returns
        /// false, changing nothing, when unbuilt, being recycled or already using that set.
        /// </summary>
        public bool setTransitionShader(TextureSet textureSet)
        {
            if (isBuilt() && mBuildableSaveState.RecycleProgress == 0 && mTextureSet != textureSet)
            {
                mTransitioning = true;

                StructureType structureType = getStructureType();

                Renderer[] renderers = mObject.GetComponentsInChildren<Renderer>();

                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i].gameObject.layer == GameConstants.StructuresLayerIndex)
                    {
                        Material material = renderers[i].material;
                        storeMaterial(material);
                        
                        material.shader = structureType.getTransitionShader();

                        BuildableVariantData variantData = structureType.getVariantData(mBuildableSaveState.Variant);

                        trySetTexture(material, ShaderId.AlbedoTransition, variantData.getAlbedoTexture(textureSet));
                        trySetTexture(material, ShaderId.NormalTransition, variantData.getNormalTexture(textureSet));
                        
                        // Data and specular maps are set only on materials whose shader has those
                        // properties.
                        if (material.HasProperty(ShaderId.Data))
                        {
                            trySetTexture(material, ShaderId.DataTransition, variantData.getDataTexture(textureSet));
                        }

                        if (material.HasProperty(ShaderId.Specular))
                        {
                            trySetTexture(material, ShaderId.SpecularTransition, variantData.getSpecularTexture(textureSet));
                        }

                        material.SetFloat(ShaderId.Transition, 0);
                    }
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Sets the blend factor on every structure-layer material while a transition is active;
        /// setStaticShader ends the transition.
        /// </summary>
        public void setTransition(float transition)
        {
            if (isBuilt() && mBuildableSaveState.RecycleProgress == 0 && mTransitioning)
            {
                int count = mRenderers.Length;

                for (int i = 0; i < count; i++)
                {
                    if (mRenderers[i].gameObject.layer == GameConstants.StructuresLayerIndex)
                    {
                        Material material = mRenderers[i].material;
                        
                        material.SetFloat(ShaderId.Transition, transition);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes or skips a transition. The shader from the type's first model is restored, and
        /// the chosen set's textures go into the regular slots. That set is recorded as current.
        /// </summary>
        public void setStaticShader(TextureSet textureSet)
        {
            if (isBuilt() && mBuildableSaveState.RecycleProgress == 0)
            {
                StructureType structureType = getStructureType();

                // Any child object will share same material
                Shader shader = structureType.getModel(0).GetComponentInChildren<Renderer>().sharedMaterial.shader;

                int count = mRenderers.Length;

                for (int i = 0; i < count; i++)
                {
                    if (mRenderers[i].gameObject.layer == GameConstants.StructuresLayerIndex)
                    {
                        Material material = mRenderers[i].material;
                        storeMaterial(material);
                        
                        material.shader = shader;
                            
                        BuildableVariantData variantData = structureType.getVariantData(mBuildableSaveState.Variant);

                        trySetTexture(material, ShaderId.Albedo, variantData.getAlbedoTexture(textureSet));
                        trySetTexture(material, ShaderId.Normal, variantData.getNormalTexture(textureSet));
                        
                        if (material.HasProperty(ShaderId.Data))
                        {
                            trySetTexture(material, ShaderId.Data, variantData.getDataTexture(textureSet));
                        }

                        if (material.HasProperty(ShaderId.Specular))
                        {
                            trySetTexture(material, ShaderId.Specular, variantData.getSpecularTexture(textureSet));
                        }
                    }
                }
                
                mTextureSet = textureSet;
                mTransitioning = false;
            }
        }

        /// <summary>
        /// A null texture leaves the material's existing texture in place; the return value reports
        /// whether one was set.
        /// </summary>
        private bool trySetTexture(Material material, int shaderId, Texture2D texture)
        {
            if (texture != null)
            {
                material.SetTexture(shaderId, texture);
                return true;
            }

            return false;
        }

        public bool hasAnyFuel()
        {
            return !mFuel.isMin();
        }

        /// <summary>
        /// Fueled means above 0.6, so the 0.5 starting fuel from initState does not count.
        /// </summary>
        public bool isFueled()
        {
            return mFuel.getValue() > 0.6f;
        }

        public override Vector3 getTargetingPosition()
        {
            return mTargetingPosition;
        }

        /// <summary>
        /// Missiles aim at the centre, raised by a quarter of the height for watchtowers.
        /// </summary>
        public override Vector3 getMissileTarget()
        {
            Vector3 target = getCenter();

            if (hasAnyFlag(EntityFlags.Watchtower))
            {
                target.y += getHeight() * 0.25f;
            }

            return target;
        }
        
        /// <summary>
        /// For bridges, targeting picks whichever end is closer to the targeter. For example, a
        /// targeter 3 units from the start and 12 from the end is sent to the start.
        /// </summary>
        public override Vector3 getDynamicTargetingPosition(Vector3 targeterPosition)
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                Vector3 startPosition = getPosition();
                Vector3 endPosition = startPosition + getDirection() * mStructureSaveState.Length;

                return ((targeterPosition - startPosition).sqrMagnitude < (targeterPosition - endPosition).sqrMagnitude) ? startPosition : endPosition;
            }

            return getTargetingPosition();
        }

        public override Vector3 getConstructionPosition(Vector3 targeterPosition)
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                return getDynamicTargetingPosition(targeterPosition);
            }

            return getPosition();
        }

        #endregion

        #region Other

        /// <summary>
        /// Cycles through the human anchors, returning null when the model has none.
        /// </summary>
        public GameObject nextHumanAnchor()
        {
            if (mHumanAnchors != null && mHumanAnchors.Length > 0)
            {
                mStructureSaveState.NextHumanAnchor = (mStructureSaveState.NextHumanAnchor + 1) % mHumanAnchors.Length;

                return mHumanAnchors[mStructureSaveState.NextHumanAnchor];
            }

            return null;
        }

        /// <summary>
        /// Structures with doors or a target anchor are approached to 0.75 from that point. Others
        /// are approached to 0.75 beyond their smallest half size.
        /// </summary>
        public override float getTargetDistance()
        {
            if (isBuilt() && mDoors != null && mDoors.Length > 0)
            {
                // Works for both gates and doors etc
                return 0.75f;
            }
            else if (mTargetAnchor != null)
            {
                // Works for buildings
                return 0.75f;
            }
            else
            {
                return getMinHalfSize() + 0.75f;
            }
        }

        public void craft(Recipe recipe)
        {
            mStructureSaveState.CraftQueue.craft(recipe);
        }

        /// <summary>
        /// Searches square rings at distances 4, 6, 8 and 10 around the structure, in steps of 2.
        /// Each ring tries the -x and +x edges first, then the -z and +z edges, and the corners are
        /// tried twice. The search stops at the first spot where tryProduceTransport succeeds. If
        /// no spot works, nothing is produced.
        /// </summary>
        public void produceTransport(TransportType transportType)
        {
            // Search outwards from the structure to empty position to spawn at
            for (float i = 4; i <= 10; i += 2)
            {
                for (float j = -i; j <= i; j += 2) // Horizontal
                {
                    if (tryProduceTransport(getPosition() + new Vector3(-i, 0, j), transportType))
                    {
                        return;
                    }

                    if (tryProduceTransport(getPosition() + new Vector3(i, 0, j), transportType))
                    {
                        return;
                    }
                }

                for (float j = -i; j <= i; j += 2) // Vertical
                {    
                    if (tryProduceTransport(getPosition() + new Vector3(j, 0, -i), transportType))
                    {
                        return;
                    }

                    if (tryProduceTransport(getPosition() + new Vector3(j, 0, i), transportType))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A spot is used only if it has an active graph node and no active transport within 1 unit
        /// of that node. The new transport takes the structure's rotation and variant and is
        /// created at the node position.
        /// </summary>
        private bool tryProduceTransport(Vector3 position, TransportType transportType)
        {
            NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(position);

            if (node != null && node.isActive())
            {
                Transport neighbourTransport = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Transport>(position);

                if (neighbourTransport == null || Vector3.Distance(neighbourTransport.getPosition(), node.getPosition()) > 1)
                {
                    TransientSingleton<EntityManager>.CurrentInstance.createTransport(typeof(Transport), transportType, node.getPosition(), getRotation(), getVariant(), 0, transportType.getCosts(), this);
                    
                    return true;
                }
            }

            return false;
        }

        public void cancelCrafting(CraftRecipe craftRecipe)
        {
            mStructureSaveState.CraftQueue.cancelCrafting(craftRecipe);
        }

        public void cancelPendingCrafting()
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                mStructureSaveState.CraftQueue.cancelPendingCrafting();
            }
        }

        public int calculatePredictedFreeSpace()
        {
            return mStructureSaveState.CraftQueue.calculatePredictedFreeSpace();
        }

        /// <summary>
        /// Counts stored inputs, capping each at the recipe's requirement. For example, a recipe
        /// needing 3 wood and 2 stone with 5 wood and 1 stone stored gives 3 + 1 = 4.
        /// </summary>
        public int countReadyRecipeItems(Recipe recipe)
        {
            EntityAmounts readyRecipeMaterials = recipe.getInputs();
            int toolAmount = 0;

            for (int i = 0; i < readyRecipeMaterials.getEntryCount(); i++)
            {
                EntityAmount craftMaterial = readyRecipeMaterials.getEntry(i);

                toolAmount += Mathf.Min(mPhysicalEntitySaveState.SlotStorage.countOfType(craftMaterial.getResourceType()), craftMaterial.getAmount());
            }

            return toolAmount;
        }

        public GameObject[] getResourceAnchors()
        {
            return mResourceAnchors;
        }
        
        /// <summary>
        /// Applies damage through decayCondition and reports true once condition has hit its
        /// minimum. A totally damaged structure takes no further damage.
        /// </summary>
        public override bool attackDamage(float damage, Being attacker)
        {
            if (!mStructureSaveState.TotallyDamaged)
            {
                decayCondition(damage);

                return mCondition.isMin();
            }

            return false;
        }

        /// <summary>
        /// Runs after condition decays. A model swap re-reads the anchors. Dropping from
        /// operational below the minimum triggers onNotOperational, and reaching the minimum
        /// triggers onTotallyDamaged.
        /// </summary>
        protected override void onConditionDecay(bool wasOperational)
        {
            if (refreshModel())
            {
                updateAnchors();

                if (mTextureSet == TextureSet.Snow)
                {
                    // Model refreshed, reapply snow texture
                    setStaticShader(mTextureSet);
                }
            }

            if (wasOperational)
            {
                if (mCondition.getValue() < MinOperationalCondition)
                {
                    onNotOperational();
                }
            }

            if (mCondition.isMin())
            {
                onTotallyDamaged();
            }
        }

        /// <summary>
        /// A structure that stops working cancels all crafting, drops everything it holds and
        /// refreshes its GUI.
        /// </summary>
        private void onNotOperational()
        {
            if (mStructureSaveState.CraftQueue != null)
            {
                mStructureSaveState.CraftQueue.cancelAllCrafting();
            }

            emptySlots();

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
        }

        /// <summary>
        /// Plays the type's destruction particles (NumParticles means none) and the destruction
        /// sound. It then destroys the structure and marks it totally damaged.
        /// </summary>
        private void onTotallyDamaged()
        {
            GlobalParticles destructionParticles = getStructureType().getDestructionParticles();

            if (destructionParticles != GlobalParticles.NumParticles)
            {
                ParticleWrapper particleWrapper = TransientSingleton<ParticleManager>.CurrentInstance.create(GlobalResources.getParticles(destructionParticles), getPosition(), getRotation());

                particleWrapper.stop(2f);
            }

            Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.StructureDestroyed, getPosition());

            TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);

            mStructureSaveState.TotallyDamaged = true;
        }

        /// <summary>
        /// Drops humans first, then everything left, passing each dropped entity to onDropItem to
        /// be placed outside.
        /// </summary>
        public void emptySlots()
        {
            List<PhysicalEntity> toBeDrop = new List<PhysicalEntity>();
            
            dropItems(SlotType.Human, EntityFlags.None, toBeDrop);
            onDropItems(toBeDrop);
            
            List<PhysicalEntity> allDrop = new List<PhysicalEntity>();
            
            dropAllItems(allDrop);
            onDropItems(allDrop);
        }

        private void onDropItems(List<PhysicalEntity> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                onDropItem(items[i]);
            }
        }

        /// <summary>
        /// A dropped Being is placed within 1 unit of the walkable node nearest the targeting
        /// point. It then walks to a random node 10-20 units beyond the structure's largest half
        /// size. A dropped Resource is placed at a random drop position and snapped to the floor.
        /// </summary>
        public void onDropItem(PhysicalEntity item)
        {
            RandomGenerator rng = Singleton<RandomGenerator>.Instance;

            Being being = item as Being;
            
            if (being != null)
            {
                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

                Vector3 nodePosition = navigationGraph.findNearestActiveNode(getTargetingPosition()).getPosition();

                float distFromStructure = getMaxHalfSize() + rng.range(10f, 20f);

                Vector3 targetPosition = navigationGraph.findNearestActiveNode(getTargetingPosition() + rng.randomFlatDirection() * distFromStructure).getPosition();
                
                being.setPosition(nodePosition + rng.rangeFlatVector(1));
                being.goTo(targetPosition, 1, null, null);
            }

            Resource resource = item as Resource;

            if (resource != null)
            {
                resource.setPosition(getRandomDropPosition());
                resource.snapToFloor();
            }
        }

        /// <summary>
        /// Extracts every item of one slot and places each outside via onDropItem.
        /// </summary>
        public void emptySlot(Slot slot)
        {
            while (slot.getAmount() > 0)
            {
                PhysicalEntity entity = slot.getEntity(0);

                extractItem(entity);

                onDropItem(entity);
            }
        }

        /// <summary>
        /// Evicts the whole first resource slot whose first item lacks all the given flags. The
        /// evicted items are placed in front of the structure at its largest half size, with up to
        /// 1 unit of random spread. At most one slot is emptied per call.
        /// </summary>
        public void makeRoomForResource(EntityFlags flags)
        {
            SlotStorage slotStorage = mPhysicalEntitySaveState.SlotStorage;
            int slotCount = slotStorage.getSlotCount();

            for (int i = 0; i < slotCount; i++)
            {
                Slot slot = slotStorage.getSlot(i);

                if (slot.getSlotType() == SlotType.Resource)
                {
                    int slotAmount = slot.getAmount();

                    if (slotAmount > 0)
                    {
                        if (!slot.getEntity(0).hasAnyFlag(flags))
                        {
                            // Found an entity of mismatching type, kick it out to make room

                            while (slot.getAmount() > 0)
                            {
                                PhysicalEntity entity = slot.getEntity(0);
                                extractItem(entity);
                                entity.setPosition(getPosition() + getMaxHalfSize() * getDirection() + Singleton<RandomGenerator>.Instance.rangeFlatVector(1));
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each repeat action into a task when one is needed and none of that task type
        /// already targets the structure. Nothing is created while a recycle task targets it.
        /// Mining and water also need the production limit to have room.
        /// </summary>
        public void updateRepeatContextActions()
        {
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            if (mPhysicalEntitySaveState.RepeatContextActions != null && mPhysicalEntitySaveState.RepeatContextActions.Count > 0)
            {
                if (!taskManager.anyTasksTargeting<TaskRecycle>(this))
                {
                    for (int i = 0; i < mPhysicalEntitySaveState.RepeatContextActions.Count; i++)
                    {
                        switch (mPhysicalEntitySaveState.RepeatContextActions[i])
                        {
                            case ContextActionType.Mine:
                                if (isOperational() && anySpaceLeft(SlotType.Resource))
                                {
                                    if (TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(getStructureType().getProducedResource().getResourceType()) > 0)
                                    {
                                        if (!taskManager.anyTasksTargeting<TaskMineUnderground>(this))
                                        {
                                            taskManager.createEntityTask<TaskMineUnderground>(this);
                                        }
                                    }
                                }
                                break;
                            case ContextActionType.ExtractWater:
                                if (isOperational())
                                {
                                    if (TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType()) > 0)
                                    {
                                        if (!taskManager.anyTasksTargeting<TaskExtractWater>(this))
                                        {
                                            taskManager.createTaskExtractWater(this, null);
                                        }
                                    }
                                }
                                break;
                            case ContextActionType.Repair:
                                if (!TransientSingleton<AttackManager>.CurrentInstance.isInTension())
                                {
                                    if (needsRepair())
                                    {
                                        if (!taskManager.anyTasksTargeting<TaskRepair>(this))
                                        {
                                            taskManager.createEntityTask<TaskRepair>(this);
                                        }
                                    }
                                }
                                break;
                            case ContextActionType.Refuel:
                                if (isOperational())
                                {
                                    if (mFuel.isCritical())
                                    {
                                        if (!taskManager.anyTasksTargeting<TaskFuel>(this))
                                        {
                                            taskManager.createEntityTask<TaskFuel>(this);
                                        }
                                    }
                                }
                                break;
                            case ContextActionType.KeepAnimals:
                                // Animal keeping starts once food or water falls short of what the
                                // domestic animals need. For example, 5 animals need 3 food and 3
                                // water, because the count is capped at 3.
                                if (containsAny(EntityFlags.Domestic))
                                {
                                    if (getAnimalFood() < getRequiredAnimalFood() || getAnimalWater() < getRequiredAnimalWater())
                                    {
                                        if (!taskManager.anyTasksTargeting<TaskKeepAnimals>(this))
                                        {
                                            taskManager.createEntityTask<TaskKeepAnimals>(this);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The requirement equals the number of domestic animals, capped at 3; the water
        /// requirement uses the same rule.
        /// </summary>
        public int getRequiredAnimalFood()
        {
            return Mathf.Min(countOfType(EntityFlags.Domestic), 3);
        }

        public int getRequiredAnimalWater()
        {
            return Mathf.Min(countOfType(EntityFlags.Domestic), 3);
        }

        public int getAnimalFood()
        {
            return countOfType(EntityFlags.HerbivoreEdible);
        }

        public int getAnimalWater()
        {
            return countOfType(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType());
        }
        
        /// <summary>
        /// Bridges build their model from the current build progress and length instead of
        /// instantiating the type's fixed model.
        /// </summary>
        protected override GameObject instantiateModel(GameObject model)
        {
            if (hasAnyFlag(EntityFlags.Bridge))
            {
                return getStructureType().createBridgeModel(mBuildableSaveState.BuildProgress, mStructureSaveState.Length);
            }
            else
            {
                return base.instantiateModel(model);
            }
        }

        /// <summary>
        /// Starts the looping crafting sound only if none is playing and the type has one.
        /// </summary>
        private void startCraftingSound()
        {
            if (mCraftingSoundSlotIndex == -1)
            {
                SfxDefinition sfxDefinition = AudioList<AudioListGameEntities>.Instance.getCraftingSound(getStructureType());

                if (sfxDefinition != null)
                {
                    mCraftingSoundSlotIndex = Singleton<SfxPlayer>.Instance.play3D(sfxDefinition, getPosition(), AudioFlags.Loop | AudioFlags.Fade, 1f);
                }
            }
        }
        
        private void startCraftingAnimation()
        {
            if (hasAnyFlag(EntityFlags.CraftingAnimation))
            {                
                playAnimation(AnimationType.Crafting, WrapMode.Loop);
            }
        }

        private void stopCraftingSound()
        {
            if (mCraftingSoundSlotIndex != -1)
            {
                Singleton<SfxPlayer>.Instance.stop(mCraftingSoundSlotIndex, AudioFlags.Loop | AudioFlags.Fade, 1f);
                mCraftingSoundSlotIndex = -1;
            }
        }
        
        private void stopCraftingAnimation()
        {
            if (hasAnyFlag(EntityFlags.CraftingAnimation))
            {           
                stopAnimation();
            }
        }

        /// <summary>
        /// Builds the collision volume from the first mesh filter, with the type's scale and child
        /// offset. A hemisphere uses the larger scaled x/z extent as radius and twice the scaled y
        /// extent as height. A bridge box is stretched to Length and shifted forward by half of it.
        /// Other boxes are scaled while keeping their bottom: a box centred at y=2 with height 4,
        /// scaled 0.5 in y, becomes height 2 centred at y=1. Returns null without a child model.
        /// </summary>
        public override OrientedVolume calculateBoundingVolume()
        {
            if (mChildObject != null)
            {
                Vector3 childOffset = getStructureType().getChildOffset();

                Vector3 scale = getStructureType().getBoundingVolumeScale();

                MeshFilter[] meshFilters = mChildObject.GetComponentsInChildren<MeshFilter>();

                if (meshFilters == null || meshFilters.Length == 0)
                {
                    throw new Exception("Structure model has no mesh filter: " + this);
                }

                if (meshFilters[0].sharedMesh == null)
                {
                    throw new Exception("Structure model has no mesh: " + this + ", in mesh filter: " + meshFilters[0].name);
                }

                Bounds meshBounds;

                if (hasAnyFlag(EntityFlags.MultiMesh) || (!isBuilt() && meshFilters.Length > 1))
                {
                    // Since bounds are taken from first mesh filter in list, which for a multimesh structure is any random structure
                    // So add a fake bounds based on cell size
                    // Cell size is half extents, so b2 is hard coded to 1

                    Vector3 b2 = new Vector3(getStructureType().getCellSize().x, 0.5f, getStructureType().getCellSize().y);
                    // This box is centred at b2 with size 2*b2, so its min corner is at the
                    // origin, its half extents equal the cell size and its height is 1.
                    meshBounds = new Bounds(b2, b2 * 2);
                }
                else
                {
                    meshBounds = meshFilters[0].sharedMesh.bounds;
                }

                Vector3 extents = meshBounds.extents;

                if (hasAnyFlag(EntityFlags.HemisphereCollision))
                {
                    BoundingHemiSphere boundingHemiSphere = new BoundingHemiSphere(Constants.Vector3Zero, Mathf.Max(extents.x * scale.x, extents.z * scale.z), extents.y * 2 * scale.y);

                    return new OrientedVolume(mObject.transform, boundingHemiSphere);
                }
                else
                {
                    BoundingBox boundingBox = new BoundingBox(meshBounds);

                    if (hasAnyFlag(EntityFlags.Bridge))
                    {
                        Vector3 size = boundingBox.getSize();
                        size.z = mStructureSaveState.Length;
                        boundingBox.setSize(size);
                        boundingBox.setPosition(boundingBox.getPosition() + Constants.Vector3Forward * mStructureSaveState.Length * 0.5f);
                    }
                    else
                    {
                        Vector3 size = boundingBox.getSize();

                        float botoomY = boundingBox.getCenter().y - boundingBox.getSize().y * 0.5f;

                        boundingBox.setSize(Vector3.Scale(size, scale));

                        Vector3 dynamicPosition = boundingBox.getPosition() + childOffset;

                        dynamicPosition.y = botoomY + boundingBox.getSize().y * 0.5f;

                        boundingBox.setPosition(dynamicPosition);
                    }

                    return new OrientedVolume(mObject.transform, boundingBox);
                }
            }

            return null;
        }

        /// <summary>
        /// Starts the crafting sound and animation for each crafter; the count lets removeCrafter
        /// stop them only when the last crafter leaves.
        /// </summary>
        public void addCrafter()
        {
            startCraftingSound();
            startCraftingAnimation();

            mStructureSaveState.CrafterCount++;
        }

        /// <summary>
        /// When the count returns to 0, the sound, animation and particles stop; the particles
        /// start again on the next crafting progress.
        /// </summary>
        public void removeCrafter()
        {
            mStructureSaveState.CrafterCount--;

            if (mStructureSaveState.CrafterCount == 0)
            {
                stopCraftingSound();
                stopCraftingAnimation();
                stopCraftingParticles();
            }
        }

        /// <summary>
        /// Adds the CleanupBehaviour component to the child model on first use and registers the
        /// instanced material with it.
        /// </summary>
        public void storeMaterial(Material material)
        {
            CleanupBehaviour cleanupBehaviour = mChildObject.GetComponent<CleanupBehaviour>();

            if (cleanupBehaviour == null)
            {
                cleanupBehaviour = mChildObject.AddComponent<CleanupBehaviour>();
            }

            cleanupBehaviour.addMaterial(material);
        }

        /// <summary>
        /// Rebuilds the visible pile from scratch. The random generator is seeded with the entity
        /// id, so the same contents give the same layout on every rebuild. The first prop sits at
        /// the centre. Later props scatter within half the layer radius and are pushed 0.5 further
        /// out unless very close to the centre. Each prop is raised by its layer and turned up to
        /// 20 degrees.
        /// </summary>
        private void updateVisibleStorage()
        {
            if (isBuilt())
            {
                if (hasAnyFlag(EntityFlags.VisibleStorage))
                {
                    RandomGenerator rng = new RandomGenerator(getId());

                    int totalResourceIndex = 0;
                    int layerIndex = 0;

                    UnityEngine.Object.Destroy(mStorageProps);

                    mStorageProps = new GameObject();
                    mStorageProps.name = "Storage props";
                    mStorageProps.transform.SetParent(mObject.transform, false);

                    int slotCount = getSlotCount();

                    for (int i = 0; i < slotCount; i++)
                    {
                        Slot storageSlot = getSlot(i);

                        int slotAmount = storageSlot.getAmount();
                        
                        for (int j = 0; j < slotAmount; j++)
                        {
                            if (totalResourceIndex % StorageLayerSkip[layerIndex] == 0)
                            {
                                ResourceType resourceType = storageSlot.getEntityType() as ResourceType;

                                GameObject model = UnityEngine.Object.Instantiate(resourceType.getModelStorage());
                                model.transform.SetParent(mStorageProps.transform, false);

                                Vector3 randomOffset = Constants.Vector3Zero;

                                if (totalResourceIndex > 0)
                                {
                                    float radius = StorageLayerRadius[layerIndex] * getStructureType().getStorageRadius();

                                    randomOffset = rng.rangeFlatVector(radius * 0.5f);
                                    
                                    if (randomOffset.sqrMagnitude > 0.05f)
                                    {
                                        randomOffset += randomOffset.normalized * 0.5f;
                                    }
                                }

                                model.transform.position = getPosition() + randomOffset + layerIndex * Constants.Vector3Up * LayerHeight;
                                model.transform.rotation = Quaternion.Euler(0, rng.range(-20f, 20f), 0);
                            }
                            
                            totalResourceIndex++;

                            // The layer advances once the running index passes that layer's
                            // threshold, as laid out at StorageLayers.
                            if (layerIndex < StorageLayers.Length && totalResourceIndex > StorageLayers[layerIndex])
                            {
                                layerIndex++;
                            }
                        }
                    }

                    Util.setLayerRecursive(mStorageProps, GameConstants.StructurePropsLayerIndex);
                }
            }
        }

        /// <summary>
        /// The sign floats 1.5 above the structure's height. It throws while there is no bounding
        /// volume, since the entity is not active yet.
        /// </summary>
        public override Vector3 getSignPosition()
        {
            if (mBoundingVolume == null)
            {
                throw new Exception("Can not get sign for inactive entity: " + getName());
            }

            return getPosition() + Constants.Vector3Up * (getHeight() + 1.5f);
        }

        public bool isRegular()
        {
            return !getStructureType().hasAnyFlag(EntityFlags.Wall);
        }

        public Resource extractEmergencyFood()
        {
            if (isOperational() && mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.extractEmergencyFood();
            }

            return null;
        }

        public bool anyReadyRecipes()
        {
            if (isOperational() && mStructureSaveState.CraftQueue != null)
            {
                return mStructureSaveState.CraftQueue.anyReadyRecipes();
            }

            return false;
        }

        /// <summary>
        /// Picks a random door and drops one unit along its forward direction, converted from model
        /// space. Without doors it uses the structure position. Either way, up to 0.5 units of flat
        /// random spread is added.
        /// </summary>
        public Vector3 getRandomDropPosition()
        {
            Vector3 dropPosition = getPosition();

            if (mDoors != null && mDoors.Length > 0)
            {
                GameObject door = mDoors[Singleton<RandomGenerator>.Instance.range(mDoors.Length)];
            
                dropPosition = mChildObject.transform.TransformPoint(door.transform.position + door.transform.forward);
            }

            return dropPosition + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f);
        }

        /// <summary>
        /// Only storage, shelters and watchtowers with slots and no recipes can be emptied by the
        /// player.
        /// </summary>
        public override bool canEmptySlots()
        {
            return getSlotCount() > 0 && (hasAnyFlag(EntityFlags.Storage | EntityFlags.Shelter | EntityFlags.Watchtower)) && getStructureType().getRecipes() == null;
        }

        /// <summary>
        /// Extends the entity type's tooltip with an on/off line for continuous production and a
        /// smaller craft hint. The hint wraps at 320 adjusted GUI units.
        /// </summary>
        public GuiLayout getProductionLayout(EntityType entityType)
        {
            GuiLayout layout = entityType.getTooltipLayout();
            
            string text = StringList.get("tooltip_continous_production") + ": (b)" + StringList.get(isProductionContinuous(entityType) ? "on" : "off") + "(/b)";

            text = StringReplacer.replace(text, ReplacementFlags.Markup);

            GuiLabel additionalLabel = new GuiLabel(text, GuiElementSize.Small, GuiFlags.DontClickTemporaryTooltip | GuiFlags.AlignVertical);
            additionalLabel.setTextColor(GuiSettings.Instance.TextColor);
            
            layout.add(additionalLabel);

            float tooltipWidth = GuiConstants.getAdjustedSize(320f);

            string tipText = StringReplacer.replace(StringList.get("tooltip_craft"), ReplacementFlags.Markup);
            
            GuiLabel tipLabel = new GuiLabel(tipText, GuiElementSize.VerySmall, GuiFlags.AlignHorizontal | GuiFlags.DontClickTemporaryTooltip, tooltipWidth);
            tipLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            
            layout.add(tipLabel);

            return layout;
        }
     
        #endregion
    }
}
