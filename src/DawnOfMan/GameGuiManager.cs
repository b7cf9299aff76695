/*
 * Drives the in-game interface: it builds and swaps the bottom menu panels, turns mouse and key
 * input into selection, placement and game commands, and runs the pause menu, save and quit flow.
 * Per-frame entry points (update, fixedUpdate, tick, onPostRender) read input and advance
 * placement, while changes elsewhere only set a pending flag through requestRefresh, which
 * fixedUpdate turns into one refresh that rebuilds whichever panel is showing. Most panels are
 * rebuilt from scratch each time they are shown, so they reflect current lock flags, unlocks and
 * markers. Only the nested SaveState is serialized; every other field is rebuilt at runtime. init
 * must run before the per-frame calls, because the sub-panel list and message log are created
 * there.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityEngine.Audio;

namespace DawnOfMan
{
    public class GameGuiManager : TransientSingleton<GameGuiManager>, SelfSerializable
    {
        /// <summary>
        /// Shared read-only colours other code can use for positive and negative values; the three
        /// arguments are red, green and blue in the 0 to 1 range, with alpha defaulting to 1.
        /// </summary>
        public static readonly Color PositiveColor = new Color(0.5f, 1f, 0.5f);
        public static readonly Color NegativeColor = new Color(0.75f, 0.25f, 0f);

        /// <summary>
        /// Everything in this class that survives a save and load: the quick panels plus the UI
        /// restrictions set through setUiLockFlags, hideUI and setGameInteractionFlag. serialize
        /// and deserialize pass only this object, so any new persistent field has to live here.
        /// </summary>
        private class SaveState
        {
            public List<GuiQuickPanel> QuickPanels;
            public LockFlags LockFlags = LockFlags.None;
            /// <summary>
            /// Null means nothing is hidden; isVisible(EntityType) treats a null array the same as
            /// an empty one.
            /// </summary>
            public EntityTypeRef<EntityType>[] HiddenEntities = null;
            public BuildableCategory[] HiddenBuildableCategories = null;
            /// <summary>
            /// When true, disabled buttons are left out of the build, plant, work area and main
            /// panels instead of being shown greyed out.
            /// </summary>
            public bool HideDisabledUi = false;
            public bool HideQuickPanels = false;
            /// <summary>
            /// Bits are only ever added through setGameInteractionFlag; a bit that is still clear
            /// counts as pending in isGameInterationPending.
            /// </summary>
            public GameInteractionFlags InteractionFlags = GameInteractionFlags.None;
        }

        SaveState mSaveState = new SaveState();
        /// <summary>
        /// Set by the requestRefresh overloads and cleared in fixedUpdate, so several requests in
        /// one step cause a single refresh.
        /// </summary>
        bool mRefreshPending = false;

        /// <summary>
        /// Set by requestShowTradePanel and consumed in the next fixedUpdate, which opens the trade
        /// panel and then clears it.
        /// </summary>
        Trader mPendingTrader = null;

        /// <summary>
        /// Non-null while the quit confirmation is open; toggleGameMenu and showGameMenu check it
        /// to decide whether to close the dialog or open the menu.
        /// </summary>
        GuiConfirmDialog mConfirmDialog = null;
        GuiConfirmDialog mConfirmResearchDialog = null;
        GuiMessageDialog mMessageDialog = null;
        GuiSelectionPanel mSelectionPanel = null;
        GuiLoadSavePanel mLoadSavePanel = null;
        GuiKnowledgeProgressPanel mKnowledgeProgressPanel = null;
        GuiHelpPanel mHelpPanel = null;
        GuiMiniLimitsPanel mMiniLimitsPanel = null;

        GuiPanel mGameMenu = null;
        /// <summary>
        /// The OK button of the placement confirmation panel, kept so onMouseUp and onMouseDrag can
        /// enable it once a two-point placement becomes valid.
        /// </summary>
        GuiModifier mPlacementConfirmModifier = null;
        GuiPanel mPlacementConfirmPanel = null;
        GuiPanel mMainPanel = null;
        GuiPanel mBuildClassificationsPanel = null;
        GuiPanel mBuildPanel = null;
        GuiPanel mPlantPanel = null;
        GuiPanel mWorkAreaPanel = null;
        GuiPanel mSpeedPanel = null;
        GuiPanel mManagementPanel = null;
        /// <summary>
        /// The panel to show again when a placement is cancelled; placeEntity clears it after a
        /// successful placement so the main panel is shown instead.
        /// </summary>
        GuiPanel mPlaceReturnPanel = null;

        GuiTradePanel mTradePanel = null;

        GuiGoalsPanel mGoalsPanel = null;

        /// <summary>
        /// Remembers the category of the last build panel so refresh can rebuild the same panel.
        /// </summary>
        BuildableCategory mBuildableCategory = BuildableCategory.Residence;

        /// <summary>
        /// The entity currently following the mouse for placement; non-null means the game is in
        /// placement mode, as isPlacing reports.
        /// </summary>
        PlacedEntity mPlacedEntity;

        /// <summary>
        /// Info panels reachable from the management panel and through their own hotkeys; the order
        /// they are added in init sets the button order.
        /// </summary>
        List<GuiInfoPanel> mManagementSubPanels;

        MessageLog mMessageLog = null;

        /// <summary>
        /// Context actions of the current selection, kept with the selection panel so their hotkeys
        /// can be polled; cleared together with that panel in hideAllPanels.
        /// </summary>
        List<ContextAction> mContextActions = null;

        /// <summary>
        /// Seconds since the last mouse button release, reset in updateSelection and compared
        /// against DoubleClickTime.
        /// </summary>
        float mTimeSinceLastClick = 0f;
        Vector3 mMouseDownPos;
        /// <summary>
        /// Mouse position at the last drag check, so drag handling only runs again after the mouse
        /// has moved or the button is released.
        /// </summary>
        Vector3 mMouseMovePos;
        bool mMouseIsDown = false;

        /// <summary>
        /// Whether placement was active at the moment of the last left press, so the release that
        /// follows a placement click does not also select something.
        /// </summary>
        bool mWasPlacing = false;
        /// <summary>
        /// Sampled at the end of update, so input handled in the same update still sees the
        /// previous frame's value.
        /// </summary>
        bool mShiftDown = false;

        /// <summary>
        /// Two releases closer together than a quarter of a second count as a double click.
        /// </summary>
        const float DoubleClickTime = 0.25f;
        /// <summary>
        /// Drag distance as a fraction of screen height; on a 1080 pixel tall screen a move of more
        /// than 10.8 pixels from the press point counts as a drag.
        /// </summary>
        const float DragThreshold = 0.01f;

        /// <summary>
        /// Only ever set to true, by requestQuitGame; other code polls it through
        /// isQuitGameRequested.
        /// </summary>
        bool mQuitGameRequested = false;

        /// <summary>
        /// Recorded when an info panel opens, so onInfoPanelClosed can return to the management
        /// panel instead of the main panel.
        /// </summary>
        bool mWasManagementPanelOpen = false;

        /// <summary>
        /// The build and plant panels use 5 columns; the management panel uses one more, and the
        /// work area panel uses SelectionPanelRows plus one, giving 6.
        /// </summary>
        const int SelectionPanelColumns = 5;
        const int SelectionPanelRows = 5;

        public GameGuiManager()
        {
            // Two columns of quick panels: indices 0 to 2 sit at the right, starting with a
            // General panel in the top corner, and 3 to 5 at the left, starting with Resources.
            // Each later panel is passed the one before it in its column, which tick relies on
            // when a panel's height changes.
            mSaveState.QuickPanels = new List<GuiQuickPanel> ();
            mSaveState.QuickPanels.Add (new GuiQuickPanel (AlignmentFlags.Right | AlignmentFlags.Top, null, QuickPanelLayout.General));
            mSaveState.QuickPanels.Add (new GuiQuickPanel (AlignmentFlags.Right, mSaveState.QuickPanels[0], QuickPanelLayout.Count));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Right, mSaveState.QuickPanels[1], QuickPanelLayout.Count));

            mSaveState.QuickPanels.Add (new GuiQuickPanel (AlignmentFlags.Left | AlignmentFlags.Top, null, QuickPanelLayout.Resources));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Left, mSaveState.QuickPanels[3], QuickPanelLayout.Count));
            mSaveState.QuickPanels.Add(new GuiQuickPanel(AlignmentFlags.Left, mSaveState.QuickPanels[4], QuickPanelLayout.Count));
        }

        /// <summary>
        /// Must run before update, fixedUpdate or tick, since those read mManagementSubPanels and
        /// mMessageLog, which stay null until here.
        /// </summary>
        public void init()
        {
            mManagementSubPanels = new List<GuiInfoPanel>();
            mMessageLog = new MessageLog();

            mManagementSubPanels.Add(new GuiStatsPanel());
            mManagementSubPanels.Add(new GuiResourcesPanel());
            mManagementSubPanels.Add(new GuiLimitsPanel());
            mManagementSubPanels.Add(new GuiChartsPanel());
            mManagementSubPanels.Add(new GuiDefensePanel());

            // Tech and knowledge progress panels exist only when knowledge is enabled, so their
            // hotkeys and management buttons are absent otherwise.
            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
            {
                mManagementSubPanels.Add(new GuiTechPanel());
                mManagementSubPanels.Add(new GuiKnowledgeProgressPanel());
            }

            // The milestones panel is added only when the scenario has at least one milestone.
            if (TransientSingleton<Scenario>.CurrentInstance.getMilestoneCount() > 0)
            {
                mManagementSubPanels.Add(new GuiMilestonesPanel());
            }

            mManagementSubPanels.Add(new GuiActivityPanel());
            mManagementSubPanels.Add(new GuiTasksPanel());

            // The main panel and quick panels are shown at the end, once the sub-panel list exists
            // for anything that reads it.
            showMainPanel();
            showQuickPanels();
        }

        /// <summary>
        /// Releases the message log and any placement preview still in progress after the base
        /// teardown.
        /// </summary>
        public override void destroy()
        {
            base.destroy();

            if (mMessageLog != null)
            {
                mMessageLog.destroy();
            }
            mMessageLog = null;

            if (mPlacedEntity != null)
            {
                mPlacedEntity.destroy();
            }
        }

        /// <summary>
        /// Shows or hides the whole interface; showing respects HideQuickPanels through
        /// showQuickPanels, while hiding removes the quick panels unconditionally.
        /// </summary>
        public void setUiVisible(bool visible)
        {
            if (visible)
            {
                showMainPanel();
                showQuickPanels();
            }
            else
            {
                hideAllPanels();
                hideQuickPanels();
            }
        }

        /// <summary>
        /// Builds every quick panel through its init unless hideUI asked for them to stay hidden.
        /// </summary>
        public void showQuickPanels()
        {
            if (!mSaveState.HideQuickPanels)
            {
                int count = mSaveState.QuickPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    mSaveState.QuickPanels[i].init();
                }
            }
            
        }

        /// <summary>
        /// Destroys every quick panel whatever HideQuickPanels says; showQuickPanels builds them
        /// again.
        /// </summary>
        public void hideQuickPanels()
        {
            int count = mSaveState.QuickPanels.Count;
            for (int i = 0; i < count; i++)
            {
                mSaveState.QuickPanels[i].destroy();
            }
        }

        /// <summary>
        /// Fixed-step work: applies a pending refresh, moves a single-point placement preview to
        /// the terrain under the mouse, opens a requested trade panel and advances the message log.
        /// </summary>
        public void fixedUpdate(float timeStep)
        {
            if (mRefreshPending)
            {
                mRefreshPending = false;
                refresh();
            }

            if (mPlacedEntity != null)
            {
                // Two-point placements, such as walls, are positioned by the mouse press, drag and
                // release handlers instead of following the cursor here.
                if (!mPlacedEntity.isDoublePosition())
                {
                    Vector3 terrainPos;
                    // When the mouse ray misses the terrain the preview simply stays where it was.
                    if (mousePosToTerrainPos(out terrainPos))
                    {
                        mPlacedEntity.updatePosition(terrainPos);
                    }
                }
            }

            if (mPendingTrader != null)
            {
                // showTradePanel reads mPendingTrader, so the field is cleared only after the
                // panel is built.
                showTradePanel();
                mPendingTrader = null;
            }

            mMessageLog.update(timeStep);
        }

        /// <summary>
        /// Per-frame input handling; selection and hotkeys only run while the camera reports it is
        /// interactive, and speed keys only when the camera allows speed controls.
        /// </summary>
        public void update(float timeStep)
        {
            // Accumulated every frame and reset on each mouse release, giving the interval used
            // for double-click detection.
            mTimeSinceLastClick += timeStep;

            if (TransientSingleton<GameCamera>.CurrentInstance.isInteractive())
            {
                updateInput(timeStep);
            }

            if (TransientSingleton<GameCamera>.CurrentInstance.areSpeedControlsAvailable())
            {
                updateSpeedInputs();
            }

            if (mLoadSavePanel != null)
            {
                mLoadSavePanel.update(timeStep);
            }

            // Read last, so the handlers called above still see the previous frame's Shift state.
            mShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public void onGui()
        {
        }

        /// <summary>
        /// Order matters here: mouse selection first, then panel hotkeys and help only while the
        /// game is not really paused, then global keys. Quick save and game action hotkeys are
        /// blocked while a modal panel is open, but Escape, F10 and keypad Enter are not.
        /// </summary>
        void updateInput(float timeStep)
        {
            updateSelection();

            if (!TransientSingleton<TimeManager>.CurrentInstance.isRealPaused())
            {
                updateInfoPanelActions();

                if (GameUtil.isGameActionActive(GameAction.OpenPanelHelp))
                {
                    showHelpPanel();
                }
            }

            // F9 quick save is ignored while a modal panel such as the game menu is open.
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                if (Input.GetKeyDown(KeyCode.F9))
                {
                    Singleton<SavegameManager>.Instance.requestQuickSave();
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape runs back, which steps out of the innermost open state and at last
                // toggles the game menu.
                back();
            }

            if (Input.GetKeyDown(KeyCode.F10))
            {
                toggleGameMenu();
            }

            // Keypad Enter moves the camera to a random physical entity when one exists.
            if (Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                PhysicalEntity entity = TransientSingleton<EntityManager>.CurrentInstance.getRandomPhysicalEntity();
                if (entity != null)
                {
                    TransientSingleton<GameCamera>.CurrentInstance.focus(entity);
                }
            }

            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                updateGameActionInputs();
            }
        }

        /// <summary>
        /// Each info panel's own hotkey toggles it: a visible panel is hidden, a hidden one is
        /// opened only if canOpenPanel allows that action under the current lock flags.
        /// GameAction.Count is used as the value for a panel without a hotkey.
        /// </summary>
        void updateInfoPanelActions()
        {
            int count = mManagementSubPanels.Count;
            Settings settings = Singleton<Settings>.Instance;
            for (int i = 0; i < count; i++)
            {
                GameAction gameAction = mManagementSubPanels[i].getGameAction();
                if (gameAction != GameAction.Count)
                {
                    if (GameUtil.isGameActionActive(gameAction))
                    {
                        if (mManagementSubPanels[i].isVisible())
                        {
                            mManagementSubPanels[i].setVisible(false);
                        }
                        else
                        {
                            if (canOpenPanel(gameAction))
                            {
                                showManagementSubPanel(mManagementSubPanels[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns raw mouse state into press, release, drag and double-click events. Clicks over a
        /// GUI panel only end the held-button state; clicks outside reach onMouseDown, onMouseUp or
        /// onRightClick. With a modal panel open all of this is skipped and the held-button state
        /// is cleared.
        /// </summary>
        void updateSelection()
        {
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                if (mMouseIsDown)
                {
                    // The drag test below runs only when the button was released or the mouse
                    // moved since the last check, and fires only once the press point is further
                    // away than the drag threshold.
                    if (Input.GetMouseButtonUp(0) || mMouseMovePos != Input.mousePosition)
                    if ((mMouseDownPos - Input.mousePosition).magnitude > Screen.height * DragThreshold)
                    {
                        onMouseDrag();
                    }
                    mMouseMovePos = Input.mousePosition;
                }

                // Input.mousePosition has its origin at the bottom left while GUI panels measure
                // from the top left, so y is flipped before the hit test.
                bool insideAnyPanels = Singleton<GuiManager>.Instance.isInsideAnyPanels(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                bool mouseUp = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);
                
                if (insideAnyPanels)
                {
                    if (mouseUp)
                    {
                        mMouseIsDown = false;
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        onMouseDown();
                    }

                    if (mouseUp)
                    {
                        bool doubleLick = false;
                        // A release within 0.25 seconds of the previous release, left or right, is
                        // passed on as a double click.
                        if (mTimeSinceLastClick < DoubleClickTime)
                        {
                            doubleLick = true;
                        }

                        // Left release goes to onMouseUp, right release to onRightClick; when both
                        // buttons come up in the same frame only the left one is handled.
                        if (Input.GetMouseButtonUp(0))
                        {
                            onMouseUp(doubleLick);
                        }
                        else if (Input.GetMouseButtonUp(1))
                        {
                            onRightClick(doubleLick);
                        }
                    }
                }

                // The timer resets on any release, including one over a panel, so a panel click
                // followed quickly by a world click still counts as a double click.
                if (mouseUp)
                {
                    mTimeSinceLastClick = 0f;
                }
            }
            else
            {
                mMouseIsDown = false;
            }
        }

        /// <summary>
        /// Polls game action hotkeys: context actions of the selection come first, and the first
        /// active one runs and returns, skipping the remaining hotkeys for that frame. Then come
        /// the placement modifier, camera centring, primal vision and work area cycling.
        /// </summary>
        void updateGameActionInputs()
        {
            if (mSelectionPanel != null && mSelectionPanel.isVisible())
            {
                if (mContextActions != null)
                {
                    // Context action hotkeys are only honoured while the selection panel is
                    // visible and the ContextActions lock flag is not set.
                    if (!TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.ContextActions))
                    {
                        for (int i = 0; i < mContextActions.Count; i++)
                        {
                            GameAction gameAction = mContextActions[i].getGameAction();
                            if (gameAction != GameAction.Count)
                            {
                                if (GameUtil.isGameActionActive(gameAction))
                                {
                                    onContextAction(mContextActions[i]);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            // Only placements that report themselves modifiable react to the minus and plus keys,
            // each press calling modify with -1 or +1.
            if (mPlacedEntity != null && mPlacedEntity.isModifiable())
            {
                if (GameUtil.isGameActionActive(GameAction.PlacementModifierMinus))
                {
                    mPlacedEntity.modify(-1f);
                }

                if (GameUtil.isGameActionActive(GameAction.PlacementModifierPlus))
                {
                    mPlacedEntity.modify(1f);
                }
            }

            if (GameUtil.isGameActionActive(GameAction.CameraCenterTown))
            {
                centerCameraInTown();
            }

            if (GameUtil.isGameActionActive(GameAction.PrimalVision))
            {
                togglePrimalVision();
            }

            // Work areas are cycled backward with -1 and forward with +1.
            if (GameUtil.isGameActionActive(GameAction.PreviousWorkArea))
            {
                TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(-1f);
            }

            if (GameUtil.isGameActionActive(GameAction.NextWorkArea))
            {
                TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(1f);
            }
        }

        /// <summary>
        /// Pause is only offered when the current game mode allows it; the time scale keys always
        /// work. If several scale keys are active in one frame, the last one checked wins, so 8
        /// overrides 1.
        /// </summary>
        void updateSpeedInputs()
        {
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                if (GameUtil.isGameActionActive(GameAction.Pause))
                {
                    togglePause();
                }
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale1))
            {
                setTimeScale(1f);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale2))
            {
                setTimeScale(2f);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale4))
            {
                setTimeScale(4f);
            }
            if (GameUtil.isGameActionActive(GameAction.Timescale8))
            {
                setTimeScale(8f);
            }
        }

        /// <summary>
        /// Draws the rectangle spanned by the two screen points as four GL line segments; each pair
        /// of Vertex3 calls is one edge. LoadPixelMatrix makes coordinates screen pixels with
        /// origin at the bottom left, matching Input.mousePosition, and the push and pop restore
        /// the previous matrix.
        /// </summary>
        public void drawSelectionSquare(Vector3 mouseDown, Vector3 mouseUp)
        {
            Material material = GlobalResources.getMaterial(GlobalMaterial.SelectionLine);

            GL.PushMatrix();
            material.SetPass(0);
            GL.LoadPixelMatrix();
            GL.Begin(GL.LINES);
            GL.Color(Constants.ColorGreen);

            GL.Vertex3(mouseDown.x, mouseDown.y, 0f);
            GL.Vertex3(mouseUp.x, mouseDown.y, 0f);
            GL.Vertex3(mouseUp.x, mouseDown.y, 0f);
            GL.Vertex3(mouseUp.x, mouseUp.y, 0f);
            GL.Vertex3(mouseUp.x, mouseUp.y, 0f);
            GL.Vertex3(mouseDown.x, mouseUp.y, 0f);
            GL.Vertex3(mouseDown.x, mouseUp.y, 0f);
            GL.Vertex3(mouseDown.x, mouseDown.y, 0f);
            
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Advances the quick panels while the camera is interactive, then updates every visible
        /// info panel. Quick panels are chained, so once one panel's height changes every later
        /// panel gets a full refresh instead of a tick; for example, if panel 0 grows, panels 1 to
        /// 5 are all refreshed that tick.
        /// </summary>
        public void tick()
        {
            if (TransientSingleton<GameCamera>.CurrentInstance.isInteractive())
            {
                if (!mSaveState.HideQuickPanels)
                {
                    bool bFreshUpdate = false;
                    int count = mSaveState.QuickPanels.Count;
                    for (int i = 0; i < count; i++)
                    {
                        GuiQuickPanel panel = mSaveState.QuickPanels[i];
                        if (panel != null)
                        {
                            float previousHeight = panel.getHeight();

                            if (bFreshUpdate)
                            {
                                panel.refresh();
                            }
                            else
                            {
                                panel.tick();
                            }

                            if (previousHeight != panel.getHeight())
                            {
                                // The flag is never reset within the loop, so it also carries over
                                // from the right column into the left one.
                                bFreshUpdate = true;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < mManagementSubPanels.Count; i++)
            {
                if (mManagementSubPanels[i].isVisible())
                {
                    mManagementSubPanels[i].update();
                }
            }
        }

        /// <summary>
        /// Runs a context action chosen from the selection panel or its hotkey; the parameter must
        /// be a ContextAction. The action must still be among the selection's common actions and
        /// report itself doable, then it is dispatched by type. Types without a dedicated handler
        /// fall through to the last branch, which creates one task per selected entity.
        /// </summary>
        public void onContextAction(object parameter)
        {
            ContextAction contextAction = (ContextAction)parameter;

            string reasonNotDoable = string.Empty;

            // Recomputes the common actions so an action that no longer applies to the current
            // selection does nothing.
            if (contextActionAvailable(contextAction))
            {
                if (contextAction.doable(ref reasonNotDoable))
                {
                    ContextActionType contextActionType = contextAction.getContextActionType();

                    Selection selection = TransientSingleton<Selection>.CurrentInstance;
                    TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

                    if (contextActionType == ContextActionType.OpenClose)
                    {
                        openCloseSelection();
                    }
                    else if (contextActionType == ContextActionType.CancelTask)
                    {
                        taskManager.cancelTasks(selection);
                    }
                    else if (contextActionType == ContextActionType.PriorityUp)
                    {
                        taskManager.setPriority(selection, true);
                    }
                    else if (contextActionType == ContextActionType.PriorityDown)
                    {
                        taskManager.setPriority(selection, false);
                    }
                    else if (contextActionType == ContextActionType.CancelConstruction)
                    {
                        cancelSelectedConstructions();
                    }
                    else if (contextActionType == ContextActionType.RemovePlant)
                    {
                        removeSelectedPlants();
                    }
                    else if (contextActionType == ContextActionType.RemoveWorkArea)
                    {
                        removeSelectedWorkAreas();
                    }
                    else if (contextActionType == ContextActionType.EditWorkArea)
                    {
                        editWorkArea();
                    }
                    else if (contextActionType == ContextActionType.PreviousWorkArea)
                    {
                        TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(-1f);
                    }
                    else if (contextActionType == ContextActionType.NextWorkArea)
                    {
                        TransientSingleton<TaskManager>.CurrentInstance.selectWorkArea(1f);
                    }
                    else if (contextActionType == ContextActionType.PrepareForTransport)
                    {
                        prepareSelectedTransports();
                    }

                    else if (contextActionType == ContextActionType.Repair)
                    {
                        repairSelected();
                    }
                    else if (contextActionType == ContextActionType.Upgrade)
                    {
                        upgradeSelected();
                    }
                    else if (contextActionType == ContextActionType.Recycle)
                    {
                        recycleSelected();
                    }
                    else if (contextActionType == ContextActionType.Empty)
                    {
                        emptySelected();
                    }
                    else if (contextActionType == ContextActionType.Limits)
                    {
                        // The limits panel is opened for the first selected entity only, and only
                        // if it is a Structure.
                        if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0)
                        {
                            Structure structure = TransientSingleton<Selection>.CurrentInstance.getEntity(0) as Structure;
                            if (structure != null)
                            {
                                showMiniLimitsPanel(structure.getStructureType());
                            }
                        }
                    }
                    else
                    {
                        // Generic tasks skip entities that any task already targets, and entities
                        // for which this action is not doable on their own, so a mixed selection
                        // only gets tasks where they apply.
                        for (int i = 0; i < selection.getCount(); i++)
                        {
                            PhysicalEntity physicalEntity = selection.getEntity(i);
                            if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(physicalEntity))
                            {
                                if (contextAction.doable(physicalEntity))
                                {
                                    taskManager.createTask(physicalEntity, contextActionType);
                                }
                            }
                        }
                    }
                    // A refresh follows every executed action so the selection panel shows the new
                    // state.
                    requestRefresh();
                }
            }
        }

        /// <summary>
        /// Matches by action type only, ignoring required tech, unlike actionIndex which the list
        /// merges use.
        /// </summary>
        bool contextActionAvailable(ContextAction contextAction)
        {
            List<ContextAction> commonContextActions = calculateCommonContextActions();
            if (commonContextActions != null)
            {
                for (int i = 0; i < commonContextActions.Count; i++)
                {
                    if (commonContextActions[i].getContextActionType() == contextAction.getContextActionType())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns repetition of one context action on or off for each selected entity; the tag must
        /// be a ContextActionType. Turning on affects only entities that offer that action, while
        /// turning off clears the repeat and cancels every task targeting the entity, not only that
        /// action's.
        /// </summary>
        public void onContextActionToggleRepeater(object tag, bool active)
        {
            ContextActionType contextActionType = (ContextActionType)tag;

            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity physicalEntity = selection.getEntity(i);

                if (active)
                {
                    if (hasContextAction(physicalEntity, contextActionType))
                    {
                        physicalEntity.setRepeatContextAction(contextActionType, true);
                    }
                }
                else
                {
                    physicalEntity.setRepeatContextAction(contextActionType, false);
                    taskManager.cancelTasks(new TaskTarget(physicalEntity));
                }
            }
            requestRefresh();
        }

        /// <summary>
        /// Linear search of the entity's context actions for one of the given type.
        /// </summary>
        bool hasContextAction(PhysicalEntity entity, ContextActionType type)
        {
            List<ContextAction> actions = entity.getContextActions();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].getContextActionType() == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Toggles each selected structure that carries the Gate flag; other selected structures
        /// are left alone.
        /// </summary>
        void openCloseSelection()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                Structure structure = selection.getEntity(i) as Structure;

                if (structure.hasAnyFlag(EntityFlags.Gate))
                {
                    structure.toggleOpen();
                }
            }
        }

        /// <summary>
        /// Wraps each selected very heavy resource that has no parent in a new Transport buildable
        /// at the same position and rotation, built from the resource type's upgrade and that
        /// type's costs. The resource is stored in the new buildable and the selection moves from
        /// the resource to it.
        /// </summary>
        void prepareSelectedTransports()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                Resource resource = selection.getEntity(i) as Resource;
                if (resource.hasAnyFlag(EntityFlags.VeryHeavy))
                {
                    if (resource.getParent() == null)
                    {
                        BuildableType buildableType = resource.getResourceType().getUpgrade();
                        Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBuildable(typeof(Transport), buildableType, resource.getPosition(), resource.getRotation(), 0, 0f, buildableType.getCosts(), WallModel.Count);
                        buildable.storeItem(resource, SlotType.Count);

                        TransientSingleton<Selection>.CurrentInstance.deselect(resource);
                        TransientSingleton<Selection>.CurrentInstance.select(buildable);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a repair task for each selected structure that needs repair, unless a repair
        /// task already targets it, so repeated presses do not queue duplicates.
        /// </summary>
        void repairSelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                Structure structure = selection.getEntity(i) as Structure;
                if (structure != null)
                {
                    if (structure.needsRepair())
                    {
                        if (!taskManager.anyTasksTargeting<TaskRepair>(new TaskTarget(structure)))
                        {
                            taskManager.createEntityTask<TaskRepair>(structure);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upgrades each selected structure whose type has an upgrade. Repeat settings and existing
        /// tasks on the structure are cleared first, so the upgrade task is the only one left
        /// targeting it.
        /// </summary>
        void upgradeSelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                Structure structure = selection.getEntity(i) as Structure;
                if (structure != null)
                {
                    if (structure.getStructureType().getUpgrade() != null)
                    {
                        structure.clearRepeatContextActions();
                        taskManager.cancelTasks(new TaskTarget(structure));
                        taskManager.createEntityTask<TaskUpgrade>(structure);
                    }
                }
            }
            requestRefresh();
        }

        /// <summary>
        /// Copies the selection into a list first, so the loop walks a fixed set of entities while
        /// the work below creates tasks and destroys entities.
        /// </summary>
        void recycleSelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            int count = selection.getCount();

            List<PhysicalEntity> recycleEntities = new List<PhysicalEntity>(count);
            for (int i = 0; i < count; i++)
            {
                recycleEntities.Add(selection.getEntity(i));
            }

            for (int i = 0; i < recycleEntities.Count; i++)
            {
                PhysicalEntity physicalEntity = recycleEntities[i];

                // Structures are recycled through a task after their repeats and existing tasks
                // are cleared; selected resources are destroyed at once if still active.
                Structure structure = physicalEntity as Structure;
                if (structure != null)
                {
                    structure.clearRepeatContextActions();
                    taskManager.cancelTasks(new TaskTarget(structure));
                    taskManager.createEntityTask<TaskRecycle>(structure);
                }

                Resource resource = physicalEntity as Resource;
                if (resource != null)
                {
                    if (resource.isActive())
                    {
                        TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);
                    }
                }
            }

            requestRefresh();
        }

        /// <summary>
        /// Calls emptySlots on each selected structure; other selected entities are ignored.
        /// </summary>
        void emptySelected()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            for (int i = 0; i < selection.getCount(); i++)
            {
                Structure structure = selection.getEntity(i) as Structure;
                if (structure != null)
                {
                    structure.emptySlots();
                }
            }
            requestRefresh();
        }

        /// <summary>
        /// Buildables are collected first and removed from the selection in a second pass, because
        /// removing them while indexing the selection would shift later entries and skip some.
        /// </summary>
        void cancelSelectedConstructions()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            List<Buildable> buildables = new List<Buildable>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                Buildable buildable = selection.getEntity(i) as Buildable;
                if (buildable != null)
                {
                    buildables.Add(buildable);
                }
            }
            for (int i = 0; i < buildables.Count; i++)
            {
                Buildable buildable = buildables[i];
                selection.remove(buildable);
                TransientSingleton<TaskManager>.CurrentInstance.cancelConstruction(buildable);
            }
            requestRefresh();
        }

        /// <summary>
        /// Tags every selected plant for removal before any is removed, so each removal runs while
        /// the whole group is already tagged; the selection is then cleared.
        /// </summary>
        void removeSelectedPlants()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            List<Plant> plants = new List<Plant>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                Plant plant = selection.getEntity(i) as Plant;
                if (plant != null)
                {
                    plants.Add(plant);
                }
            }
            for (int i = 0; i < plants.Count; i++)
            {
                plants[i].tagForRemoval();
            }
            for (int i = 0; i < plants.Count; i++)
            {
                plants[i].remove();
                entityManager.destroyPhysicalEntity(plants[i]);
            }
            selection.clear();
            requestRefresh();
        }

        /// <summary>
        /// Destroys the work area behind each selected work area entity, then clears the selection.
        /// </summary>
        void removeSelectedWorkAreas()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            List<WorkAreaEntity> workAreas = new List<WorkAreaEntity>();
            for (int i = 0; i < selection.getCount(); i++)
            {
                WorkAreaEntity workArea = selection.getEntity(i) as WorkAreaEntity;
                if (workArea != null)
                {
                    workAreas.Add(workArea);
                }
            }

            for (int i = 0; i < workAreas.Count; i++)
            {
                taskManager.destroyWorkArea(workAreas[i].getWorkArea());
            }
            selection.clear();

            requestRefresh();
        }

        /// <summary>
        /// Edits the first selected work area by starting a new placement with its type, radius and
        /// task limit, then destroying the old one. The values are read before destroyWorkArea so
        /// they are taken from the area while it still exists.
        /// </summary>
        void editWorkArea()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            if (selection.getCount() > 0)
            {
                WorkAreaEntity entity = selection.getEntity(0) as WorkAreaEntity;
                if (entity != null)
                {
                    WorkArea workArea = entity.getWorkArea();
                    startPlacingWorkArea(workArea.getWorkAreaTypeIndex(), workArea.getRadius(), workArea.getMaxTasks());
                    taskManager.destroyWorkArea(entity.getWorkArea());
                    selection.clear();
                }
                requestRefresh();
            }
        }

        /// <summary>
        /// Unlike the other show methods, this one does nothing when the main panel is already
        /// visible, so it can be called freely as a fallback.
        /// </summary>
        void showMainPanel()
        {
            if (!isVisible(mMainPanel))
            {
                hideAllPanels();
                mMainPanel = createMainPanel();
                mMainPanel.setVisible(true);
            }
        }

        /// <summary>
        /// The category arrives as an object because it is passed as a button parameter; it must be
        /// a BuildableCategory.
        /// </summary>
        void showBuildPanel(object category)
        {
            hideAllPanels();
            mBuildPanel = createBuildPanel((BuildableCategory)category);
            mBuildPanel.setVisible(true);
        }

        void showBuildClassificationsPanel()
        {
            hideAllPanels();
            mBuildClassificationsPanel = createBuildableCategoriesPanel();
            mBuildClassificationsPanel.setVisible(true);
        }

        void showPlantPanel()
        {
            hideAllPanels();
            mPlantPanel = createPlantPanel();
            mPlantPanel.setVisible(true);
        }

        void showWorkAreaPanel()
        {
            hideAllPanels();
            mWorkAreaPanel = createWorkAreaPanel();
            mWorkAreaPanel.setVisible(true);
        }

        /// <summary>
        /// The OK button starts disabled; onMouseUp and onMouseDrag enable it once the two-point
        /// placement is valid.
        /// </summary>
        void showPlacementConfirmPlanel()
        {
            hideAllPanels();
            mPlacementConfirmPanel = createPlacementConfirmationPanel();
            mPlacementConfirmPanel.setVisible(true);
            mPlacementConfirmModifier.setEnabled(false);
        }

        void showManagementPanel()
        {
            hideAllPanels();
            mManagementPanel = createManagementPanel();
            mManagementPanel.setVisible(true);
        }

        /// <summary>
        /// Builds the trade panel for mPendingTrader with the products the settlement can trade;
        /// fixedUpdate clears the trader after this call.
        /// </summary>
        public void showTradePanel()
        {
            mTradePanel = new GuiTradePanel();
            mTradePanel.init(mPendingTrader, TransientSingleton<SettlementManager>.CurrentInstance.calculateTradeableProducts());
        }

        void togglePrimalVision()
        {
            TransientSingleton<PrimalVisionManager>.CurrentInstance.toggle();
        }

        void showSpeedPanel()
        {
            hideAllPanels();
            mSpeedPanel = createSpeedPanel();
            mSpeedPanel.setVisible(true);
        }

        /// <summary>
        /// Ignored while the camera is transitioning. With the quit confirmation open, F10 closes
        /// it and resumes; otherwise it opens the menu or, if the menu is already open, resumes the
        /// game.
        /// </summary>
        void toggleGameMenu()
        {
            if (!TransientSingleton<GameCamera>.CurrentInstance.isTransitioning())
            {
                if (mConfirmDialog == null)
                {
                    if (mGameMenu == null)
                    {
                        showGameMenu();
                    }
                    else
                    {
                        resumeGame();
                    }
                }
                else
                {
                    mConfirmDialog.close();
                    resumeGame();
                }
            }
        }

        /// <summary>
        /// Pauses real time and moves audio to the paused snapshot over one second; resumeGame or
        /// onQuitCancelled undo both.
        /// </summary>
        void showGameMenu()
        {
            hideAllPanels();

            if (mConfirmDialog == null)
            {
                mGameMenu = createGameMenu();
                mConfirmDialog = null;
                TransientSingleton<TimeManager>.CurrentInstance.realPause();
                AudioSetup.Instance.PausedSnapshot.TransitionTo(1f);
            }
        }

        /// <summary>
        /// A modal panel with resume, save and quit buttons; being modal, it makes anyModalPanels
        /// true, which blocks the hotkey and mouse handling in updateInput.
        /// </summary>
        GuiPanel createGameMenu()
        {
            GuiGridLayout buttonLayout = new GuiGridLayout(1, GuiFlags.Background);
            buttonLayout.add(GuiUtil.createLargeMenuButton(StringList.get("menu_resume"), resumeGame));
            buttonLayout.add(GuiUtil.createLargeMenuButton(StringList.get("menu_save"), saveGame));
            buttonLayout.add(GuiUtil.createLargeMenuButton(StringList.get("menu_quit"), requestQuitConfirmation));

            GuiGridLayout layout = new GuiGridLayout(-1);
            layout.add(buttonLayout);
            
            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(layout, StringList.get("menu"), AlignmentFlags.None, GuiPanelFlags.Modal);
            panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
            panel.setTitleColor(GuiSettings.Instance.TextColorTitles);
            return panel;
        }

        /// <summary>
        /// Closes the menu and saves. Single-save game modes write straight to their fixed save
        /// name; other modes open the load and save panel, whose callbacks both end in resumeGame,
        /// so the game stays paused until the player picks or cancels.
        /// </summary>
        void saveGame()
        {
            Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            mGameMenu = null;

            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isSingleSave()) 
            {
                onSaveSelected(TransientSingleton<GameModeManager>.CurrentInstance.getSingleSaveName());
            }
            else
            {
                mLoadSavePanel = new GuiLoadSavePanel(LoadSaveMode.Save, onSaveSelected, onSaveCancelled);
                mLoadSavePanel.init();
            }
        }

        /// <summary>
        /// The mini limits panel is replaced on each call; back or hideAllPanels close it.
        /// </summary>
        void showMiniLimitsPanel(StructureType structureType)
        {
            mMiniLimitsPanel = new GuiMiniLimitsPanel(structureType);
            mMiniLimitsPanel.setVisible(true);
        }

        public void showKnowledgeProgressPanel()
        {
            mKnowledgeProgressPanel = new GuiKnowledgeProgressPanel();
            mKnowledgeProgressPanel.setVisible(true);
        }

        /// <summary>
        /// A null tag saves nothing but still resumes the game.
        /// </summary>
        void onSaveSelected(object tag)
        {
            if (tag != null)
            {
                Singleton<SavegameManager>.Instance.requestSave(SaveType.Save, (string)tag);
            }
            resumeGame();
        }

        void onSaveCancelled()
        {
            resumeGame();
        }

        /// <summary>
        /// Closes the menu and clears the dialog and load and save references, then unpauses and
        /// restores the audio snapshot. If primal vision is still on in a mode that allows pausing,
        /// time is fake-paused again. The main panel returns only when nothing is selected,
        /// otherwise the refresh rebuilds the selection panel.
        /// </summary>
        void resumeGame()
        {
            if (mGameMenu != null)
            {
                Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            }
            mGameMenu = null;
            mConfirmDialog = null;
            mLoadSavePanel = null;
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
            getUnpausedAutioSnapshot().TransitionTo(1f);

            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled() && TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                TransientSingleton<TimeManager>.CurrentInstance.fakePause();
            }

            if (TransientSingleton<Selection>.CurrentInstance.getCount() == 0)
            {
                showMainPanel();
            }

            requestRefresh();
        }

        /// <summary>
        /// While primal vision is on, unpausing moves to its audio snapshot instead of the default
        /// one.
        /// </summary>
        AudioMixerSnapshot getUnpausedAutioSnapshot()
        {
            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                return AudioSetup.Instance.PrimalVisionSnapshot;
            }
            else
            {
                return AudioSetup.Instance.DefaultSnapshot;
            }
        }

        /// <summary>
        /// Swaps the game menu for a confirmation dialog; time stays paused from showGameMenu.
        /// Confirming calls requestQuitGame, cancelling calls onQuitCancelled.
        /// </summary>
        void requestQuitConfirmation()
        {
            Singleton<GuiManager>.Instance.removePanel(mGameMenu);
            mGameMenu = null;
            mConfirmDialog = new GuiConfirmDialog(StringList.get("confirm_text"), requestQuitGame, onQuitCancelled, AudioList<AudioListGlobal>.Instance.ButtonEnter);
        }

        /// <summary>
        /// Only raises the flag; the quit itself is left to whatever polls isQuitGameRequested.
        /// </summary>
        public void requestQuitGame()
        {
            mQuitGameRequested = true;
        }

        /// <summary>
        /// Undoes the pause from showGameMenu and returns to the main panel.
        /// </summary>
        void onQuitCancelled()
        {
            mConfirmDialog = null;
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
            getUnpausedAutioSnapshot().TransitionTo(1f);
            showMainPanel();
        }

        /// <summary>
        /// Escape handling in priority order: cancel placement first, then step navigation panels
        /// back one level, then close the open dialog or side panel. If none of those apply, all
        /// visible info panels are closed, and only when none was open does the game menu toggle.
        /// </summary>
        public void back()
        {
            if (mPlacedEntity != null)
            {
                destroyPlacedEntity();
            }
            else if (isVisible(mPlantPanel))
            {
                showMainPanel();
            }
            else if (isVisible(mWorkAreaPanel))
            {
                showMainPanel();
            }
            else if (isVisible(mBuildPanel))
            {
                // The build panel steps back to the category list rather than to the main panel.
                showBuildClassificationsPanel();
            }
            else if (isVisible(mBuildClassificationsPanel))
            {
                showMainPanel();
            }
            else if (isVisible(mManagementPanel))
            {
                showMainPanel();
            }
            else if (mTradePanel != null && mTradePanel.isVisible())
            {
                showMainPanel();
            }
            else if (isVisible(mConfirmResearchDialog))
            {
                mConfirmResearchDialog.close();
                mConfirmResearchDialog = null;
            }
            else if (mMiniLimitsPanel != null && mMiniLimitsPanel.isVisible())
            {
                mMiniLimitsPanel.close();
                mMiniLimitsPanel = null;
            }
            else if (isVisible(mHelpPanel))
            {
                mHelpPanel.close();
                mHelpPanel = null;
            }
            else if (isVisible(mKnowledgeProgressPanel))
            {
                mKnowledgeProgressPanel.close();
                mKnowledgeProgressPanel = null;
            }
            else if (mLoadSavePanel != null)
            {
                // The field is not cleared here; resumeGame, reached through the panel's cancel
                // callback, clears it.
                mLoadSavePanel.close();
            }
            else if (isVisible(mMessageDialog))
            {
                mMessageDialog.close();
                mMessageDialog = null;
            }
            else
            {
                bool anyOpen = false;
                for (int i = 0; i < mManagementSubPanels.Count; i++)
                {
                    if (mManagementSubPanels[i].isVisible())
                    {
                        mManagementSubPanels[i].close();
                        anyOpen = true;
                    }
                }
                if (!anyOpen)
                {
                    toggleGameMenu();
                }
            }
        }

        string getPopulationString()
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount().ToString();
        }

        /// <summary>
        /// Builds the bottom bar: build, plant, work area, manage, primal vision, speed and help
        /// buttons through addMainMenuButton, then a game menu button wired to back. The goal
        /// manager is evaluated each time the bar is built.
        /// </summary>
        GuiPanel createMainPanel()
        {
            TransientSingleton<GoalManager>.CurrentInstance.evaluate();

            GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
            layout.setOuterMargin(getPanelMargin());

            layout.add(new GuiSpacing(GuiElementSize.Small));

            addMainMenuButton(layout, Icon.Build, StringList.get("build"), UiMarkerType.Build, LockFlags.BuildMenu, null, showBuildClassificationsPanel);
            // The plant button is tied to the cereal domestication tech, and is disabled while
            // that tech is locked.
            addMainMenuButton(layout, Icon.Plant, StringList.get("plant"), UiMarkerType.Count, LockFlags.None, TransientSingleton<EntityTypeConstants>.CurrentInstance.getCerealDomesticationType(), showPlantPanel);
            addMainMenuButton(layout, Icon.WorkArea, StringList.get("place_work_area"), UiMarkerType.WorkArea, LockFlags.WorkAreas, null, showWorkAreaPanel);
            addMainMenuButton(layout, Icon.Manage, StringList.get("manage"), UiMarkerType.Count, LockFlags.Management, null, showManagementPanel);
            // The primal vision button is gated by the ContextActions lock flag.
            addMainMenuButton(layout, Icon.PrimalVision, StringList.get("primal_vision") + " " + GameUtil.createShortcutText(GameAction.PrimalVision), UiMarkerType.PrimalVision, LockFlags.ContextActions, null, togglePrimalVision);
            addMainMenuButton(layout, Icon.Speed, StringList.get("speed"), UiMarkerType.SpeedUp, LockFlags.None, null, showSpeedPanel);
            addMainMenuButton(layout, Icon.Help, StringList.get("help") + " " + GameUtil.createShortcutText(GameAction.OpenPanelHelp), UiMarkerType.Count, LockFlags.None, null, showHelpPanel);

            layout.add(new GuiButton(GlobalResources.getIcon(Icon.Menu), StringList.get("game_menu") + " " + Util.createShortcutText(KeyCode.F10), GuiElementSize.Medium, back));
            layout.add(new GuiSpacing(GuiElementSize.Small));

            GuiModifier modifier = new GuiModifier(layout, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color);
            modifier.setColorModifierType(ColorModifierType.ContentColor);

            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(modifier, AlignmentFlags.Bottom);
            panel.setBackground(GlobalResources.getUiImage(UiImage.BoxPanelMain));
            panel.setMosaicRatio(.45f);
            panel.setBackgroundType(BackgroundType.HorizontalMosaic);
            
            return panel;
        }

        /// <summary>
        /// Adds one main bar button, possibly wrapped. UiMarkerType.Count means no marker; when
        /// markers exist the button is wrapped in GuiMarker and lock flags are not applied.
        /// Otherwise a set lock flag, or else a locked required tech, disables it. A disabled
        /// button is left out entirely when HideDisabledUi is set.
        /// </summary>
        void addMainMenuButton(GuiGridLayout layout, Icon icon, string tooltip, UiMarkerType marker, LockFlags lockFlags, TechType requiredTech, VoidCallback callback)
        {
            GuiButton uiButton = new GuiButton(GlobalResources.getIcon(icon), tooltip, GuiElementSize.Medium, callback);
            GuiElement element = uiButton;
            bool enabled = true;

            bool techLocked = false;

            if (marker != UiMarkerType.Count)
            {
                techLocked = TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(marker);
                if (techLocked)
                {
                    element = new GuiMarker(element);
                }
            }

            if (lockFlags != LockFlags.None && !techLocked && hasAnyLockFlags(lockFlags))
            {
                element = new GuiModifier(element, false);
                enabled = false;
            }
            else if (requiredTech != null && !TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(requiredTech))
            {
                // The Action prefix makes tooltipStringToLayout render the tooltip text together
                // with the required tech's icon and name.
                uiButton.setTooltip("Action:" + tooltip + ":" + requiredTech.getId());
                element = new GuiModifier(element, false);
                enabled = false;
            }

            if (enabled || !mSaveState.HideDisabledUi)
            {
                layout.add(element);
            }
        }

        /// <summary>
        /// Lists the first seven BuildableCategory values, skipping hidden ones. A category with no
        /// type whose requirements are met is shown disabled with a tooltip, or left out when
        /// HideDisabledUi is set. Marked categories get a marker and ignore the BuildMenu lock; the
        /// rest are disabled while that lock is set.
        /// </summary>
        GuiPanel createBuildableCategoriesPanel()
        {
            GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
            layout.setOuterMargin(getPanelMargin());

            for (int i = 0; i < 7; i++)
            {
                BuildableCategory category = (BuildableCategory)i;
                if (isVisible(category))
                {
                    bool anyUnlocked = this.anyUnlocked(category);

                    if (anyUnlocked || !mSaveState.HideDisabledUi)
                    {
                        // The string key comes from the enum name converted by
                        // camelCaseToLowerCase and prefixed with buildable_category_.
                        string categoryName = StringList.get("buildable_category_" + Util.camelCaseToLowerCase(category.ToString()));

                        GuiButton uiButton = new GuiButton(GlobalResources.getBuildableCategoryIcon(category), categoryName, GuiElementSize.Medium, showBuildPanel, category);
                        GuiModifier modifier = new GuiModifier(uiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                        if (!anyUnlocked)
                        {
                            modifier.setEnabled(false);
                            uiButton.setTooltip(categoryName + ": " + StringList.get("tooltip_no_structures"));
                        }

                        if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(category))
                        {
                            layout.add(new GuiMarker(modifier));
                        }
                        else
                        {
                            if (hasAnyLockFlags(LockFlags.BuildMenu))
                            {
                                modifier.setEnabled(false);
                            }

                            layout.add(modifier);
                        }
                    }
                }
            }
            layout.add(createBackButton(showMainPanel));

            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Scans every buildable type for one in this category whose requirements are met; it runs
        /// once per category each time the category panel is built.
        /// </summary>
        bool anyUnlocked(BuildableCategory category)
        {
            List<BuildableType> types = TransientSingleton<EntityTypeManager>.CurrentInstance.findAllOfType<BuildableType>();
            for (int i = 0; i < types.Count; i++)
            {
                BuildableType buildableType = types[i];
                if (buildableType.getCategory() == category)
                {
                    if (TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(types[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Buttons for every visible, buildable type in the category, five per row. Types whose
        /// requirements are unmet are shown disabled with a requirements tooltip, or omitted when
        /// HideDisabledUi is set. Marked types ignore the BuildMenu lock, the others are disabled
        /// while it is set.
        /// </summary>
        GuiPanel createBuildPanel(BuildableCategory category)
        {
            mBuildableCategory = category;

            List<BuildableType> types = TransientSingleton<EntityTypeManager>.CurrentInstance.findAllOfType<BuildableType>();
            GuiGridLayout layout = new GuiGridLayout(SelectionPanelColumns);
            layout.setOuterMargin(getPanelMargin());

            for (int i = 0; i < types.Count; i++)
            {
                BuildableType buildableType = types[i];
                if (isVisible(buildableType))
                {
                    bool enabled = TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(buildableType);
                    if (enabled || !mSaveState.HideDisabledUi)
                    {
                        if (buildableType.getCategory() == category)
                        {
                            if (!buildableType.hasAnyFlag(EntityFlags.Unbuildable))
                            {
                                // The tooltip is the EntityType:id token, which
                                // tooltipStringToLayout turns into the type's tooltip layout;
                                // clicking starts placing that type.
                                GuiButton uiButton = new GuiButton(types[i].getIcon(), "EntityType:" + types[i].getId(), GuiElementSize.Medium, startPlacingBuildable, types[i]);
                                GuiModifier modifier = new GuiModifier(uiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                                if (!enabled)
                                {
                                    modifier.setEnabled(false);
                                    uiButton.setTooltip("EntityTypeRequirements:" + types[i].getId());
                                }

                                if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Build, buildableType))
                                {
                                    layout.add(new GuiMarker(modifier));
                                }
                                else
                                {
                                    if (hasAnyLockFlags(LockFlags.BuildMenu))
                                    {
                                        modifier.setEnabled(false);
                                    }

                                    layout.add(modifier);
                                }
                            }
                        }
                    }
                }
            }
            layout.add(createBackButton(showBuildClassificationsPanel));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Buttons for every cultivable tree prototype, sorted with
        /// TreePrototypeParameters.compare, for placing fields.
        /// </summary>
        GuiPanel createPlantPanel()
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;

            int treeTypeCount = terrainManager.getTreePrototypeCount();
            GuiGridLayout layout = new GuiGridLayout(SelectionPanelColumns);
            layout.setOuterMargin(getPanelMargin());

            List<TreePrototypeParameters> treePrototypes = new List<TreePrototypeParameters>(terrainManager.getTreePrototypes());
            treePrototypes.Sort(TreePrototypeParameters.compare);

            for (int i = 0; i < treeTypeCount; i++)
            {
                TreePrototypeParameters param = treePrototypes[i];
                if (param.CultivationParameters.CanBeCultivated)
                {
                    TechType requiredTech = null;

                    string requiredTechId = param.CultivationParameters.CultivationTech;
                    // An empty tech id means no requirement, leaving requiredTech null, which
                    // isTechUnlocked treats as unlocked.
                    if (requiredTechId.Length > 0)
                    {
                        requiredTech = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(requiredTechId);
                    }

                    bool techUnlocked = isTechUnlocked(requiredTech);
                    if (techUnlocked || !mSaveState.HideDisabledUi)
                    {
                        string entityTypeName = param.getLocalizedName();

                        GuiButton uiButton = new GuiButton(param.getIcon(), entityTypeName, GuiElementSize.Medium, startPlacingField, param);
                        GuiModifier modifier = new GuiModifier(uiButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                        if (!techUnlocked)
                        {
                            modifier.setEnabled(false);
                            // This branch only runs when isTechUnlocked returned false, which
                            // requires a non-null tech, so getId has a target.
                            uiButton.setTooltip("Action:" + entityTypeName + ":" + requiredTech.getId());
                        }

                        layout.add(modifier);
                    } 
                }
            }

            layout.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// One button per work area type, passing the type's index to startPlacingWorkArea. Whether
        /// a button is listed depends on isTechUnlocked, but whether it is enabled depends on there
        /// being at least one entity of the required tech, so a listed button can still be
        /// disabled.
        /// </summary>
        GuiPanel createWorkAreaPanel()
        {
            GuiGridLayout layout = new GuiGridLayout(SelectionPanelRows + 1);
            layout.setOuterMargin(getPanelMargin());

            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

            int workAreaTypeCount = taskManager.getWorkAreaTypeCount();
            for (int i = 0; i < workAreaTypeCount; i++)
            {
                WorkAreaType workAreaType = taskManager.getWorkAreaType(i);
                TechType requiredTech = workAreaType.getRequiredTech();
                if (isTechUnlocked(requiredTech) || !mSaveState.HideDisabledUi)
                {
                    GuiButton uiButton = new GuiButton(workAreaType.getIcon(), workAreaType.getName(), GuiElementSize.Medium, startPlacingWorkArea, i);
                    GuiModifier modifier = new GuiModifier(uiButton, true, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

                    if (requiredTech != null)
                    {
                        if (TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(requiredTech) == 0)
                        {
                            modifier.setEnabled(false);
                            uiButton.setTooltip("Action:" + workAreaType.getName() + ":" + requiredTech.getId());
                        }
                    }

                    if (TransientSingleton<MarkerManager>.CurrentInstance.anyWorkAreaMarkers(UiMarkerType.WorkArea, workAreaType))
                    {
                        layout.add(new GuiMarker(modifier));
                    }
                    else
                    {
                        if (hasAnyLockFlags(LockFlags.WorkAreas))
                        {
                            modifier.setEnabled(false);
                        }

                        layout.add(modifier);
                    }
                }
            }
            layout.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// A null tech means nothing is required and always counts as unlocked.
        /// </summary>
        bool isTechUnlocked(TechType techType)
        {
            return techType == null || TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(techType);
        }

        /// <summary>
        /// OK places the two-point entity and Cancel abandons it; OK is stored so it can be enabled
        /// only while the placement is valid.
        /// </summary>
        GuiPanel createPlacementConfirmationPanel()
        {
            GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
            layout.setOuterMargin(getPanelMargin());
            mPlacementConfirmModifier = new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Ok), StringList.get("place_confirm"), GuiElementSize.Medium, placeEntity), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
            mPlacementConfirmModifier.setEnabled(false);
            layout.add(mPlacementConfirmModifier);
            layout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Cancel), StringList.get("place_cancel"), GuiElementSize.Medium, destroyPlacedEntity), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// One button per info panel, with a tooltip holding the panel title and its key binding;
        /// clicking opens that panel through showManagementSubPanel.
        /// </summary>
        GuiPanel createManagementPanel()
        {
            GuiGridLayout layout = new GuiGridLayout(SelectionPanelColumns + 1);
            layout.setOuterMargin(getPanelMargin());
            for (int i = 0; i < mManagementSubPanels.Count; i++)
            {
                string tooltip = mManagementSubPanels[i].getTitle() + " " + Util.createShortcutText(Singleton<Settings>.Instance.getBinding(mManagementSubPanels[i].getGameAction()));

                layout.add(new GuiModifier(new GuiButton(mManagementSubPanels[i].getIcon(), tooltip, GuiElementSize.Medium, showManagementSubPanel, mManagementSubPanels[i]),
                    GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
            }
            layout.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Pause is offered only when the game mode allows it; the x8 button gets a marker when
        /// speed-up markers exist.
        /// </summary>
        GuiPanel createSpeedPanel()
        {
            GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
            layout.setOuterMargin(getPanelMargin());
            Color modifierColor = GuiSettings.Instance.ButtonIconColor;
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                layout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale0), StringList.get("pause") + " " + GameUtil.createShortcutText(GameAction.Pause), GuiElementSize.Medium, togglePause), modifierColor, ColorModifierType.ContentColor));
            }
            layout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale1), StringList.get("timescale1") + " " + GameUtil.createShortcutText(GameAction.Timescale1), GuiElementSize.Medium, onTimeScale, 1f), modifierColor, ColorModifierType.ContentColor));
            layout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale2), StringList.get("timescale2") + " " + GameUtil.createShortcutText(GameAction.Timescale2), GuiElementSize.Medium, onTimeScale, 2f), modifierColor, ColorModifierType.ContentColor));
            layout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale4), StringList.get("timescale4") + " " + GameUtil.createShortcutText(GameAction.Timescale4), GuiElementSize.Medium, onTimeScale, 4f), modifierColor, ColorModifierType.ContentColor));

            GuiElement element = new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Timescale8), StringList.get("timescale8") + " " + GameUtil.createShortcutText(GameAction.Timescale8), 
                GuiElementSize.Medium, onTimeScale, 8f), modifierColor, ColorModifierType.ContentColor);

            if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.SpeedUp))
            {
                element = new GuiMarker(element);
            }

            layout.add(element);
            layout.add(createBackButton(showMainPanel));
            return Singleton<GuiManager>.Instance.createPanel(layout, AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Back button shared by the menu panels; its tooltip shows Escape because back, bound to
        /// Escape, leads to the same panels.
        /// </summary>
        GuiElement createBackButton(VoidCallback callback)
        {
            GuiButton button = new GuiButton(GlobalResources.getIcon(Icon.Back), StringList.get("back") + " " + Util.createShortcutText(KeyCode.Escape), 
                GuiElementSize.Medium, callback, 0f, GuiFlags.CancelSound);
            GuiModifier guiModifier = new GuiModifier(button);
            guiModifier.setColor(GuiSettings.Instance.TextColorTitles);
            guiModifier.setColorModifierType(ColorModifierType.ContentColor);
            return guiModifier;
        }

        /// <summary>
        /// Must record whether the management panel was open before hideAllPanels removes and
        /// clears it, or onInfoPanelClosed could not return there.
        /// </summary>
        void showManagementSubPanel(object panelObject)
        {
            mWasManagementPanelOpen = isVisible(mManagementPanel);
            hideAllPanels();
            GuiInfoPanel panel = (GuiInfoPanel)panelObject;
            panel.setVisible(true);
        }

        /// <summary>
        /// Takes the field by reference so it is cleared after removal; later isVisible checks on
        /// that field then return false.
        /// </summary>
        void hidePanel(ref GuiPanel panel)
        {
            if (panel != null)
            {
                Singleton<GuiManager>.Instance.removePanel(panel);
                panel = null;
            }
        }

        bool isVisible(GuiPanel panel)
        {
            return panel != null && panel.isVisible();
        }

        bool isVisible(GuiInfoPanel panel)
        {
            return panel != null && panel.isVisible();
        }

        bool isVisible(GuiGameDialog dialog)
        {
            return dialog != null && dialog.isVisible();
        }

        /// <summary>
        /// Closes every panel the bottom bar can show, plus side panels and info panels, so a show
        /// method can then open exactly one. The quick panels, game menu, dialogs and goals panel
        /// are not touched.
        /// </summary>
        void hideAllPanels()
        {
            hidePanel(ref mBuildClassificationsPanel);
            hidePanel(ref mBuildPanel);
            hidePanel(ref mPlantPanel);
            hidePanel(ref mWorkAreaPanel);
            hidePanel(ref mPlacementConfirmPanel);
            hidePanel(ref mMainPanel);
            hidePanel(ref mManagementPanel);
            hidePanel(ref mSpeedPanel);

            if (mTradePanel != null)
            {
                mTradePanel.setVisible(false);
                mTradePanel = null;
            }

            if (mMiniLimitsPanel != null)
            {
                mMiniLimitsPanel.setVisible(false);
                mMiniLimitsPanel = null;
            }

            if (mHelpPanel != null)
            {
                mHelpPanel.setVisible(false);
                mHelpPanel = null;
            }

            if (mKnowledgeProgressPanel != null)
            {
                mKnowledgeProgressPanel.setVisible(false);
                mKnowledgeProgressPanel = null;
            }

            if (mSelectionPanel != null)
            {
                // The cached context actions belong to the selection panel, so they are dropped
                // with it and their hotkeys stop working.
                mContextActions = null;
                mSelectionPanel.setVisible(false, null);
                mSelectionPanel = null;
            }

            for (int i = 0; i < mManagementSubPanels.Count; i++)
            {
                mManagementSubPanels[i].setVisible(false);
            }
        }

        public MessageLog getMessageLog()
        {
            return mMessageLog;
        }

        /// <summary>
        /// Tooltips starting with one of these prefixes are split on commas; each token is turned
        /// into a layout and the elements of later tokens are appended to the first one. The bare
        /// EntityType prefix also covers EntityTypeRequirements, EntityTypeUnlock and
        /// EntityTypeUnlocked. Any other tooltip goes to GuiManager's generic handling.
        /// </summary>
        public GuiLayout tooltipStringToLayout(string tooltip)
        {
            if (tooltip.StartsWith("Production:") || tooltip.StartsWith("Upgrade:") ||
                    tooltip.StartsWith("EntityType") || tooltip.StartsWith("Entity:") || 
                    tooltip.StartsWith("Action:") || tooltip.StartsWith("SubCategoryAmounts:"))
            {
                string[] tokens = tooltip.Split(',');
                if (tokens.Length == 1)
                {
                    return getTokenLayout(tokens[0]);
                }
                else
                {
                    GuiLayout layout = getTokenLayout(tokens[0]);
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        layout.addElements(getTokenLayout(tokens[i]));
                    }

                    return layout;
                }
            }
            else
            {
                return Singleton<GuiManager>.Instance.tooltipStringToLayout(tooltip);
            }
        }

        /// <summary>
        /// Turns one tooltip token into a layout by its prefix: Action:text:techId,
        /// SubCategoryAmounts:name, Entity:id and Production:id:productType. Everything else is
        /// read as an entity type token whose id follows the first colon. Unknown ids and unknown
        /// prefixes throw.
        /// </summary>
        GuiLayout getTokenLayout(string token)
        {
            if (token.StartsWith("Action:"))
            {
                // For Action:Build:abc the parts are Build, used as the label, and abc, the tech
                // id.
                string[] splits = token.Replace("Action:", "").Split(':');

                string actionTooltip = splits[0];
                string techTypeId = splits[1];

                return getActionLayout(actionTooltip, techTypeId);
            }
            else if (token.StartsWith("SubCategoryAmounts:"))
            {
                string subCategoryString = token.Replace("SubCategoryAmounts:", "");
                // The remainder must match a SubCategory enum name exactly, or Enum.Parse throws.
                return getSubCategoryAmounts( (SubCategory)System.Enum.Parse(typeof(SubCategory), subCategoryString));
            }
            else if (token.StartsWith("Entity:"))
            {
                int id = int.Parse(token.Replace("Entity:", ""));
                Entity entity = TransientSingleton<EntityManager>.CurrentInstance.findById(id);
                GuiLayout layout = entity.getTooltipLayout();
                return layout;
            }
            else if (token.StartsWith("Production:"))
            {
                // Production tokens carry the numeric id of a structure and a product type id, so
                // for Production:42:abc the entity 42 is cast to Structure and asked for its
                // layout for type abc.
                string[] splits = token.Replace("Production:", "").Split(':');

                int id = int.Parse(splits[0]);
                string productType = splits[1];

                Structure structure = (Structure)TransientSingleton<EntityManager>.CurrentInstance.findById(id);

                return structure.getProductionLayout(TransientSingleton<EntityTypeManager>.CurrentInstance.findById(productType));
            }
            else
            {
                string entityTypeId = token;

                if (token.Contains(":"))
                {
                    // For EntityTypeRequirements:abc the id is abc; a token without a colon is
                    // used whole as the id.
                    entityTypeId = token.Split(':')[1];
                }

                EntityType entityType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById(entityTypeId);
                if (entityType == null)
                {
                    throw new System.Exception("Could not find entity type ID in tooltip: " + entityTypeId);
                }

                if (token.StartsWith("EntityTypeRequirements:"))
                {
                    return entityType.getTooltipRequirementsLayout();
                }
                else if (token.StartsWith("EntityTypeUnlock:"))
                {
                    return entityType.getUnlockLayout();
                }
                else if (token.StartsWith("EntityTypeUnlocked:"))
                {
                    return entityType.getUnlockedLayout();
                }
                else if (token.StartsWith("EntityType:"))
                {
                    return entityType.getTooltipLayout();
                }
                else if (token.StartsWith("Upgrade:"))
                {
                    return entityType.getUpgradeLayout();
                }
                else
                {
                    throw new System.Exception("Broken toke in tooltip: " + token);
                }
            }
        }

        /// <summary>
        /// Vertical tooltip: the action text, a requires label, then a row with the tech's icon and
        /// name.
        /// </summary>
        GuiLayout getActionLayout(string actionTooltip, string techTypeId)
        {
            TechType techType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(techTypeId);

            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            layout.setOuterMargin(GuiConstants.getMargin());

            Color color = GuiSettings.Instance.TextColor;
            GuiLabel actionLabel = new GuiLabel(actionTooltip, GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            actionLabel.setTextColor(color);

            GuiLabel techRequiredLabel = new GuiLabel(StringList.get("requires") + ": ", GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            techRequiredLabel.setTextColor(color);
            GuiImage image = new GuiImage(techType.getIcon(), GuiElementSize.VerySmall);
            GuiLabel techNameLabel = new GuiLabel(techType.getName(), GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            techNameLabel.setTextColor(GuiSettings.Instance.TextColorDark);

            GuiGridLayout techLayout = new GuiGridLayout(-1, GuiFlags.None);
            techLayout.setMargin(0f);
            techLayout.add(new GuiModifier(image, GuiSettings.Instance.IconColor, ColorModifierType.Color));
            techLayout.add(techNameLabel);

            layout.add(actionLabel);
            layout.add(techRequiredLabel);
            layout.add(techLayout);
            return layout;
        }

        /// <summary>
        /// Lists each resource of the sub-category with its current count, for example a name
        /// followed by x3. Resources with a zero count are still listed but wrapped as disabled.
        /// </summary>
        GuiLayout getSubCategoryAmounts(SubCategory subCategory)
        {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            GuiModifier title = new GuiModifier(new GuiLabel(GlobalResources.getCategoryIcon(subCategory), ResourceType.getSubCategoryName(subCategory), GuiElementSize.Medium, GuiFlags.None), GuiSettings.Instance.IconColor, ColorModifierType.Color);
            layout.add(title);
            layout.setOuterMargin(GuiConstants.getMargin());

            List<ResourceType> resources = TransientSingleton<EntityTypeManager>.CurrentInstance.findSubCategoryResources(subCategory);
            for (int i = 0; i < resources.Count; i++)
            {
                ResourceType resource = resources[i];
                int totalCount = TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(resource);
                GuiLabel guiLabel = new GuiLabel(resource.getIcon(), resource.getName() + " x" + totalCount, GuiElementSize.Small, GuiFlags.AutoSize);
                guiLabel.setTextColor(GuiSettings.Instance.TextColorDark);
                if (totalCount > 0)
                {
                    layout.add(guiLabel);
                }
                else
                {
                    layout.add(new GuiModifier(guiLabel, false));
                }
            }

            return layout;
        }

        /// <summary>
        /// Called when the selection becomes empty: a visible build panel is replaced by the
        /// category list, any other menu panel is replaced by the main panel.
        /// </summary>
        public void onNoSelection()
        {
            if (isVisible(mBuildPanel))
            {
                hideAllPanels();
                showBuildClassificationsPanel();
            }
            else if (isVisible(mBuildClassificationsPanel) || isVisible(mPlantPanel) || isVisible(mWorkAreaPanel) || isVisible(mManagementPanel) || isVisible(mSpeedPanel))
            {
                hideAllPanels();
                showMainPanel();
            }
        }

        public void requestRefresh()
        {
            mRefreshPending = true;
        }

        /// <summary>
        /// Only changes to a selected entity mark the interface for refresh; null and unselected
        /// entities are ignored.
        /// </summary>
        public void requestRefresh(PhysicalEntity entity)
        {
            if (entity != null && TransientSingleton<Selection>.CurrentInstance.isSelected(entity))
            {
                mRefreshPending = true;
            }
        }

        public void requestRefresh(TerrainRef terrainRef)
        {
            if (terrainRef != null && TransientSingleton<Selection>.CurrentInstance.isSelected(terrainRef))
            {
                mRefreshPending = true;
            }
        }

        /// <summary>
        /// Runs once per fixedUpdate when requested. Quick panels always refresh. With a modal
        /// panel open only visible info panels refresh; otherwise a non-empty selection rebuilds
        /// the selection panel with the common context actions, and with nothing selected whichever
        /// menu panel is showing is rebuilt in place, so its buttons reflect current unlocks and
        /// locks.
        /// </summary>
        void refresh()
        {
            if (!mSaveState.HideQuickPanels)
            {
                int count = mSaveState.QuickPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    mSaveState.QuickPanels[i].refresh();
                }
            }

            if (Singleton<GuiManager>.Instance.anyModalPanels()) // info panels refresh for updated data
            {
                int count = mManagementSubPanels.Count;
                for (int i = 0; i < count; i++)
                {
                    if (mManagementSubPanels[i].isVisible())
                    {
                        mManagementSubPanels[i].refresh();
                    }
                }
            }
            else
            {
                // update the selection panel contents:
                Selection selection = TransientSingleton<Selection>.CurrentInstance;
                int entityCount = selection.getCount();
                if (entityCount > 0)
                {
                    hideAllPanels();

                    // Cached so updateGameActionInputs can match context action hotkeys without
                    // recomputing each frame.
                    mContextActions = calculateCommonContextActions();

                    mSelectionPanel = new GuiSelectionPanel();
                    mSelectionPanel.setVisible(true, mContextActions);
                }
                else if (isVisible(mBuildClassificationsPanel))
                {
                    hideAllPanels();
                    showBuildClassificationsPanel();
                }
                else if (isVisible(mBuildPanel))
                {
                    hideAllPanels();
                    showBuildPanel(mBuildableCategory);
                }
                else if (isVisible(mPlantPanel))
                {
                    hideAllPanels();
                    showPlantPanel();
                }
                else if (isVisible(mWorkAreaPanel))
                {
                    hideAllPanels();
                    showWorkAreaPanel();
                }
                else if (isVisible(mMainPanel))
                {
                    hideAllPanels();
                    showMainPanel();
                }
                else if (isVisible(mSpeedPanel))
                {
                    hideAllPanels();
                    showSpeedPanel();
                }
                else if (mSelectionPanel != null && mSelectionPanel.isVisible() && entityCount == 0)
                {
                    hideAllPanels();
                    showMainPanel();
                }
            }
        }

        /// <summary>
        /// Walls and bridges use their own placement classes, which expect the type to be a
        /// StructureType; every other buildable uses PlacedBuildable. The build panel becomes the
        /// panel to return to on cancel.
        /// </summary>
        public void startPlacingBuildable(object parameter)
        {
            BuildableType buildableType = (BuildableType)parameter;

            if (buildableType.hasAnyFlag(EntityFlags.Wall))
            {
                startPlacingEntity(new PlacedWall((StructureType)buildableType), mBuildPanel);
            }
            else if (buildableType.hasAnyFlag(EntityFlags.Bridge))
            {
                startPlacingEntity(new PlacedBridge((StructureType)buildableType), mBuildPanel);
            }
            else
            {
                startPlacingEntity(new PlacedBuildable(buildableType), mBuildPanel);
            }
        }

        public void startPlacingField(object parameter)
        {
            startPlacingEntity(new PlacedField((TreePrototypeParameters)parameter), mPlantPanel);
        }

        /// <summary>
        /// Used by editWorkArea to keep the old area's radius and task limit; the parameter must be
        /// the work area type index.
        /// </summary>
        public void startPlacingWorkArea(object parameter, float radius, int maxTasks)
        {
            startPlacingEntity(new PlacedWorkArea((int)parameter, radius, maxTasks), mWorkAreaPanel);
        }

        public void startPlacingWorkArea(object parameter)
        {
            startPlacingEntity(new PlacedWorkArea((int)parameter), mWorkAreaPanel);
        }

        /// <summary>
        /// Enters placement mode. The return panel is stored before hideAllPanels clears the panel
        /// fields. Any earlier preview is destroyed first. Two-point placements get the
        /// confirmation panel; one-point placements are placed by a left click in onMouseDown. The
        /// placement's hint is shown as info text.
        /// </summary>
        public void startPlacingEntity(PlacedEntity placedEntity, GuiPanel previousPanel)
        {
            mPlaceReturnPanel = previousPanel;
            hideAllPanels();
            if (mPlacedEntity != null)
            {
                mPlacedEntity.destroy();
            }
            if (placedEntity.isDoublePosition())
            {
                showPlacementConfirmPlanel();
            }

            mPlacedEntity = placedEntity;
            Singleton<GuiManager>.Instance.setInfoText(placedEntity.getHint());
        }

        /// <summary>
        /// Leaves placement mode: shows the stored return panel, or the main panel when none is
        /// stored, clears the info text and destroys the preview. Expects mPlacedEntity to be set.
        /// </summary>
        public void destroyPlacedEntity()
        {
            if (mPlaceReturnPanel != null)
            {
                hideAllPanels();
                mPlaceReturnPanel.setVisible(true);
                mPlaceReturnPanel = null;
            }
            else
            {
                showMainPanel();
            }

            Singleton<GuiManager>.Instance.setInfoText(null);

            mPlacedEntity.destroy();
            mPlacedEntity = null;

            showMainPanel();
        }

        /// <summary>
        /// Places the preview if valid, with its place sound; otherwise plays the fail sound and
        /// shows a toast for five seconds. Holding Shift keeps one-point placement going with a
        /// reset variant, so several buildings of the same type can be placed in a row. Two-point
        /// placements always end after this call.
        /// </summary>
        public void placeEntity()
        {
            if (mPlacedEntity.isValid())
            {
                Singleton<SfxPlayer>.Instance.play2D(mPlacedEntity.getPlaceSound(), AudioFlags.None, 1f);
                mPlacedEntity.place();
                // Clearing the return panel means the destroyPlacedEntity call below shows the
                // main panel rather than the build panel.
                mPlaceReturnPanel = null;
            }
            else
            {
                Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.StructurePlacedFail, AudioFlags.None, 1f);
                Singleton<GuiManager>.Instance.showToast(StringList.get("toast_invalid_entity_location"), 5f);
            }

            if (mShiftDown)
            {
                mPlacedEntity.resetVariant();
            }

            if (!mShiftDown || mPlacedEntity.isDoublePosition())
            {
                destroyPlacedEntity();
            }
        }

        /// <summary>
        /// Records the press for drag and click tests. In placement mode, a press sets the first
        /// point of a two-point placement, or places a one-point placement immediately.
        /// </summary>
        public void onMouseDown()
        {
            mMouseDownPos = Input.mousePosition;
            mMouseMovePos = mMouseDownPos;
            mMouseIsDown = true;

            // Captured before placeEntity may end placement, so the matching release does not also
            // count as a selection click.
            mWasPlacing = isPlacing();

            if (mPlacedEntity != null)
            {
                if (mPlacedEntity.isDoublePosition())
                {
                    Vector3 terrainPos;
                    if (mousePosToTerrainPos(out terrainPos))
                    {
                        mPlacedEntity.updatePosition(terrainPos);
                    }
                }
                else
                {
                    placeEntity();
                }
            }
        }

        /// <summary>
        /// A short click outside panels selects, as a single or double click and adding to the
        /// selection with Shift, but only if placement was neither active now nor at the press. In
        /// two-point placement the release sets the second point and enables OK only if the result
        /// is valid.
        /// </summary>
        public void onMouseUp(bool doubleLick)
        {
            mMouseIsDown = false;

            if (!isPlacing() && !mWasPlacing)
            {
                // Movement from press to release must stay under the drag threshold; longer moves
                // were handled as drags.
                if ((mMouseDownPos - Input.mousePosition).magnitude < Screen.height * DragThreshold)
                {
                    if (!Singleton<GuiManager>.Instance.isInsideAnyPanels(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                    {
                        if (doubleLick)
                        {
                            TransientSingleton<Selection>.CurrentInstance.onSelectionDoubleClick(mShiftDown);
                        }
                        else
                        {
                            TransientSingleton<Selection>.CurrentInstance.onSelectionClick(mShiftDown);
                        }
                    }
                }
            }

            if (mPlacedEntity != null && mPlacedEntity.isDoublePosition())
            {
                Vector3 terrainPos;
                if (mousePosToTerrainPos(out terrainPos))
                {
                    mPlacedEntity.updateSecondaryPosition(terrainPos);
                }
                mPlacementConfirmModifier.setEnabled(mPlacedEntity.isValid());
            }
        }

        /// <summary>
        /// Outside placement a drag updates box selection from the press point to the cursor; in
        /// two-point placement it moves the second point and re-checks validity live.
        /// </summary>
        public void onMouseDrag()
        {
            if (!isPlacing())
            {
                TransientSingleton<Selection>.CurrentInstance.onSelectionDrag(mMouseDownPos, Input.mousePosition);
            }

            if (mPlacedEntity != null && mPlacedEntity.isDoublePosition())
            {
                Vector3 terrainPos;
                if (mousePosToTerrainPos(out terrainPos))
                {
                    mPlacedEntity.updateSecondaryPosition(terrainPos);
                }
                mPlacementConfirmModifier.setEnabled(mPlacedEntity.isValid());
            }
        }

        /// <summary>
        /// With a selection and no placement, issues a command to the selection. In placement mode
        /// it cancels the placement, leaving the main panel showing.
        /// </summary>
        public void onRightClick(bool doubleClick)
        {
            if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0)
            {
                if (!isPlacing())
                {
                    TransientSingleton<Selection>.CurrentInstance.onCommand(doubleClick);
                }
            }

            if (mPlacedEntity != null)
            {
                destroyPlacedEntity();
                showMainPanel();
            }
        }

        /// <summary>
        /// Draws the selection box while the left button is held outside placement.
        /// </summary>
        public void onPostRender()
        {
            if (!isPlacing())
            {
                if (mMouseIsDown)
                {
                    drawSelectionSquare(mMouseDownPos, Input.mousePosition);
                }
            }
        }

        /// <summary>
        /// Casts a ray from the camera through the mouse, up to 200 units and against the terrain
        /// layer only. On a miss it returns false with a zero position, and callers then leave the
        /// preview where it was.
        /// </summary>
        bool mousePosToTerrainPos(out Vector3 outPos)
        {
            Ray ray = TransientSingleton<GameCamera>.CurrentInstance.getCameraComponent().ScreenPointToRay(Input.mousePosition);

            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, 200f, TerrainConstants.TerrainLayerMask))
            {
                outPos = raycastHit.point;
                return true;
            }
            else
            {
                outPos = Vector3.zero;
                return false;
            }
        }

        public bool isPlacing()
        {
            return mPlacedEntity != null;
        }

        public void onTimeScale(object speed)
        {
            setTimeScale((float)speed);
        }

        /// <summary>
        /// Turns primal vision off first if it is on. A time scale of 0 counts as paused, so
        /// unpausing shows the restored speed in a toast; otherwise time is fake-paused and a pause
        /// toast is shown, each for five seconds.
        /// </summary>
        public void togglePause()
        {
            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                TransientSingleton<PrimalVisionManager>.CurrentInstance.toggle();
            }

            TimeManager timeManager = TransientSingleton<TimeManager>.CurrentInstance;
            if (timeManager.getTimeScale() == 0f)
            {
                timeManager.unpause();

                Singleton<GuiManager>.Instance.showToast(StringList.get("speed") + " x" + TransientSingleton<TimeManager>.CurrentInstance.getTimeScale(), 5f);
            }
            else
            {
                timeManager.fakePause();

                Singleton<GuiManager>.Instance.showToast(StringList.get("pause"), 5f);
            }
        }

        /// <summary>
        /// Also turns primal vision off; the toast reads the scale back from the TimeManager after
        /// setting it.
        /// </summary>
        public void setTimeScale(float timeScale)
        {
            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                TransientSingleton<PrimalVisionManager>.CurrentInstance.toggle();
            }

            TransientSingleton<TimeManager>.CurrentInstance.setTimeScale(timeScale);

            Singleton<GuiManager>.Instance.showToast(StringList.get("speed") + " x" + TransientSingleton<TimeManager>.CurrentInstance.getTimeScale(), 5f);

            requestRefresh();
        }

        /// <summary>
        /// Focuses the camera on the nearest structure with the Restplace flag. Without one it
        /// falls back to the nearest active animal of the settlement's controllable type, and does
        /// nothing when neither exists.
        /// </summary>
        public void centerCameraInTown()
        {
            Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestStructure(TransientSingleton<GameCamera>.CurrentInstance.getPosition(), EntityFlags.Restplace);
            if (structure != null)
            {
                TransientSingleton<GameCamera>.CurrentInstance.focus(structure);
            }
            else
            {
                AnimalType controllableAnimalType = TransientSingleton<SettlementManager>.CurrentInstance.getControllableAnimal();
                if (controllableAnimalType != null)
                {
                    Animal closestHerdAnimal = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Animal>(TransientSingleton<GameCamera>.CurrentInstance.getPosition(), controllableAnimalType);
                    if (closestHerdAnimal != null)
                    {
                        TransientSingleton<GameCamera>.CurrentInstance.focus(closestHerdAnimal);
                    }
                }
            }
        }

        /// <summary>
        /// Only SaveState is written, including the quick panel list; panels, placement and input
        /// state are rebuilt at runtime.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        /// <summary>
        /// Opens the info panel bound to this action and returns it, or returns null when
        /// canOpenPanel refuses or no panel has that action.
        /// </summary>
        public GuiInfoPanel openPanel(GameAction gameAction)
        {
            if (canOpenPanel(gameAction))
            {
                mWasManagementPanelOpen = isVisible(mManagementPanel);
                for (int i = 0; i < mManagementSubPanels.Count; i++)
                {
                    if (mManagementSubPanels[i].getGameAction() == gameAction)
                    {
                        showManagementSubPanel(mManagementSubPanels[i]);
                        return mManagementSubPanels[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Without the Management lock every panel may open. With it, only the tech panel while
        /// research markers exist and the help panel remain available.
        /// </summary>
        bool canOpenPanel(GameAction gameAction)
        {
            if (!hasAnyLockFlags(LockFlags.Management))
            {
                return true;
            }
            else if (gameAction == GameAction.OpenPanelTechs)
            {
                return TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research);
            }
            else if (gameAction == GameAction.OpenPanelHelp)
            {
                return true;
            }

            return false;
        }

        public void showHelpPanel()
        {
            showHelpPanel(null);
        }

        /// <summary>
        /// Toggles the help panel; opening closes everything else first and then jumps to the topic
        /// if one is given.
        /// </summary>
        public void showHelpPanel(string topicId)
        {
            if (isVisible(mHelpPanel))
            {
                mHelpPanel.setVisible(false);
                mHelpPanel = null;
            }
            else
            {
                hideAllPanels();
                mHelpPanel = new GuiHelpPanel();
                mHelpPanel.setVisible(true);
                if (topicId != null)
                {
                    mHelpPanel.setTopic(topicId);
                }
            }
        }

        /// <summary>
        /// Three quarters of the standard GUI margin; for a margin of 8 that gives 6.
        /// </summary>
        public float getPanelMargin()
        {
            return GuiConstants.getMargin() * .75f;
        }

        /// <summary>
        /// Deferred to the next fixedUpdate, which opens the trade panel for this trader.
        /// </summary>
        public void requestShowTradePanel(Trader trader)
        {
            mPendingTrader = trader;
        }

        /// <summary>
        /// Context actions for the selection panel. None for an empty selection or a single
        /// destroyed entity; a single entity gets its own list. For several entities destroyed ones
        /// are skipped: a uniform selection merges lists with listUnion, a mixed one keeps only
        /// actions all of them share through listIntersection. If every entity is destroyed the
        /// result is null.
        /// </summary>
        List<ContextAction> calculateCommonContextActions()
        {
            Selection selection = TransientSingleton<Selection>.CurrentInstance;
            if (selection.getCount() == 0)
            {
                return null;
            }
            else if (selection.getCount() == 1)
            {
                Entity entity = selection.getEntity(0);
                if (entity.isDestroyed())
                {
                    return null;
                }
                return entity.getContextActions();
            }
            else
            {
                List<ContextAction> commonActions = null;

                if (selection.isUniform())
                {
                    for (int i = 0; i < selection.getCount(); i++)
                    {
                        Entity entity = selection.getEntity(i);
                        if (!entity.isDestroyed())
                        {
                            if (commonActions == null)
                            {
                                commonActions = entity.getContextActions();
                            }
                            else
                            {
                                commonActions = listUnion(commonActions, entity.getContextActions());
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < selection.getCount(); i++)
                    {
                        Entity entity = selection.getEntity(i);
                        if (!entity.isDestroyed())
                        {
                            if (commonActions == null)
                            {
                                commonActions = entity.getContextActions();
                            }
                            else
                            {
                                commonActions = listIntersection(commonActions, entity.getContextActions());
                            }
                        }
                    }
                }

                return commonActions;
            }
        }

        /// <summary>
        /// Merges two lists by type and required tech, keeping first-seen order. When both hold the
        /// same action, the doable copy wins: if A has a Repair that is not doable and B a doable
        /// Repair, the result holds B's. Null lists count as empty.
        /// </summary>
        List<ContextAction> listUnion(List<ContextAction> listA, List<ContextAction> listB)
        {
            List<ContextAction> result = new List<ContextAction>();

            if (listA != null)
            {
                for (int i = 0; i < listA.Count; i++)
                {
                    ContextAction actionA = listA[i];
                    int index = actionIndex(result, actionA.getContextActionType(), actionA.getRequiredTech());
                    if (index == -1)
                    {
                        result.Add(actionA);
                    }
                    else
                    {
                        if (actionA.doable() && !result[index].doable())
                        {
                            result[index] = actionA;
                        }
                    }
                }
            }
            if (listB != null)
            {
                for (int i = 0; i < listB.Count; i++)
                {
                    ContextAction actionA = listB[i];
                    int index = actionIndex(result, actionA.getContextActionType(), actionA.getRequiredTech());
                    if (index == -1)
                    {
                        result.Add(actionA);
                    }
                    else
                    {
                        if (actionA.doable() && !result[index].doable())
                        {
                            result[index] = actionA;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the actions of listA that listB also has, in listA's order, using listA's copy if
        /// doable and listB's otherwise. Returns null when either list is null, which then stays
        /// null through the rest of calculateCommonContextActions.
        /// </summary>
        List<ContextAction> listIntersection(List<ContextAction> listA, List<ContextAction> listB)
        {
            if (listA != null && listB != null)
            {
                List<ContextAction> result = new List<ContextAction>(listA.Count);
                for (int i = 0; i < listA.Count; i++)
                {
                    ContextAction actionA = listA[i];
                    int index = actionIndex(listB, actionA.getContextActionType(), actionA.getRequiredTech());
                    if (index != -1)
                    {
                        if (actionA.doable())
                        {
                            result.Add(actionA);
                        }
                        else
                        {
                            result.Add(listB[index]);
                        }
                    }
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Index of the first action with this type and required tech, compared by ==, or -1 when
        /// there is none or the list is null.
        /// </summary>
        int actionIndex(List<ContextAction> actions, ContextActionType type, TechType techType)
        {
            if (actions != null)
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].getContextActionType() == type && actions[i].getRequiredTech() == techType)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// With a selection the interface refreshes into the selection panel; otherwise it returns
        /// to the management panel if that was open when the info panel opened, else to the main
        /// panel.
        /// </summary>
        public void onInfoPanelClosed()
        {
            if (TransientSingleton<Selection>.CurrentInstance.getCount() > 0)
            {
                requestRefresh();
            }
            else if (mWasManagementPanelOpen)
            {
                showManagementPanel();
            }
            else
            {
                showMainPanel();
            }
        }

        /// <summary>
        /// Keeps a single message dialog: a visible previous one is closed before the new one is
        /// created.
        /// </summary>
        public void showMessageDialog(string title, string text)
        {
            if (mMessageDialog != null && mMessageDialog.isVisible())
            {
                mMessageDialog.close();
            }
            mMessageDialog = new GuiMessageDialog(title, text, AudioList<AudioListGlobal>.Instance.ButtonEnter, null);
        }

        /// <summary>
        /// The dialog is not stored, so back and hideAllPanels cannot close it.
        /// </summary>
        public void showGameOverDialog()
        {
            new GuiGameOverDialog(AudioList<AudioListGlobal>.Instance.ButtonEnter, null);
        }

        /// <summary>
        /// Any earlier goals panel is destroyed first, so only one exists at a time.
        /// </summary>
        public void showGoalsPanel(List<GoalData> goals, string hintId)
        {
            hideGoalsPanel();
            mGoalsPanel = new GuiGoalsPanel(goals, hintId);
        }

        public void hideGoalsPanel()
        {
            if (mGoalsPanel != null)
            {
                mGoalsPanel.destroy();
                mGoalsPanel = null;
            }
        }

        public bool isQuitGameRequested()
        {
            return mQuitGameRequested;
        }

        /// <summary>
        /// Replaces the whole flag set rather than adding to it; the flags are saved with
        /// SaveState.
        /// </summary>
        public void setUiLockFlags(LockFlags lockFlags)
        {
            mSaveState.LockFlags = lockFlags;
        }

        /// <summary>
        /// True when any of the given bits is set; passing LockFlags.None always gives false.
        /// </summary>
        public bool hasAnyLockFlags(LockFlags lockFlags)
        {
            return (mSaveState.LockFlags & lockFlags) != 0;
        }

        /// <summary>
        /// Stores the hidden types and categories and the hide settings. Passing true removes the
        /// quick panels at once; passing false does not bring them back, it only lets the next
        /// showQuickPanels build them.
        /// </summary>
        public void hideUI(EntityTypeRef<EntityType>[] entityTypes, BuildableCategory[] buildableCategories, bool hideDisabledUi, bool hideQuickPanels)
        {
            mSaveState.HiddenEntities = entityTypes;
            mSaveState.HiddenBuildableCategories = buildableCategories;
            mSaveState.HideDisabledUi = hideDisabledUi;
            mSaveState.HideQuickPanels = hideQuickPanels;

            if (hideQuickPanels)
            {
                this.hideQuickPanels();
            }
        }

        /// <summary>
        /// False when the type is in the hidden list, compared with ==; a null list hides nothing.
        /// </summary>
        public bool isVisible(EntityType entityType)
        {
            if (mSaveState.HiddenEntities != null)
            {
                for (int i = 0; i < mSaveState.HiddenEntities.Length; i++)
                {
                    if (mSaveState.HiddenEntities[i].Value == entityType)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool isVisible(BuildableCategory category)
        {
            if (mSaveState.HiddenBuildableCategories != null)
            {
                for (int i = 0; i < mSaveState.HiddenBuildableCategories.Length; i++)
                {
                    if (mSaveState.HiddenBuildableCategories[i] == category)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool shouldHideDisabledUi()
        {
            return mSaveState.HideDisabledUi;
        }

        /// <summary>
        /// Context actions stay visible unless the ContextActions lock is set and disabled UI is
        /// being hidden.
        /// </summary>
        public bool shouldShowContextActions()
        {
            return !hasAnyLockFlags(LockFlags.ContextActions) || !mSaveState.HideDisabledUi;
        }

        /// <summary>
        /// Adds bits with OR; bits are never cleared here.
        /// </summary>
        public void setGameInteractionFlag(GameInteractionFlags flag)
        {
            mSaveState.InteractionFlags |= flag;
        }

        /// <summary>
        /// True while none of the given bits has been set yet, so it reports the interaction as
        /// still pending.
        /// </summary>
        public bool isGameInterationPending(GameInteractionFlags flag)
        {
            return (mSaveState.InteractionFlags & flag) == 0;
        }

        /// <summary>
        /// Keeps a single research confirmation: a visible previous dialog is closed first. The new
        /// one has no cancel callback; back can close it.
        /// </summary>
        public void showConfirmResearchDialog(string text, VoidCallback callback)
        {
            if (mConfirmResearchDialog != null && mConfirmResearchDialog.isVisible())
            {
                mConfirmResearchDialog.close();
            }
            mConfirmResearchDialog = new GuiConfirmDialog(text, callback, null, null);
        }
    }
}
