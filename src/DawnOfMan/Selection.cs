/*
 * Keeps the player's set of selected entities, draws an outline, tint, arrow or ground ring for
 * each, and turns clicks, box drags, double clicks and commands into changes to that set or into
 * orders for the selected residents or animals. Calls from outside to select or deselect are only
 * queued, and update applies them later along with the short highlight timers. The click, drag and
 * command handlers change the entry list at once. What lies under the cursor comes from
 * calculateSelectedEntity, which wraps trees, minables, details, banks and work areas in new
 * temporary entities, so membership tests compare wrapped references or work areas instead of
 * object identity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// The list of entries is the selection, kept in the order entities were added;
    /// hasSelectionChanged and isUniform both depend on that order.
    /// </summary>
    public class Selection : TransientSingleton<Selection>
    {
        /// <summary>
        /// add ignores any entity once this many entries exist, so a drag or double click over a
        /// large group keeps only the first twenty it accepts.
        /// </summary>
        public const int MaxEntities = 20;
        /// <summary>
        /// Seconds that an entity highlight or ground marker stays visible; update counts
        /// mHighlightTimer down from this value by each timeStep.
        /// </summary>
        public const float HighlightTime = 0.25f;

        /// <summary>
        /// One entry per selected entity, each owning the visuals built for it; any entry taken out
        /// of this list must have destroy called on it, or its outline, tint or marker remains.
        /// </summary>
        private List<SelectionEntry> mEntries;
        /// <summary>
        /// Filled by select and applied by the next update as a replacement of the whole selection
        /// rather than an addition to it.
        /// </summary>
        private List<PhysicalEntity> mPendingSelection;
        /// <summary>
        /// Filled by deselect, which only queues entities that are selected at the time of the
        /// call; cleared after the next update removes them.
        /// </summary>
        private List<PhysicalEntity> mPendingDeselection;
        private List<TerrainRef> mPendingDeselectionRefs;
        /// <summary>
        /// Snapshot made by clearAndStore and used and set back to null by restore, so each restore
        /// needs an earlier clearAndStore.
        /// </summary>
        private List<PhysicalEntity> mStoredEntities;

        /// <summary>
        /// Entity and color given to the last highlight call; update builds a real entry from them,
        /// so only the last call before an update shows.
        /// </summary>
        private PhysicalEntity mPendingHighlight;
        private Color mPendingHighlightColor;
        /// <summary>
        /// Live highlight entry, held apart from mEntries so a highlighted entity does not count as
        /// selected.
        /// </summary>
        private SelectionEntry mHighlightedEntity;
        /// <summary>
        /// Ground marker placed by highlight(Vector3) and removed by update when the timer runs
        /// out.
        /// </summary>
        private GameObject mGoHighlight;

        /// <summary>
        /// Throttle for box selection: onSelectionDrag only recomputes while this is zero or below
        /// and then sets it to SelectionDragCooldown.
        /// </summary>
        private float mSelectionDragTimer = 0f;
        /// <summary>
        /// Shared by both highlight kinds; each highlight call sets it back to HighlightTime, and
        /// update counts it down.
        /// </summary>
        private float mHighlightTimer = 0f;

        /// <summary>
        /// Seconds between two box-selection recomputations while a drag is in progress.
        /// </summary>
        private const float SelectionDragCooldown = 0.1f;
        /// <summary>
        /// Radii passed to the find-same-nearby lookups in onSelectionDoubleClick: 25 for work
        /// areas and ordinary entities, 75 for banks, 20 for trees, 5 for details.
        /// </summary>
        private const float DoubleClickRadius = 25f;
        private const float DoubleClickBankRadius = 75f;
        private const float DoubleClickTreeRadius = 20f;
        private const float DoubleClickDetailRadius = 5f;
        /// <summary>
        /// Range passed to the entity, plant and box selection casts.
        /// </summary>
        private const float MaxSelectionDistance = 250f;

        /// <summary>
        /// Largest offset from the clicked point that calculateCenter allows for any group member
        /// along x or z; the group formation is shrunk to fit inside it.
        /// </summary>
        public const float ResidentCommandMaxOffset = 4f;
        public const float AnimalCommandMaxOffset = 7f;

        /// <summary>
        /// Only creates the selection and pending lists; mStoredEntities stays null until
        /// clearAndStore runs.
        /// </summary>
        public Selection(EntityManager entityManager, BankManager bankManager, GameGuiManager gameGuiManager)
        {
            mEntries = new List<SelectionEntry>();
            mPendingSelection = new List<PhysicalEntity>();
            mPendingDeselection = new List<PhysicalEntity>();
            mPendingDeselectionRefs = new List<TerrainRef>();
        }

        /// <summary>
        /// Runs the base teardown and then destroys every entry, so no outline, tint or marker
        /// objects outlive the selection.
        /// </summary>
        public override void destroy()
        {
            base.destroy();
            clear();
        }

        /// <summary>
        /// Order matters here: queued selections apply first, then queued terrain-reference
        /// deselections, then entity deselections, so an entity selected and deselected in the same
        /// frame ends up not selected. After that it runs the drag throttle and both highlight
        /// timers.
        /// </summary>
        public void update(float timeStep)
        {
            // if there are pending selections, update the entity list
            if (mPendingSelection.Count > 0)
            {
                // clear any destroyed entities and remove existing entities from pending list
                for (int i = 0; i < mEntries.Count; i++)
                {
                    PhysicalEntity entity = mEntries[i].getEntity();
                    if (mPendingSelection.Contains(entity))
                    {
                        mPendingSelection.Remove(entity);
                    }
                    else
                    {
                        mEntries[i].destroy();
                        mEntries.RemoveAt(i);
                        // RemoveAt moves the next entry down into slot i, so the index steps back
                        // to check that entry as well.
                        i--;
                        continue;
                    }
                }

                for (int i = 0; i < mPendingSelection.Count; i++)
                {
                    // add still applies the twenty-entry limit and the isSelectable check, so a
                    // queued entity can be dropped here without any notice.
                    add(mPendingSelection[i]);
                }

                mPendingSelection.Clear();

                GameGuiManager.CurrentInstance.requestRefresh();
            }

            // handle pending deselections
            if (mPendingDeselectionRefs.Count > 0)
            {
                for (int i = 0; i < mPendingDeselectionRefs.Count; i++)
                {
                    // remove(TerrainRef) matches by isEquivalent and requests its own GUI refresh
                    // when it finds a match.
                    remove(mPendingDeselectionRefs[i]);
                }

                GameGuiManager.CurrentInstance.requestRefresh();
                mPendingDeselectionRefs.Clear();
            }
            if (mPendingDeselection.Count > 0)
            {
                for (int i = 0; i < mPendingDeselection.Count; i++)
                {
                    remove(mPendingDeselection[i]);
                }

                GameGuiManager.CurrentInstance.requestRefresh();
                mPendingDeselection.Clear();
            }

            if (mSelectionDragTimer > 0f)
            {
                mSelectionDragTimer -= timeStep;
            }

            // A new pending highlight replaces any live one at once, and the shared timer starts
            // again from HighlightTime.
            if (mPendingHighlight != null)
            {
                if (mHighlightedEntity != null)
                {
                    mHighlightedEntity.destroy();
                }
                // Uses the same visual builder as a selection, but with the task color chosen in
                // highlight in place of the outline color.
                mHighlightedEntity = createSelectionEntry(mPendingHighlight, mPendingHighlightColor);

                mPendingHighlight = null;

                mHighlightTimer = HighlightTime;
            }

            if (mHighlightedEntity != null)
            {
                mHighlightTimer -= timeStep;
                if (mHighlightTimer <= 0f)
                {
                    mHighlightedEntity.destroy();
                    mHighlightedEntity = null;
                }
            }

            // Unity's overloaded null test is true once the marker has really been destroyed, so
            // this branch stops running after the timer expires.
            if (mGoHighlight != null)
            {
                mHighlightTimer -= timeStep;
                if (mHighlightTimer <= 0f)
                {
                    GameObject.Destroy(mGoHighlight);
                }
            }
        }

        /// <summary>
        /// Only queues the entity; every select call made before the next update together forms the
        /// new selection.
        /// </summary>
        public void select(PhysicalEntity entity)
        {
            mPendingSelection.Add(entity);
        }

        /// <summary>
        /// anyValid picks the direct-task color when at least one order was given, and the
        /// invalid-task color when none was.
        /// </summary>
        public void highlight(PhysicalEntity entity, bool anyValid)
        {
            mPendingHighlight = entity;
            mPendingHighlightColor = anyValid ? GuiSettings.Instance.DirectTaskColor : GuiSettings.Instance.InvalidTaskColor;
        }

        /// <summary>
        /// Destroys the previous ground marker at once, places a new GoMarker at the point, and
        /// resets the shared highlight timer.
        /// </summary>
        public void highlight(Vector3 position)
        {
            GameObject.Destroy(mGoHighlight);
            mGoHighlight = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.GoMarker));
            mGoHighlight.transform.position = position;
            mHighlightTimer = HighlightTime;
        }

        /// <summary>
        /// Membership is tested at call time, so a terrain reference that is not selected is never
        /// queued.
        /// </summary>
        public void deselect(TerrainRef terrainRef)
        {
            if (contains(terrainRef))
            {
                mPendingDeselectionRefs.Add(terrainRef);
            }
        }

        public void deselect(PhysicalEntity physicalEntity)
        {
            if (contains(physicalEntity))
            {
                mPendingDeselection.Add(physicalEntity);
            }
        }

        /// <summary>
        /// Works on the entry list at once instead of through the queues. Without shift the
        /// selection is cleared first, so the clicked entity can only be added; with shift the
        /// click toggles the entity within the current selection.
        /// </summary>
        public void onSelectionClick(bool shiftDown)
        {
            // shift key being down means the click shouldn't deselect any selected entities
            if (!shiftDown)
            {
                if (mEntries.Count > 0)
                {
                    clear();
                    GameGuiManager.CurrentInstance.requestRefresh();
                }
            }

            PhysicalEntity clickedEntity = calculateSelectedEntity();
            if (clickedEntity != null)
            {
                if (clickedEntity.isSelectable())
                {
                    // Temporary entities are new wrappers made on each cast, so the selected copy
                    // is found again through its wrapped terrain reference; removing by reference
                    // would find no match.
                    if (contains(clickedEntity))
                    {
                        if (clickedEntity.isTemporary())
                        {
                            remove(clickedEntity.getWrappedTerrainEntity());
                        }
                        else
                        {
                            remove(clickedEntity);
                        }
                    }
                    else
                    {
                        add(clickedEntity);
                    }
                    GameGuiManager.CurrentInstance.requestRefresh();
                }
            }
            // Plays the click sound when anything is still selected; otherwise the GUI is told
            // that nothing is selected.
            if (mEntries.Count > 0)
            {
                SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.SelectionClick, AudioFlags.None, 1.0f);
            }
            else
            {
                GameGuiManager.CurrentInstance.onNoSelection();
            }
        }

        /// <summary>
        /// Builds a screen rectangle from the two corners in any order. Example: down (100,300) and
        /// up (40,200) → x 40, y 200, width 60, height 100. It runs at most once per cooldown while
        /// the drag goes on.
        /// </summary>
        public void onSelectionDrag(Vector3 downPos, Vector3 upPos)
        {
            if (mSelectionDragTimer <= 0f)
            {
                Rect selectionRect = new Rect(Mathf.Min(downPos.x, upPos.x), Mathf.Min(downPos.y, upPos.y), Mathf.Abs(downPos.x - upPos.x), Mathf.Abs(downPos.y - upPos.y));

                List<PhysicalEntity> entities = EntityManager.CurrentInstance.selectionCast(selectionRect, MaxSelectionDistance);
                List<PhysicalEntity> selectedEntities = new List<PhysicalEntity>(entities.Count);
                // Filter by priority: if the box holds any resident, only residents are kept;
                // otherwise, if it holds any being, only beings are kept; otherwise every kind is
                // kept.
                bool anyResidents = anyOfType<Resident>(entities);
                bool anyBeings = anyOfType<Being>(entities);
                for (int i = 0; i < entities.Count; i++)
                {
                    PhysicalEntity entity = entities[i];
                    if (canSelect(entity, anyResidents, anyBeings))
                    {
                        selectedEntities.Add(entity);
                    }
                }
                // The selection is rebuilt only when the result differs, so repeated drag ticks
                // over the same box do not destroy and recreate every outline.
                if (hasSelectionChanged(selectedEntities))
                {
                    clear();
                    for (int i = 0; i < selectedEntities.Count; i++)
                    {
                        add(selectedEntities[i]);
                    }
                    GameGuiManager.CurrentInstance.requestRefresh();
                }
                // The cooldown restarts even when nothing changed, so the throttle holds for the
                // whole drag.
                mSelectionDragTimer = SelectionDragCooldown;
            }
        }

        /// <summary>
        /// Compares in order as well as by content. Example: entries [A, B] and candidates [B, A]
        /// count as changed, and so do lists of different lengths.
        /// </summary>
        private bool hasSelectionChanged(List<PhysicalEntity> entities)
        {
            if (entities.Count == mEntries.Count)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i] != mEntries[i].getEntity())
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the resident and being priority from onSelectionDrag, then the hunter and
        /// fighter selection keys. A held key keeps only residents that carry the matching tool,
        /// and with both keys held a resident needs both tools.
        /// </summary>
        private bool canSelect(PhysicalEntity entity, bool anyResidents, bool anyBeings)
        {
            if (anyResidents && !(entity is Resident))
            {
                return false;
            }
            if (anyBeings && !(entity is Being))
            {
                return false;
            }
            if (GameUtil.isGameActionDown(GameAction.HunterSelection))
            {
                Resident resident = entity as Resident;
                if (resident == null || !resident.hasTool(ResourceAttribute.Hunting))
                {
                    return false;
                }
            }
            if (GameUtil.isGameActionDown(GameAction.FighterSelection))
            {
                Resident resident = entity as Resident;
                if (resident == null || !resident.hasTool(ResourceAttribute.Fighting))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true on the first match; an empty list gives false.
        /// </summary>
        private bool anyOfType<T>(List<PhysicalEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] is T)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the clicked entity and then every nearby entity of the same kind, using a radius
        /// per kind. Work areas, trees, details and banks come back as raw references and are
        /// wrapped in new initialised entities, as calculateSelectedEntity does. A minable or any
        /// other entity goes to the last branch and the entity manager's lookup.
        /// </summary>
        public void onSelectionDoubleClick(bool shiftDown)
        {
            // shift key being down means the click shouldn't deselect any selected entities
            if (!shiftDown)
            {
                clear();
            }

            PhysicalEntity clickedEntity = calculateSelectedEntity();
            if (clickedEntity != null)
            {
                WorkAreaEntity workAreaEntity = clickedEntity as WorkAreaEntity;
                TreeEntity treeEntity = clickedEntity as TreeEntity;
                DetailEntity detailEntity = clickedEntity as DetailEntity;
                BankEntity bankEntity  = clickedEntity as BankEntity;
                EntityManager entityManager = EntityManager.CurrentInstance;
                // Guards against a duplicate when shift is held and the clicked entity is already
                // selected.
                if (!contains(clickedEntity))
                {
                    add(clickedEntity);
                }
                if (workAreaEntity != null)
                {
                    List<WorkArea> nearbyWorkAreas = TaskManager.CurrentInstance.findSameNearbyWorkAreas(workAreaEntity, DoubleClickRadius);
                    for (int i = 0; i < nearbyWorkAreas.Count; i++)
                    {
                        // The WorkArea overload of contains matches by work area identity, since
                        // each wrapper here is a new object.
                        if (!contains(nearbyWorkAreas[i]))
                        {
                            WorkAreaEntity nearbyWorkAreaEntity = new WorkAreaEntity(nearbyWorkAreas[i]);
                            nearbyWorkAreaEntity.init();
                            add(nearbyWorkAreaEntity);
                        }
                    }
                }
                else if (treeEntity != null)
                {
                    List<TreeRef> nearbyTrees = TerrainManager.CurrentInstance.findSameNearbyTrees(treeEntity.getTreeRef(), DoubleClickTreeRadius);
                    for (int i = 0; i < nearbyTrees.Count; i++)
                    {
                        if (!contains(nearbyTrees[i]))
                        {
                            TreeEntity nearbyTreeEntity = new TreeEntity(nearbyTrees[i]);
                            nearbyTreeEntity.init();
                            add(nearbyTreeEntity);
                        }
                    }
                }
                else if (detailEntity != null)
                {
                    List<DetailRef> nearbyDetails = TerrainManager.CurrentInstance.findSameNearbyDetails(detailEntity.getDetailRef(), DoubleClickDetailRadius);
                    for (int i = 0; i < nearbyDetails.Count; i++)
                    {
                        if (!contains(nearbyDetails[i]))
                        {
                            DetailEntity nearbyDetailEntity = new DetailEntity(nearbyDetails[i]);
                            nearbyDetailEntity.init();
                            add(nearbyDetailEntity);
                        }
                    }
                }
                else if (bankEntity != null)
                {
                    List<BankRef> nearbyBanks = BankManager.CurrentInstance.findSameNearbyBanks(bankEntity.getBankRef(), DoubleClickBankRadius);
                    for (int i = 0; i < nearbyBanks.Count; i++)
                    {
                        if (!contains(nearbyBanks[i]))
                        {
                            BankEntity nearbyBankEntity = new BankEntity(nearbyBanks[i]);
                            nearbyBankEntity.init();
                            add(nearbyBankEntity);
                        }
                    }
                }
                else
                {
                    List<PhysicalEntity> closeEntities = entityManager.findSameNearbyEntitities(clickedEntity, DoubleClickRadius);
                    for (int i = 0; i < closeEntities.Count; i++)
                    {
                        if (!contains(closeEntities[i]))
                        {
                            add(closeEntities[i]);
                        }
                    }
                }
            }

            // Refresh is requested even when nothing was under the cursor, because a non-shift
            // double click has already cleared the selection.
            GameGuiManager.CurrentInstance.requestRefresh();
        }

        /// <summary>
        /// When the settlement has a controllable animal type, orders go only to selected animals
        /// of that type; otherwise they go only to selected residents. Nothing happens if the
        /// selection holds none of the type that is needed.
        /// </summary>
        public void onCommand(bool doubleClick)
        {
            AnimalType controllableAnimal = SettlementManager.CurrentInstance.getControllableAnimal();
            if (controllableAnimal == null)
            {
                if (Selection.CurrentInstance.contains<Resident>())
                {
                    doResidentCommands(doubleClick);
                }
            }
            else
            {
                if (Selection.CurrentInstance.contains<Animal>())
                {
                    doAnimalCommands(controllableAnimal, doubleClick);
                }
            }
        }

        /// <summary>
        /// The cursor target is kept only if it is an Animal, so clicking any other entity makes
        /// the animals move to the ground point under the cursor instead. Mouse position and group
        /// center are worked out when the first matching animal is reached.
        /// </summary>
        private void doAnimalCommands(AnimalType controllableAnimal, bool doubleClick)
        {
            int count = getCount();
            Vector3? mousePos = null;
            Vector3 center = Constants.Vector3Zero;
            float offsetScale = 0f;
            Animal targetEntity = calculateSelectedEntity() as Animal;
            bool anyValid = false;
            for (int i = 0; i < count; i++)
            {
                Animal animal = mEntries[i].getEntity() as Animal;
                if (animal != null && animal.isAlive())
                {
                    if (animal.getAnimalType() == controllableAnimal)
                    {
                        if (mousePos == null)
                        {
                            mousePos = calculateMousePosition();
                            center = calculateCenter(out offsetScale, AnimalCommandMaxOffset);
                        }
                        // mousePos is null only when the terrain ray missed; an animal target can
                        // still be given an order in that case.
                        if (mousePos != null || targetEntity != null)
                        {
                            animal.resetWanderTime();
                            // Every animal move uses Separate; a double click also adds Sprint.
                            MoveFlags moveFlags = doubleClick ? MoveFlags.Sprint | MoveFlags.Separate : MoveFlags.Separate;
                            if (targetEntity == null)
                            {
                                // Keeps the group shape around the clicked point. Example: center
                                // (10,0,10), animal at (16,0,10), offsetScale 1, click (50,0,50) →
                                // destination (56,0,50).
                                Vector3 destination = mousePos.Value + (animal.getPosition() - center) * offsetScale;
                                animal.actionTo(destination, 0.5f, float.MaxValue, null, moveFlags);
                                anyValid = true;
                            }
                            else
                            {
                                // Only animals whose age is Adult or later in the enum attack, and
                                // only targets of a different animal type; a target of the same
                                // type gives no order and leaves anyValid false.
                                if (animal.getAge() >= Age.Adult && animal.getAnimalType() != targetEntity.getAnimalType())
                                {
                                    animal.actionTo(targetEntity, animal.getMeleeAttackRange(targetEntity), 30f, animal.findAiRule<CommandAnimalAttack>(), moveFlags);
                                    anyValid = true;
                                }
                            }
                        }
                    }
                }
            }
            // A target that is not itself selected is highlighted in a color that shows whether
            // any animal obeyed; otherwise the ground marker appears only when some animal was
            // given a move.
            if (targetEntity != null && !isSelected(targetEntity))
            {
                highlight(targetEntity, anyValid);
            }
            else if (mousePos != null)
            {
                if (anyValid)
                {
                    highlight(mousePos.Value);
                }
            }
        }

        /// <summary>
        /// Each living, active resident either acts on the entity under the cursor or, when there
        /// is none, moves toward the clicked ground point. The target checks run in a fixed order:
        /// attack, pick up, transport, build, enter, join an existing task, then context actions.
        /// The first that applies wins. Failure messages are collected and shown only if no
        /// resident got a valid order.
        /// </summary>
        private void doResidentCommands(bool doubleClick)
        {
            Vector3? mousePos = null;
            Vector3 center = Constants.Vector3Zero;
            float offsetScale = 0f;
            PhysicalEntity targetEntity = calculateSelectedEntity();
            if (targetEntity != null && Selection.CurrentInstance.isSelected(targetEntity))
            {
                // target entity is already selected (probably a group of residents), ignore it
                targetEntity = null;
            }
            // gather context actions here since doing it manually multiple times in the loop later has performance implications
            List<ContextAction> contextActions = null;
            if (targetEntity != null)
            {
                // Stays null when there is no target; onCommand treats null and empty lists alike.
                contextActions = targetEntity.getContextActions();
            }
            int count = getCount();
            bool anyValid = false;
            Task highlightTask = null;
            string totalMessage = string.Empty;
            for (int i = 0; i < count; i++)
            {
                Resident resident = mEntries[i].getEntity() as Resident;
                if (resident != null && resident.isActive() && resident.isAlive())
                {
                    if (targetEntity != null && resident != targetEntity)
                    {
                        Task otherTask = null;
                        if (shouldAttackEntity(resident, targetEntity))
                        {
                            // A very heavy transport is dropped before every kind of order, so the
                            // resident is free to move.
                            resident.detachVeryHeavyTransport();
                            if (giveAttackCommand(resident, targetEntity))
                            {
                                anyValid = true;
                            }
                        }
                        else if (shouldPickUpResource(resident, targetEntity))
                        {
                            MoveFlags moveFlags = doubleClick ? MoveFlags.Animate : MoveFlags.None;
                            resident.detachVeryHeavyTransport();
                            resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandPickUpResource>(), moveFlags);
                            anyValid = true;
                        }
                        else if (shouldGetTransport(resident, targetEntity))
                        {
                            MoveFlags moveFlags = doubleClick ? MoveFlags.Animate : MoveFlags.None;
                            resident.detachVeryHeavyTransport();
                            resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandGetTransport>(), moveFlags);
                            resident.resetWanderTime();
                            anyValid = true;
                        }
                        else if (shouldBuildEntity(resident, targetEntity))
                        {
                            resident.detachVeryHeavyTransport();
                            if (giveBuildCommand(resident, targetEntity as Buildable))
                            {
                                anyValid = true;
                            }
                        }
                        else if (shouldEnterEntity(resident, targetEntity))
                        {
                            MoveFlags moveFlags = doubleClick ? MoveFlags.Animate : MoveFlags.None;
                            resident.detachVeryHeavyTransport();
                            resident.actionTo(targetEntity, targetEntity.getTargetDistance(), float.MaxValue, resident.findAiRule<CommandEnterStructure>(), moveFlags);
                            anyValid = true;
                        }
                        else if (shouldJoinTask(resident, targetEntity, out otherTask))
                        {
                            // Joining: the resident's own task is cleared, the found task is
                            // marked direct, and the resident is assigned to it and set idle.
                            resident.clearTask();
                            otherTask.setDirect(true);
                            resident.setTask(otherTask);
                            resident.detachVeryHeavyTransport();
                            resident.setIdle(AnimationType.Count, 0f);
                            anyValid = true;
                        }
                        else
                        {
                            string message = null;
                            // highlightTask is shared by reference across residents, so the first
                            // doable context action creates one task and later residents join it
                            // until its direct performer limit is reached.
                            if (onCommand(resident, targetEntity, contextActions, ref highlightTask, ref message))
                            {
                                anyValid = true;
                            }
                            else
                            {
                                // Each stored message ends with a newline, so after four messages
                                // the text splits into five pieces and this path adds no more.
                                // Example: "a\nb\nc\nd\n" gives five pieces.
                                if (message != null && message.Length > 0 && totalMessage.Split('\n').Length < 5)     // limit multiple player error messages to 5 lines
                                {
                                    // Only a message identical to the last one added is skipped;
                                    // an earlier repeat that is not last is added again.
                                    if (!totalMessage.Trim().EndsWith(message))      // don't repeat yourself
                                    {
                                        totalMessage += message + "\n";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // only calculate mouse position and center if there is at least one resident affected by this command
                        if (mousePos == null)
                        {
                            // Worked out once and shared by every resident in the group, so all
                            // destinations use the same click point and center.
                            mousePos = calculateMousePosition();
                            center = calculateCenter(out offsetScale, ResidentCommandMaxOffset);
                        }

                        if (mousePos != null)
                        {
                            // offset destination by the resident's offset from the center of the group
                            // this makes the whole group maneuver like a squad instead of a swarm
                            Vector3 destination = mousePos.Value + (resident.getPosition() - center) * offsetScale;
                            // Reachability is checked for the clicked point, not the offset
                            // destination the resident is actually sent to.
                            if (resident.reachable(mousePos.Value))
                            {
                                giveGoCommand(resident, destination, doubleClick);
                                anyValid = true;
                            }
                            else
                            {
                                // This message is added for every unreachable resident, without
                                // the line limit or the repeat check used above.
                                totalMessage += StringList.get("error_location_not_reachable") + "\n";
                            }
                        }
                    }
                }
            }
            // The toast appears only when no resident got any valid order, and it stays for five
            // seconds.
            if (!anyValid && totalMessage.Length > 0)
            {
                Singleton<GuiManager>.Instance.showToast(totalMessage.Trim(), 5f);
            }
            // The target is highlighted whether or not anyone obeyed; anyValid picks the color.
            if (targetEntity != null)
            {
                highlight(targetEntity, anyValid);
            }
            if (mousePos != null)
            {
                if (anyValid)
                {
                    highlight(mousePos.Value);
                }
            }
        }

        /// <summary>
        /// Averages the positions of every selected entry, not just those being ordered, and
        /// measures spread as the larger of |dx| and |dz|, ignoring height. Example: entities at x
        /// 0 and x 12 → center 6, spread 6; with a limit of 4 the scale is 4/6 ≈ 0.67, so they land
        /// 4 units either side of the click. Callers only reach it inside loops over entries, so
        /// the count is at least one.
        /// </summary>
        private Vector3 calculateCenter(out float offsetScale, float maxCommandOffset)
        {
            float maxDistance = 0f;
            Vector3 center = Constants.Vector3Zero;
            for (int j = 0; j < mEntries.Count; j++)
            {
                center += mEntries[j].getEntity().getPosition();
            }
            center = center / (float)mEntries.Count;
            for (int j = 0; j < mEntries.Count; j++)
            {
                Vector3 difference = center - mEntries[j].getEntity().getPosition();
                float distance = Mathf.Max(Mathf.Abs(difference.x), Mathf.Abs(difference.z));
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                }
            }
            // if the average offset is under the desired maximum, move each resident normally
            // otherwise, spread them out more so that the whole group is contained in their destination radius
            offsetScale = maxDistance < maxCommandOffset ? 1f : maxCommandOffset / maxDistance;
            return center;
        }

        /// <summary>
        /// Casts from the camera through the mouse against the terrain layer only, up to 200 units;
        /// a miss gives null, and no move order is given.
        /// </summary>
        private Vector3? calculateMousePosition()
        {
            Ray cameraRay = GameCamera.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(cameraRay, out hit, 200f, TerrainConstants.TerrainLayerMask))
            {
                return hit.point;
            }
            return null;
        }

        /// <summary>
        /// Neutral targets, young residents, residents without a hunting or fighting tool, and dead
        /// beings never attack. Raiders are always attacked. An animal is attacked if it is a
        /// predator and the resident has no hunting tool, or if it is flagged as attacking the
        /// settlement. Any other target falls through to the later checks, such as context actions.
        /// </summary>
        private bool shouldAttackEntity(Resident resident, PhysicalEntity target)
        {
            if (target.getTeam() == Team.None)
            {
                return false;
            }
            if (resident.getAge() == Age.Young)
            {
                return false;
            }
            if (!resident.hasTool(ResourceAttribute.Hunting) && !resident.hasTool(ResourceAttribute.Fighting))
            {
                return false;
            }
            Being targetBeing = target as Being;
            if (targetBeing != null && targetBeing.isDead())
            {
                return false;
            }
            if (target is Raider)
            {
                return true;
            }
            Animal targetAnimal = target as Animal;
            if (targetAnimal != null)
            {
                if (!resident.hasTool(ResourceAttribute.Hunting) && targetAnimal.getAnimalType().isPredator())
                {
                    return true;
                }
                if (targetAnimal.hasAnyStatusFlag(StatusFlags.AttackingSettlement))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Young residents cannot take heavy resources, and anyone already carrying something heavy
        /// cannot take any resource; only active resources qualify.
        /// </summary>
        private bool shouldPickUpResource(Resident resident, PhysicalEntity target)
        {
            Resource targetResource = target as Resource;
            if (targetResource == null)
            {
                return false;
            }
            if (resident.getAge() == Age.Young && targetResource.hasAnyFlag(EntityFlags.Heavy))
            {
                return false;
            }
            if (resident.containsAny(EntityFlags.Heavy))
            {
                return false;
            }
            if (targetResource != null && targetResource.isActive())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Young residents and residents that already have any attachment are refused; the
        /// transport itself must accept a human.
        /// </summary>
        private bool shouldGetTransport(Resident resident, PhysicalEntity target)
        {
            // children cannot ride, can ride already loaded handcart, cannot haul since less actions to assign...
            if (resident.getAge() == Age.Young)
            {
                return false;
            }
            // one transportable allowed for now
            if (resident.getAttachmentCount() > 0)
            {
                return false;
            }
            Transport targetTransport = target as Transport;
            if (targetTransport != null && targetTransport.canAttachHuman())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only unbuilt buildables that no task targets qualify; one that already has a task goes
        /// on to the join-task check.
        /// </summary>
        private bool shouldBuildEntity(Resident resident, PhysicalEntity target)
        {
            Buildable targetBuildable = target as Buildable;
            if (targetBuildable != null && !targetBuildable.isBuilt())
            {
                // don't assign residents to buildables that already have tasks
                if (!TaskManager.CurrentInstance.anyTasksTargeting(targetBuildable))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mines are excluded even when they could store the resident's entity type.
        /// </summary>
        private bool shouldEnterEntity(Resident resident, PhysicalEntity target)
        {
            Structure targetStructure = target as Structure;
            if (targetStructure != null && !targetStructure.hasAnyFlag(EntityFlags.Mine) && targetStructure.canStoreEntity(resident.getPhysicalEntityType()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Temporary terrain wrappers never qualify. A task already targeting the entity is joined
        /// only if the resident is not already performing it, has the task's tool whenever the
        /// attribute is anything but Count, and the task is joinable or has no performers, and
        /// canAssign accepts the resident.
        /// </summary>
        private bool shouldJoinTask(Resident resident, PhysicalEntity target, out Task task)
        {
            task = null;
            if (!target.isTemporary())
            {
                task = TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(target));
                if (task != null && !task.isPerformer(resident))
                {
                    if (task.getAttribute() != ResourceAttribute.Count && !resident.hasTool(task.getAttribute()))
                    {
                        return false;
                    }
                    TaskAvailability[] residentAvailabilities = new TaskAvailability[9];
                    TaskAvailability manualTaskAvailability = TaskAvailability.Unknown;
                    return (task.isJoinable() || task.getPerformerCount() == 0)
                        && task.canAssign(resident, task.getRequiredMaterials(), residentAvailabilities, ref manualTaskAvailability, true);
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the target's context actions in order and acts on the first one that is doable.
        /// The shared task is created only once, marked high priority if the target is. The
        /// resident is cleared, idled and unloaded before the performer limit check, so when the
        /// shared task is full the resident stays idle and the loop goes on. Only the first failure
        /// message is kept and passed back.
        /// </summary>
        private bool onCommand(Resident resident, PhysicalEntity targetEntity, List<ContextAction> contextActions, ref Task task, ref string overallMessage)
        {
            bool anyValid = false;
            string message = null;
            string firstMessage = null;
            if (contextActions != null && contextActions.Count > 0)
            {
                for (int i = 0; i < contextActions.Count; i++)
                {
                    ContextAction contextAction = contextActions[i];
                    if (contextAction.doable(targetEntity, resident, ref message))
                    {
                        //plan and assign task if not yet planned
                        if (task == null)
                        {
                            task = TaskManager.CurrentInstance.createTask(targetEntity, contextAction.getContextActionType());
                            task.setHighPriority(targetEntity.isHighPriority());
                        }
                        resident.clearTask();
                        resident.setIdle(AnimationType.Count, 0f);
                        resident.detachVeryHeavyTransport();
                        if (task.getPerformerCount() < task.getMaxDirectPerformers())
                        {
                            // only assign a certain number of performers per task
                            resident.setTask(task);
                            task.setDirect(true);
                            anyValid = true;
                            break; // break out of the loop because the action was valid and performed
                        }
                    }
                    else if (firstMessage == null)
                    {
                        firstMessage = message;
                    }
                }
            }
            if (!anyValid)
            {
                // Adding a null firstMessage leaves overallMessage as it was.
                overallMessage += firstMessage;
            }
            return anyValid;
        }

        /// <summary>
        /// Needs an active human with a weapon. The human drops everything attached, clears its
        /// task and sprints in, stopping at an attack distance that depends on the weapon's
        /// resource type. A false result leaves the caller's anyValid untouched.
        /// </summary>
        private bool giveAttackCommand(Human human, PhysicalEntity target)
        {
            if (human.isActive())
            {
                Resource weapon = human.findWeapon();
                if (weapon != null)
                {
                    human.detachAll();
                    human.clearTask();
                    human.actionTo(target, human.getArmedAttackDistance(target, weapon.getResourceType()),
                        30f, human.findAiRule<CommandAttack>(), MoveFlags.Sprint);
                    human.onDirectCommand();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new direct build task each time and assigns the human to it after clearing the
        /// human's current task.
        /// </summary>
        private bool giveBuildCommand(Human human, Buildable buildable)
        {
            if (!buildable.isBuilt())
            {
                TaskBuild taskBuild = TaskManager.CurrentInstance.createEntityTask<TaskBuild>(buildable);
                taskBuild.setDirect(true);
                human.clearTask();
                human.setTask(taskBuild);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A double click sends the resident sprinting and first detaches all attachments; a single
        /// click uses a normal goTo. Both stop within 0.5 units of the point.
        /// </summary>
        private void giveGoCommand(Resident resident, Vector3 point, bool sprint)
        {
            resident.clearTask();
            resident.onDirectCommand();
            resident.detachVeryHeavyTransport();
            if (sprint)
            {
                resident.detachAll();
                resident.actionTo(point, 0.5f, float.MaxValue, null, MoveFlags.Sprint);
            }
            else
            {
                resident.goTo(point, 0.5f, null);
            }
            resident.resetWanderTime();
        }

        /// <summary>
        /// Tries casts in a fixed order: entities, work areas, plants, trees, minables, details,
        /// banks. The first hit wins even if a later kind is nearer on screen. Each wrapped result
        /// is a new object, so callers compare it with the selection through contains, never by
        /// reference.
        /// </summary>
        private PhysicalEntity calculateSelectedEntity()
        {
            TerrainManager terrainManager = TerrainManager.CurrentInstance;
            EntityManager entityManager = EntityManager.CurrentInstance;
            Ray cameraRay = GameCamera.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);
            PhysicalEntity selectedEntity = entityManager.selectionCast(cameraRay, MaxSelectionDistance);
            if (selectedEntity != null)
            {
                return selectedEntity;
            }
            WorkArea workArea = TaskManager.CurrentInstance.workAreaCast(cameraRay);
            if (workArea != null)
            {
                WorkAreaEntity workAreaEntity = new WorkAreaEntity(workArea);
                workAreaEntity.init();
                return workAreaEntity;
            }
            PhysicalEntity plantEntity = entityManager.plantCast(cameraRay, MaxSelectionDistance);
            if (plantEntity != null)
            {
                return plantEntity;
            }
            TreeRef treeRef = terrainManager.treeCast(cameraRay);
            if (treeRef != null)
            {
                TreeEntity treeEntity = new TreeEntity(treeRef);
                treeEntity.init();
                return treeEntity;
            }
            MinableRef minableRef = terrainManager.minableCast(cameraRay);
            if (minableRef != null)
            {
                MinableEntity minableEntity = new MinableEntity(minableRef);
                minableEntity.init();
                return minableEntity;
            }
            DetailRef detailRef = terrainManager.detailCast(cameraRay);
            if (detailRef != null)
            {
                DetailEntity detailEntity = new DetailEntity(detailRef);
                detailEntity.init();
                return detailEntity;
            }
            BankRef bankRef = BankManager.CurrentInstance.bankCast(cameraRay);
            if (bankRef != null)
            {
                BankEntity bankEntity = new BankEntity(bankRef);
                bankEntity.init();
                return bankEntity;
            }
            return null;
        }

        /// <summary>
        /// Has no duplicate check, so callers test contains first. When the twenty-entry limit is
        /// reached, or the entity is not selectable, nothing happens and onSelected is not called.
        /// </summary>
        private void add(PhysicalEntity physicalEntity)
        {
            if (mEntries.Count >= MaxEntities)
            {
                return;
            }
            if (physicalEntity.isSelectable())
            {
                mEntries.Add(createSelectionEntry(physicalEntity, GuiSettings.Instance.SelectionOutlineColor));
                physicalEntity.onSelected();
            }
        }

        /// <summary>
        /// Builds the visuals for one entry according to the entity type's selection mode. Simple
        /// and Tinted swap shaders on the entity's own renderers and record the old shaders in the
        /// entry so they can be put back. SeparateOutline draws an outlined copy of the model.
        /// Arrow places a marker. Any other mode draws the bank's own selection object or a ground
        /// ring.
        /// </summary>
        private SelectionEntry createSelectionEntry(PhysicalEntity physicalEntity, Color color)
        {
            SelectionEntry selectionEntry = new SelectionEntry(physicalEntity);
            SelectionMode selectionMode = physicalEntity.getPhysicalEntityType().getSelectionMode();
            GameObject go = null;
            if (selectionMode == SelectionMode.Simple || selectionMode == SelectionMode.Tinted)
            {
                go = physicalEntity.getSelectionObject();
                if (go == null)
                {
                    throw new Exception("Could not get game object for entity: " + physicalEntity.getName());
                }
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
                Material warningMaterial = GlobalResources.getMaterial(GlobalMaterial.WarningSign);
                for (int i = 0; i < renderers.Length; i++)
                {
                    // Billboard marker renderers keep their look and get no selection shader.
                    if (renderers[i].gameObject.layer != GameConstants.BillboardMarkersLayerIndex)
                    {
                        Renderer renderer = renderers[i];
                        Material selectionSharedMaterial = getSelectionMaterial(renderer.gameObject, selectionMode);
                        // clone the materials here to avoid messed up shaders caused by the fact that unity overwrites shared materials when switching shaders
                        Material[] newMaterials = renderer.materials;
                        Shader[] originalShaders = new Shader[newMaterials.Length];
                        // The cleanup component is reused if an earlier selection already added
                        // one to this renderer's object.
                        CleanupBehaviour cleanup = renderer.gameObject.GetComponent<CleanupBehaviour>();
                        if (cleanup == null)
                        {
                            cleanup = renderer.gameObject.AddComponent<CleanupBehaviour>();
                        }
                        cleanup.addMaterials(newMaterials);
                        for (int j = 0; j < newMaterials.Length; j++)
                        {
                            Material newMaterial = newMaterials[j];
                            originalShaders[j] = newMaterial.shader;
                            // don't change the warning signs
                            if (newMaterial.shader != warningMaterial.shader)
                            {
                                newMaterial.shader = selectionSharedMaterial.shader;
                                // The color is converted to linear space here, while the
                                // SeparateOutline branch passes the color as given.
                                newMaterial.SetColor(ShaderId.SelectionOutlineColor, color.linear);
                                newMaterial.SetFloat(ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
                            }
                        }
                        selectionEntry.addShaders(renderer, originalShaders);
                    }
                }
            }
            else if (selectionMode == SelectionMode.SeparateOutline)
            {
                // The copy is owned by the entry and named after the entity so it can be found in
                // the scene hierarchy.
                go = GameObject.Instantiate<GameObject>(physicalEntity.getSelectionObject());
                go.name = "Selection object: " + physicalEntity.getName();
                selectionEntry.setSelectionObject(go);
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    // One outline material copy is shared by every kept renderer of the copy and
                    // is registered once for cleanup.
                    Material outlineMaterial = GameObject.Instantiate<Material>(GlobalResources.getMaterial(GlobalMaterial.SelectionOutline));
                    outlineMaterial.SetColor(ShaderId.SelectionOutlineColor, color);
                    outlineMaterial.SetFloat(ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        Renderer renderer = renderers[i];
                        // Structure prop and billboard marker children are destroyed in the copy,
                        // so the outline covers only the main body.
                        if (renderer.gameObject.layer != GameConstants.StructurePropsLayerIndex && renderer.gameObject.layer != GameConstants.BillboardMarkersLayerIndex)
                        {
                            renderer.material = outlineMaterial;
                        }
                        else
                        {
                            GameObject.Destroy(renderer.gameObject);
                        }
                    }
                    CleanupBehaviour cleanup = go.AddComponent<CleanupBehaviour>();
                    cleanup.addMaterial(outlineMaterial);
                }
            }
            else if (selectionMode == SelectionMode.Arrow)
            {
                selectionEntry.setSelectionObject(createSelectionArrowMarker(physicalEntity.getPosition(), color));
            }
            else
            {
                // Only a wrapped bank reference gets the bank's own selection object; everything
                // else gets a ring drawn on the terrain.
                BankRef bankRef = physicalEntity.getWrappedTerrainEntity() as BankRef;
                if (bankRef != null)
                {
                    selectionEntry.setSelectionObject(bankRef.getBank().createSelectionObject(color));
                }
                else
                {
                    selectionEntry.setSelectionObject(createSelectionObject(physicalEntity.getPosition(), physicalEntity.getSelectionRadius(), color));
                }
            }
            // set extrusion normals
            if (go != null)
            {
                MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();
                for (int j = 0; j < meshFilters.Length; j++)
                {
                    MeshFilter meshFilter = meshFilters[j];
                    selectionEntry.addMesh(meshFilter, meshFilter.sharedMesh);
                    Mesh copiedMesh = meshFilter.mesh;
                    Util.createExtrusionNormals(meshFilter.sharedMesh, copiedMesh);
                }
            }
            return selectionEntry;
        }

        /// <summary>
        /// Tinted always gets the tinted specular material. Otherwise the choice depends on the
        /// first renderer's shared material: a specular property, a background texture property, or
        /// a shader name containing "PrimalVisionEntities"; any other case, or a null material,
        /// gets the metallic one.
        /// </summary>
        private Material getSelectionMaterial(GameObject model, SelectionMode selectionMode)
        {
            if (selectionMode == SelectionMode.Tinted)
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionSpecularTinted);
            }
            Material material = model.GetComponentInChildren<Renderer>().sharedMaterial;
            if (material != null && material.HasProperty(ShaderId.Specular))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionSpecular);
            }
            else if (material != null && material.HasProperty(ShaderId.BackgroundTex))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionPlacard);
            }
            else if (material != null && material.shader.name.Contains("PrimalVisionEntities"))
            {
                return GlobalResources.getMaterial(GlobalMaterial.SelectionPrimalVision);
            }
            return GlobalResources.getMaterial(GlobalMaterial.SelectionMetallic);
        }

        /// <summary>
        /// Records the selected entities before clearing, since clear destroys their entries.
        /// </summary>
        public void clearAndStore()
        {
            mStoredEntities = new List<PhysicalEntity>();
            for (int i = 0; i < mEntries.Count; i++)
            {
                mStoredEntities.Add(mEntries[i].getEntity());
            }
            clear();
        }

        /// <summary>
        /// Entities that became inactive in the meantime are skipped. add still applies the limit,
        /// and no GUI refresh is requested here.
        /// </summary>
        public void restore()
        {
            for (int i = 0; i < mStoredEntities.Count; i++)
            {
                if (mStoredEntities[i].isActive()) // do not re-add destroyed entities
                {
                    add(mStoredEntities[i]);
                }
            }
            mStoredEntities = null;
        }

        /// <summary>
        /// Destroys every entry's visuals before emptying the list; it does not request a GUI
        /// refresh itself.
        /// </summary>
        public void clear()
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                mEntries[i].destroy();
            }
            mEntries.Clear();
        }

        /// <summary>
        /// Matches by reference and removes at most one entry; no GUI refresh is requested.
        /// </summary>
        public void remove(Entity entity)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() == entity)
                {
                    mEntries[i].destroy();
                    mEntries.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Any entry that wraps a terrain reference equivalent to the given one matches, and only
        /// the first match is removed.
        /// </summary>
        public void remove(TerrainRef terrainRef)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                TerrainRef wrappedRef = mEntries[i].getEntity().getWrappedTerrainEntity();
                if (wrappedRef != null)
                {
                    if (wrappedRef.isEquivalent(terrainRef))
                    {
                        mEntries[i].destroy();
                        mEntries.RemoveAt(i);
                        GameGuiManager.CurrentInstance.requestRefresh();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the entity's visuals in the same slot, so selection order is kept; the outline
        /// color is always the normal selection color.
        /// </summary>
        public void refresh(PhysicalEntity entity)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() == entity)
                {
                    mEntries[i].destroy();
                    mEntries[i] = createSelectionEntry(entity, GuiSettings.Instance.SelectionOutlineColor);
                    break;
                }
            }
        }

        public int getCount()
        {
            return mEntries.Count;
        }

        /// <summary>
        /// i must lie between zero and getCount() minus one.
        /// </summary>
        public PhysicalEntity getEntity(int i)
        {
            return mEntries[i].getEntity();
        }

        public bool isSelected(PhysicalEntity entity)
        {
            return contains(entity);
        }

        public bool isSelected(TerrainRef terrainRef)
        {
            return contains(terrainRef);
        }

        public bool isSelected(WorkArea workArea)
        {
            return contains(workArea);
        }

        /// <summary>
        /// Wrapped terrain entities other than plants are looked up by their reference, and work
        /// area wrappers by their work area, because the wrapper objects differ from call to call.
        /// Everything else is matched by reference.
        /// </summary>
        private bool contains(PhysicalEntity entity)
        {
            // search terrain entities
            if (!(entity is Plant))
            {
                TerrainRef terrainRef = entity.getWrappedTerrainEntity();
                if (terrainRef != null)
                {
                    return contains(terrainRef);
                }
            }
            // search work areas
            WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
            if (workAreaEntity != null)
            {
                return contains(workAreaEntity.getWorkArea());
            }
            // search non terrain entities
            else
            {
                int count = mEntries.Count;
                for (int i = 0; i < count; i++)
                {
                    if (mEntries[i].getEntity() == entity)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only temporary entries are compared, using isEquivalent on their wrapped references.
        /// </summary>
        private bool contains(TerrainRef terrainRef)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                PhysicalEntity entity = mEntries[i].getEntity();
                if (entity.isTemporary())
                {
                    TerrainRef wrappedRef = entity.getWrappedTerrainEntity();
                    if (wrappedRef != null && wrappedRef.isEquivalent(terrainRef))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the wrapped work area, not on the wrapper entity.
        /// </summary>
        private bool contains(WorkArea workArea)
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                WorkAreaEntity workAreaEntity = mEntries[i].getEntity() as WorkAreaEntity;
                if (workAreaEntity != null)
                {
                    if (workAreaEntity != null && workAreaEntity.getWorkArea() == workArea)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool contains<T>() where T : PhysicalEntity
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                if (mEntries[i].getEntity() is T)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a flat ring of 64 steps with an inner and an outer vertex at each step, so vertex
        /// 2i is inner and 2i+1 is outer. Example: radius 2 with a circle width of 0.5 gives an
        /// inner radius of 1.75 and an outer radius of 2.25.
        /// </summary>
        public static Mesh createSelectionMesh(Vector3 position, float radius)
        {
            float space = GuiSettings.Instance.SelectionCircleWidth * 0.5f;
            Mesh mesh = new Mesh();
            Vector3[] vertices = new Vector3[128];
            float lowerRadius = radius - space;
            float upperRadius = radius + space;
            for (int i = 0; i < 64; i++)
            {
                float angle = (float)i / 64f * 2f * Mathf.PI;
                Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                float surfaceHeight = position.y;
                RaycastHit hit;
                // A ray dropped from 1000 units above the ring point finds the terrain height; on
                // a miss the height of the center is used, and both vertices sit 0.1 above it.
                if (Physics.Raycast(new Ray(position + direction * radius + Constants.Vector3Up * 1000f, Constants.Vector3Down), out hit, Mathf.Infinity, TerrainConstants.TerrainLayerMask))
                {
                    surfaceHeight = hit.point.y;
                }
                Vector3 lowerSide = position + direction * lowerRadius;
                lowerSide.y = surfaceHeight + 0.1f;
                Vector3 upperSide = position + direction * upperRadius;
                upperSide.y = surfaceHeight + 0.1f;
                vertices[i * 2] = lowerSide;
                vertices[i * 2 + 1] = upperSide;
            }
                int[] triangles = new int[774];
                int current = 0;
                // Two triangles per step join it to the next one; the modulo 128 closes the ring,
                // so the last step at i 126 connects to vertices 0 and 1.
                for (int i = 0; i < 128; i += 2)
                {
                    triangles[current++] = (i + 1) % 128;
                    triangles[current++] = (i + 0) % 128;
                    triangles[current++] = (i + 2) % 128;
                    triangles[current++] = (i + 1) % 128;
                    triangles[current++] = (i + 2) % 128;
                    triangles[current++] = (i + 3) % 128;
                }
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.name = "SelectionCircle";
            return mesh;
        }

        /// <summary>
        /// Reading renderer.material makes a material copy, so setting its color does not change
        /// the shared ring material; both the copy and the mesh are registered for cleanup.
        /// </summary>
        public static GameObject createSelectionObject(Vector3 position, float radius, Color color)
        {
            Mesh mesh = createSelectionMesh(position, radius);
            GameObject obj = new GameObject();
            obj.name = "Selection Object";
            MeshFilter meshFilter = obj.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            MeshRenderer meshRenderer = obj.AddComponent<MeshRenderer>();
            meshRenderer.material = GlobalResources.getMaterial(GlobalMaterial.SelectionCircle);
            meshRenderer.material.color = color;
            CleanupBehaviour cleanup = obj.AddComponent<CleanupBehaviour>();
            cleanup.addMaterial(meshRenderer.material);
            cleanup.addMesh(mesh);
            return obj;
        }

        public static GameObject createSelectionArrowMarker(Vector3 position, Color color)
        {
            GameObject obj = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.SelectionArrowMarker));
            obj.name = "Selection Arrow Marker";
            obj.transform.position = position;
            Renderer renderer = obj.GetComponentInChildren<Renderer>();
            // The material is copied before it is colored, so other arrow markers keep their own
            // colors, and the copy is registered for cleanup.
            Material mat = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
            mat.color = color;
            renderer.material = mat;
            mat.name = "New material";
            CleanupBehaviour cleanup = obj.AddComponent<CleanupBehaviour>();
            cleanup.addMaterial(mat);
            return obj;
        }

        /// <summary>
        /// Compares each entity's type with the previous one's, so any mismatch between neighbours
        /// returns false; zero or one entries gives true.
        /// </summary>
        public bool isUniform()
        {
            int selectionCount = getCount();
            for (int i = 1; i < selectionCount; i++)
            {
                if (getEntity(i - 1).getPhysicalEntityType() != getEntity(i).getPhysicalEntityType())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
