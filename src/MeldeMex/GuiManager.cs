/*
 * Keeps the list of live panels and drives them from Unity's immediate-mode GUI pass. onGui
 * renders on Repaint, ignores Layout and sends every other event type to input handling. At most
 * one modal panel exists; while it is set, it is the only panel that receives events and, apart
 * from the tooltip, the only one drawn. Toasts and tooltips are ordinary panels that the repaint
 * pass creates and removes by comparing text with the previous frame, while fixedUpdate counts the
 * toast timers down. The skin loaded here is read by panels and widgets through the singleton.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace MeldeMex
{
    public class GuiManager : Singleton<GuiManager>
    {
        /// <summary>
        /// Text colour for the labels of the toast and default tooltip panels.
        /// </summary>
        private Color mDefaultTextColor = Constants.ColorWhite;

        private GuiSkin mGuiSkin;

        /// <summary>
        /// Seconds left before a pending toast may be shown; counted down in fixedUpdate.
        /// </summary>
        private float mToastDelay;
        /// <summary>
        /// Seconds a toast remains; when fixedUpdate takes it to zero or below, the text is cleared
        /// and the toast panel removed.
        /// </summary>
        private float mToastTime;
        private string mToastText;
        /// <summary>
        /// Persistent text from setInfoText; each repaint tops the toast timer back up to 0.1
        /// seconds while this is set, so it stays on screen until it is set to null.
        /// </summary>
        private string mInfoText;
        /// <summary>
        /// Toast text seen on the previous repaint; a difference makes the toast panel rebuild.
        /// </summary>
        private string mPreviousToastText;
        private GuiPanel mToastPanel;

        private GuiPanel mTooltipPanel;
        /// <summary>
        /// GUI.tooltip value seen on the previous repaint, compared in the same way to rebuild the
        /// tooltip panel.
        /// </summary>
        private string mPreviousTooltip;
        /// <summary>
        /// Turns tooltip text into a layout; defaults to tooltipStringToLayout and can be replaced
        /// through setTooltipCallback.
        /// </summary>
        private TooltipCallback mTooltipCallback;
        
        /// <summary>
        /// Order is drawing and event order: normal panels are inserted at the front and
        /// tooltip-flagged panels appended, so tooltips and toasts draw on top, and each new normal
        /// panel draws beneath older ones.
        /// </summary>
        private List<GuiPanel>  mPanels;
        private GuiPanel        mModalPanel;

        /// <summary>
        /// Alpha of a full-screen black overlay; 0 disables it.
        /// </summary>
        private float mFade = 0f;

        /// <summary>
        /// Fraction of the screen height covered by each black bar at the top and bottom.
        /// </summary>
        private float mLetterbox = 0f;

        private GUISkin mGUIGuiSkin;

        private PerformanceTimer mRenderTimer       = new PerformanceTimer("GuiManager.render()");
        private PerformanceTimer mFixedUpdateTimer  = new PerformanceTimer("GuiManager.fixedUpdate()");
        private PerformanceTimer mUpdateTimer       = new PerformanceTimer("GuiManager.update()");

        
        public GuiManager()
        {
            mPanels = new List<GuiPanel>();
            mTooltipCallback = tooltipStringToLayout;
        }

        public void loadSkin(string skinFolderPath)
        {
            mGuiSkin = new GuiSkin(skinFolderPath);
        }

        public GuiPanel createPanel(GuiElement mainElement, string title = "", AlignmentFlags alignment = AlignmentFlags.None, GuiPanelFlags flags = GuiPanelFlags.None)
        {
            GuiPanel guiPanel = new GuiPanel(mainElement, title, alignment, flags);

            // The panel is in the list at once and is drawn from the next repaint on.
            addPanel(guiPanel);

            return guiPanel;
        }

        public GuiPanel createPanel(GuiElement mainElement, AlignmentFlags alignment, GuiPanelFlags flags = GuiPanelFlags.None)
        {
            GuiPanel guiPanel = new GuiPanel(mainElement, "", alignment, flags);

            addPanel(guiPanel);

            return guiPanel;
        }

        public void removePanel(GuiPanel panel)
        {
            // The close callback runs even when the panel was not in the list.
            mPanels.Remove(panel);

            panel.invokeOnCloseCallback();

            if (mModalPanel == panel)
            {
                mModalPanel = null;
            }
        }

        public void clear()
        {
            // Only the list is emptied; no close callbacks run, and the modal, toast and tooltip
            // references remain set.
            mPanels.Clear();
        }

        private void addPanel(GuiPanel panel)
        {
            if (panel.hasAnyFlag(GuiPanelFlags.Modal))
            {
                if (mModalPanel != null)
                {
                    // A second modal panel is rejected; the first must go through removePanel to
                    // free the slot.
                    throw new Exception("Trying to create modal panel '" + panel.getTitle() + "' when another one is already present: '" + mModalPanel.getTitle() + "'");
                }

                // The modal panel is still added to the list below, so it is drawn and updated
                // like the others once the slot clears.
                mModalPanel = panel;
            }

            if (panel.hasAnyFlag(GuiPanelFlags.Tooltip))
            {
                mPanels.Add(panel);
            }
            else
            {
                mPanels.Insert(0, panel);
            }
        }

        public void onGui()
        {
            Event guiEvent = Event.current;

            switch (guiEvent.type)
            {
                case EventType.Repaint:
                    {
                        render();
                        break;
                    }
                // Layout events are ignored, so panels see repaints only through render and input
                // only through onEvent.
                case EventType.Layout:
                    break;
                default:
                    {
                        onEvent();
                        break;
                    }
            }
        }

        private void render()
        {
            // The order sets the stacking: letterbox bars, panels, then the fade over everything.
            // Toast and tooltip panels created in updateToast are drawn from the next repaint on.
            mRenderTimer.startSample();

            renderLetterbox();
            renderPanels();
            updateToast();
            renderFade();

            mRenderTimer.stopSample();
        }

        private void renderLetterbox()
        {
            // E.g. 0.1 on a 1080-pixel screen gives a 108-pixel top bar and a bottom bar starting
            // at y 972; the bottom rect is full-screen tall and runs past the edge.
            if (mLetterbox > 0.0f)
            {
                // Top
                GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height * mLetterbox), Constants.getBlackTexture());

                // Bottom
                GUI.DrawTexture(new Rect(0.0f, Screen.height - (Screen.height * mLetterbox), Screen.width, Screen.height), Constants.getBlackTexture());
            }
        }

        private void onEvent()
        {
            if (mModalPanel != null)
            {
                // Only the modal panel gets input, so panels behind it cannot be clicked.
                mModalPanel.onEvent();
            }
            else
            {
                for (int i = 0; i < mPanels.Count; i++)
                {
                    mPanels[i].onEvent();
                }
            }
        }

        private void renderPanels()
        {
            // If there is a modal panel, only render it and the tooltip. Otherwise, render all panels
            if (mModalPanel != null)
            {
                // The toast panel is not drawn while a modal panel is present.
                mModalPanel.render();

                // Render Tooltip if present
                if (mTooltipPanel != null)
                {
                    mTooltipPanel.render();
                }
            }
            else
            {
                for (int i = 0; i < mPanels.Count; i++)
                {
                    mPanels[i].render();
                }
            }
        }

        private void renderFade()
        {
            if (mFade > 0)
            {
                // GUI.color tints every later draw, so it is saved and restored so that only the
                // overlay is darkened.
                Color color = GUI.color;
                GUI.color = new Color(0, 0, 0, mFade);

                // Black Background
                GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Constants.getBlackTexture());

                GUI.color = color;
            }
        }

        private void updateToast()
        {
            // Check info text for Toast, adds a little delay required for showing info toasts
            if (mInfoText != null && mToastTime < 0.1f)
            {
                // 0.1 seconds is enough to survive until the next repaint tops it up again.
                mToastText = mInfoText;
                mToastTime = 0.1f;
            }

            // Clear toast if text changed between frame
            if (mToastPanel != null)
            {
                // A change, whether from showToast or from fixedUpdate clearing the text, removes
                // the current toast panel so a new one can be built.
                if (mToastText != mPreviousToastText)
                {
                    removePanel(mToastPanel);
                    mToastPanel = null;
                }
            }

            // Create Toast Panel
            if (mToastText != null && mToastPanel == null && mToastDelay <= 0.0f && mToastText.Length > 0)
            {
                // Reached only after the delay has run out and the text is non-empty; a
                // single-column layout holds a tag-enabled label.
                GuiGridLayout toastLayout = new GuiGridLayout(1);
                toastLayout.setOuterMargin(GuiConstants.getMargin() * .75f);

                GuiLabel toastLabel = new GuiLabel(mToastText, GuiElementSize.Small, GuiFlags.AutoSize | GuiFlags.UseTags);
                toastLabel.setTextColor(mDefaultTextColor);
                toastLayout.add(toastLabel);

                mToastPanel = createPanel(toastLayout, "", AlignmentFlags.None, GuiPanelFlags.Tooltip);
                // AlignmentFlags.None centres the panel horizontally, and then the panel is moved
                // to 85% of the screen height, e.g. y 918 at 1080 tall.
                mToastPanel.setY(Screen.height * 0.85f);
            }

            mPreviousToastText = mToastText;

            // Clear tooltip if text changed between frame
            if (mTooltipPanel != null)
            {
                // GUI.tooltip holds the tooltip of the control under the mouse from the GUI calls
                // made so far; a change discards the old panel.
                if (GUI.tooltip != mPreviousTooltip)
                {
                    removePanel(mTooltipPanel);
                    mTooltipPanel = null;
                }
            }

            // Create Tooltip Panel
            if (GUI.tooltip != null && GUI.tooltip.Length > 0)
            {
                if (mTooltipPanel == null)
                {
                    // The layout is built once per distinct tooltip string, not once per frame.
                    GuiLayout tooltipLayout = mTooltipCallback(GUI.tooltip);

                    mTooltipPanel = createPanel(tooltipLayout, "", AlignmentFlags.None, GuiPanelFlags.Tooltip);
                }

                Vector2 panelSize = mTooltipPanel.getSize();

                // The panel is clamped so its right edge stays on screen. Mouse y counts from the
                // bottom, so it is flipped into GUI coordinates and the panel is placed 32
                // reference pixels below the cursor.
                float posX = Mathf.Min(Input.mousePosition.x, Screen.width - panelSize.x);

                float posY = Screen.height - Input.mousePosition.y + GuiConstants.getAdjustedSize(32f);
                
                // If that would pass the bottom, the panel goes above the cursor instead; e.g.
                // 1080 tall, cursor at GUI y 1000, panel 120 tall: 1032 > 960, so y becomes 880.
                if (posY > Screen.height - panelSize.y)
                {
                    posY = Screen.height - Input.mousePosition.y - panelSize.y;
                }

                mTooltipPanel.setPosition(new Vector2(posX, posY));
            }

            mPreviousTooltip = GUI.tooltip;
        }

        public GuiLayout tooltipStringToLayout(string tooltip)
        {
            // One column with no inner margin, so the label fills the panel inside the outer
            // margin.
            GuiGridLayout tooltipLayout = new GuiGridLayout(1);
            tooltipLayout.setOuterMargin(GuiConstants.getMargin() * .75f);
            tooltipLayout.setInnerMargin(0);

            // Unlike the toast label, this label is not given UseTags.
            GuiLabel tooltipLabel = new GuiLabel(tooltip, GuiElementSize.Small, GuiFlags.AutoSize);
            tooltipLabel.setTextColor(mDefaultTextColor);
            tooltipLayout.add(tooltipLabel);
            
            return tooltipLayout;
        }

        public void fixedUpdate(float timeStep)
        {
            mFixedUpdateTimer.startSample();

            // Decrease toast delay if any
            if (mToastDelay > 0.0f)
            {
                // The delay may go below zero; updateToast only checks for <= 0.
                mToastDelay -= timeStep;
            }

            // Decrease toast remaining time if any
            if (mToastTime > 0.0f)
            {
                // This runs during the delay as well, so a 5-second toast with a 2-second delay is
                // visible for about 3 seconds.
                mToastTime -= timeStep;

                if (mToastTime <= 0.0f)
                {
                    // Clearing the text also makes the next repaint skip re-creating the toast.
                    mToastText = null;

                    if (mToastPanel != null)
                    {
                        removePanel(mToastPanel);
                        mToastPanel = null;
                    }
                }
            }

            mFixedUpdateTimer.stopSample();
        }

        public void update(float timeStep)
        {
            mUpdateTimer.startSample();

            // The count is taken once before the loop.
            int numPanels = mPanels.Count;
            for (int i = 0; i < numPanels; i++)
            {
                mPanels[i].update(timeStep);
            }

            mUpdateTimer.stopSample();
        }

        public void showToast(string toastText, float toastTime = 5f, float delay = 0.0f)
        {
            // Replaces any current toast; the text change makes the next repaint rebuild the
            // panel.
            mToastText   = toastText;
            mToastDelay  = delay;
            mToastTime   = toastTime;
        }

        public void setInfoText(string infoText)
        {
            mInfoText = infoText;
        }

        public bool isInsideAnyPanels(Vector2 position)
        {
            for (int i = 0; i < mPanels.Count; i++)
            {
                // Hidden panels are skipped; toast and tooltip panels are in the list too, so a
                // point over them counts.
                if (mPanels[i].isVisible())
                {
                    if (mPanels[i].isInside(position))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        public GuiSkin getSkin()
        {
            return mGuiSkin;
        }

        public void setTooltipCallback(TooltipCallback tooltipCallback)
        {
            mTooltipCallback = tooltipCallback;
        }

        public bool anyModalPanels()
        {
            return mModalPanel != null;
        }

        public void setLetterBox(float amount)
        {
            mLetterbox = amount;
        }

        public void setFade(float amount)
        {
            mFade = amount;
        }

        public void setDefaultTextColor(Color color)
        {
            mDefaultTextColor = color;
        }

        public void clearTooltip()
        {
            // The next repaint then sees a change against GUI.tooltip, so any tooltip panel is
            // removed and, if a tooltip is still set, rebuilt.
            mPreviousTooltip = null;
        }
    }
}
