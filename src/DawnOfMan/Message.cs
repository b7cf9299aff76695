/*
 * Represents one HUD notification and its clickable panel. The constructor stores the texts,
 * icons, target and flags, and sets the lifetime. init() must run next: it builds the panel, the
 * description label and the overlay that update() and incRepeat() depend on. Each frame,
 * update(timeStep, messageIndex) counts the lifetime down, slides the panel toward the slot for
 * its index, plays the flag's sound once, and blinks or flashes the overlay. MessageLog stops
 * counting a message toward later indices once it is dismissed, which is within DismissTime of
 * expiry. It removes the message when isTimeUp() holds, and destroy() then removes the panel.
 */
#region Using Statements
using MeldeMex;
using UnityEngine;
#endregion

namespace DawnOfMan
{
    /// <summary>The Message is a piece of info shown on screen about what's going on.</summary>
    public class Message
    {
        private Texture2D mActionIcon;
        private Texture2D mTargetIcon;
        private string mText;
        private string mCondensedText;
        private MessageFlags mFlags;
        private object mTarget; // A Vector3 or an object

        /// <summary>
        /// Starts at 1, and incRepeat raises it when MessageLog merges a matching Condensable
        /// message into this one.
        /// </summary>
        private int mRepeat = 1;
        /// <summary>
        /// Counts down in update. Reaching DismissTime sends the panel off screen, and reaching
        /// zero makes isTimeUp true.
        /// </summary>
        private float mTimeLeft;
        /// <summary>
        /// Counts up from construction and drives the sound delay, the blink and the one-second
        /// flash.
        /// </summary>
        private float mTimeElapsed;
        private bool mSoundPlayed = false;
        private GuiPanel mPanel;
        private GuiLabel mDescriptionLabel;
        private GuiImage mOverlay;
        private GuiModifier mOverlayModifier;

        private const float PanelWidth = 320;
        private const float PanelHeight = 64;
        /// <summary>
        /// The panel is shifted left by labelWidth times this factor to hide it. It starts there
        /// and returns there when dismissed.
        /// </summary>
        private const float OutOfScreenFactor = 2.5f;
        private const float SoundDelay = 0.25f;
        private const float DismissTime = 0.5f;
        /// <summary>
        /// Lifetime in seconds for messages without the Important, Warning or Hint flags.
        /// </summary>
        private const float MessageTime = 20; // sec
        private const float MessageTimeImportant = 120; // sec

        /// <summary>Create a Message.</summary>
        /// <param name="text">The Message text, which will be shown on the message panel in the HUD, and in the Message Log</param>
        /// <param name="condensedText">The condensed message text. Used for messages that can be condensed.</param>
        /// <param name="actionIcon">The Texture showing the action or action type, to the left of the text</param>
        /// <param name="targetIcon">The Texture showing the target of the action, to the right of the text</param>
        /// <param name="target">When clicking on the message panel, the optional target.
        /// It can be either a string, a Vector3 or a GameObject. Vector3 focuses the camera, and GameObject also selects it.
        /// You can then perform various commands like follow, inspect...</param>
        /// <param name="flags">Usually None or Important. Important makes the message panel blink a lot,
        /// and also extends the message lifetime from MessageTime to MessageTimeImportant
        /// If the message has the Condensable flags, that means it can repeat itself,
        /// in this case the Message Log will show "(text) x repeat", rather than showing twice "(text)"
        /// </param>
        public Message(string text, string condensedText, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            this.mText = text;
            this.mCondensedText = condensedText;
            this.mFlags = flags;
            this.mTargetIcon = targetIcon;
            this.mActionIcon = actionIcon;
            this.mTarget = target;

            // Warning sets the 120-second lifetime here, but update blinks only Important and
            // Hint.
            if (hasAnyFlag(MessageFlags.Important | MessageFlags.Warning | MessageFlags.Hint))
            {
                // Take longer time for important messages
                this.mTimeLeft = MessageTimeImportant;
            }
            else
            {
                this.mTimeLeft = MessageTime;
            }
        }

        public void init()
        {
            createPanel();
        }

        public void destroy()
        {
            GuiManager.Instance.removePanel(this.mPanel);
        }

        public string getText()
        {
            return this.mText;
        }

        public string getCondensedText()
        {
            return this.mCondensedText;
        }

        public string getDescription()
        {
            if (this.mRepeat == 1)
            {
                return this.mText;
            }
            else
            {
                // For example, with mRepeat 3 and condensed text "Hunt done", this returns "Hunt
                // done x3".
                return this.mCondensedText + " x" + this.mRepeat;
            }
        }

        /// <summary>
        /// Requires init() to have run, since it uses mPanel and mOverlayModifier. messageIndex is
        /// the slot the panel should move toward, with 0 nearest the first slot.
        /// </summary>
        public void update(float timeStep, int messageIndex)
        {
            this.mTimeLeft -= timeStep;
            this.mTimeElapsed += timeStep;

            updatePosition(timeStep, messageIndex);

            // The sound plays once, on the first frame after 0.25 s have elapsed.
            if (!this.mSoundPlayed && this.mTimeElapsed > SoundDelay)
            {
                SfxPlayer.Instance.play2D(getSound(this.mFlags));
                this.mSoundPlayed = true;
            }

            if (hasAnyFlag(MessageFlags.Important | MessageFlags.Hint))
            {
                // The cosine keeps alpha between 0 and 1, with a period of 2π/5 ≈ 1.26 s. The
                // overlay therefore blinks for the whole lifetime.
                float alpha = Mathf.Cos(this.mTimeElapsed * 5) * 0.5f + 0.5f;
                this.mOverlayModifier.setColor(new Color(alpha, alpha, alpha, alpha));
            }
            else
            {
                // Each call overwrites the overlay colour if its flag is set, so with several
                // flags the last matching call wins.
                doFlash(MessageFlags.Era, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Warning, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Negative, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Knowledge, GuiSettings.Instance.MessageTextColor);
            }
        }

        private void doFlash(MessageFlags flags, Color color)
        {
            if ((this.mFlags & flags) != MessageFlags.None)
            {
                // The flash is a single triangle pulse. At 0 s elapsed alpha is 1−0.5·2 = 0, at
                // 0.5 s it is 1, and from 1 s on it stays clamped at 0.
                float alpha = Mathf.Clamp01(1 - System.Math.Abs(0.5f - this.mTimeElapsed) * 2);
                this.mOverlayModifier.setColor(color * new Color(alpha, alpha, alpha, alpha));
            }
        }

        public bool isTimeUp()
        {
            return this.mTimeLeft <= 0;
        }

        public Texture2D getActionIcon()
        {
            return this.mActionIcon;
        }

        public Texture2D getTargetIcon()
        {
            return this.mTargetIcon;
        }

        public float getTimeLeft()
        {
            return this.mTimeLeft;
        }

        /// <summary>
        /// Requires init(), because the label built in createPanel is updated right away so the
        /// visible text shows the new "x" count.
        /// </summary>
        public void incRepeat()
        {
            this.mRepeat++;

            this.mDescriptionLabel.setText(getDescription());
        }

        public int getRepeat()
        {
            return this.mRepeat;
        }

        public object getTarget()
        {
            return this.mTarget;
        }

        public void dismiss()
        {
            // Shortens the remaining life to at most 0.5 s and never lengthens it. For example, 15
            // becomes 0.5 and 0.3 stays 0.3. isDismissed becomes true at once, and the panel
            // slides out before isTimeUp.
            this.mTimeLeft = Mathf.Min(DismissTime, this.mTimeLeft);
        }

        public bool hasAnyFlag(MessageFlags flags)
        {
            return ((this.mFlags & flags) != MessageFlags.None);
        }

        public void setPanel(GuiPanel panel)
        {
            this.mPanel = panel;
        }

        public GuiPanel getPanel()
        {
            return this.mPanel;
        }

        /// <summary>
        /// The checks run in priority order, so a message with both Negative and Hint plays
        /// MessageNegative. Important and Era share the MessageImportant sound.
        /// </summary>
        private SfxDefinition getSound(MessageFlags flags)
        {
            AudioListGameUi audio = AudioListGameUi.Instance;

            if ((flags & MessageFlags.Important) != MessageFlags.None)
            {
                return audio.MessageImportant;
            }
            else if ((flags & MessageFlags.Era) != MessageFlags.None)
            {
                return audio.MessageImportant;
            }
            else if ((flags & MessageFlags.Negative) != MessageFlags.None)
            {
                return audio.MessageNegative;
            }
            else if ((flags & MessageFlags.Hint) != MessageFlags.None)
            {
                return audio.MessageHint;
            }
            else if ((flags & MessageFlags.Warning) != MessageFlags.None)
            {
                return audio.MessageWarning;
            }
            else if ((flags & MessageFlags.Knowledge) != MessageFlags.None)
            {
                return audio.MessageKnowledge;
            }
            return audio.MessageNormal;
        }

        /// <summary>Create a GuiElement panel to show the message</summary>
        private void createPanel()
        {
            Color32 greenColor = GuiSettings.Instance.MessageIconColor;
            Color32 whiteColor = GuiSettings.Instance.MessageTextColor;

            GuiFrameLayout mainLayout = new GuiFrameLayout(GuiFlags.None);
            mainLayout.setMargin(0);

            float margin = getMargin();

            // Panel hierarchy
            GuiGridLayout layout = new GuiGridLayout(3, GuiFlags.CenterVertically);
            layout.setMargin(margin);
            float size = GuiConstants.getAdjustedSize(40);

            // The action icon is drawn in its own colours only when there is no target icon and
            // ColoredTexture is set. Otherwise it is tinted with MessageIconColor.
            if (this.mTargetIcon == null && hasAnyFlag(MessageFlags.ColoredTexture))
            {
                layout.add(new GuiImage(this.mActionIcon, size));
            }
            else
            {
                layout.add(new GuiModifier(new GuiImage(this.mActionIcon, size), greenColor));
            }

            float labelWidth = getLabelWidth();
            string description = getDescription();
            this.mDescriptionLabel = new GuiLabel(description, GuiElementSize.VerySmall, GuiFlags.None, float.MaxValue);
            this.mDescriptionLabel.setSize(labelWidth, size);
            this.mDescriptionLabel.setTextColor(whiteColor);
            this.mDescriptionLabel.setAlignment(TextAnchor.MiddleLeft);
            this.mDescriptionLabel.setTextClipping(TextClipping.Overflow);
            layout.add(this.mDescriptionLabel);

            if (this.mTargetIcon != null)
            {
                if (hasAnyFlag(MessageFlags.ColoredTexture))
                {
                    layout.add(new GuiImage(this.mTargetIcon, size));
                }
                else
                {
                    layout.add(new GuiModifier(new GuiImage(this.mTargetIcon, size), greenColor));
                }
            }
            else
            {
                layout.add(new GuiSpacing(size));
            }

            // The button covers the whole 320×64 panel. A left click runs onTargetClick and a
            // right click runs onRightClick.
            GuiButton targetLayout = new GuiButton(null, StringList.get("tooltip_message"), GuiElementSize.Large, onTargetClick);
            targetLayout.setRightClickCallback(onRightClick);
            targetLayout.setSize(GuiConstants.getAdjustedSize(320), GuiConstants.getAdjustedSize(64));
            targetLayout.setBackground(GlobalResources.getUiImage(UiImage.MessageBackground));
            targetLayout.setHoverBackground(GlobalResources.getUiImage(UiImage.MessageBackgroundActive));
            targetLayout.setActiveBackground(GlobalResources.getUiImage(UiImage.MessageBackgroundHover));

            mainLayout.add(targetLayout);
            mainLayout.add(layout);

            // The overlay matches the button's size and starts fully transparent. It becomes
            // visible only through the blink or flash colours set in update.
            this.mOverlay = new GuiImage(GlobalResources.getUiImage(UiImage.MessageOverlay), targetLayout.getWidth(), targetLayout.getHeight());
            this.mOverlayModifier = new GuiModifier(this.mOverlay);
            this.mOverlayModifier.setColor(new Color(0, 0, 0, 0));
            mainLayout.add(this.mOverlayModifier);

            this.mPanel = GuiManager.Instance.createPanel(mainLayout, "",
                AlignmentFlags.Left | AlignmentFlags.Bottom,
                GuiPanelFlags.NoBackground);

            // Slot 0 is used for the starting height. The x offset starts the panel off screen so
            // that it slides in.
            Vector2 targetPosition = getTargetPosition(0);
            targetPosition.x -= labelWidth * OutOfScreenFactor;   // Start it outside the screen to prevent seeing a single frame before moving
            this.mPanel.setPosition(targetPosition);

        }

        private void onTargetClick()
        {
            // Clicks are ignored while a modal panel is open. Otherwise every click on the message
            // dismisses it after any target action, even when the target is null or matches no
            // branch.
            if (!GuiManager.Instance.anyModalPanels())
            {
                if (this.mTarget is Vector3)
                {
                    Vector3 position = (Vector3)this.mTarget;
                    // A zero vector means the message has no location to focus on.
                    if (position != Constants.Vector3Zero)
                    {
                        GameCamera.CurrentInstance.focus(position);
                    }
                }
                else if (this.mTarget is Milestone)
                {
                    // Milestone camera mode is skipped while primal vision is enabled, but the
                    // message is still dismissed.
                    if (!PrimalVisionManager.CurrentInstance.isEnabled())
                    {
                        GameCamera.CurrentInstance.setCameraModeMilestone(this.mTarget as Milestone);
                    }
                }
                else if (this.mTarget is PhysicalEntity)
                {
                    PhysicalEntity entity = this.mTarget as PhysicalEntity;
                    if (entity != null)
                    {
                        GameCamera.CurrentInstance.focus(entity.getPosition());
                        if (!(entity is Trader))    // Acting on a Trader would immediately start the trade, and we're only reading a message
                        {
                            Selection.CurrentInstance.select(entity);
                        }
                    }
                }
                else if (this.mTarget is Era)
                {
                    GameGuiManager.CurrentInstance.openPanel(GameAction.OpenPanelTechs);
                }
                else if (this.mTarget is TechType)
                {
                    TechType projectType = this.mTarget as TechType;
                    GameGuiManager.CurrentInstance.showHelpPanel(projectType.getId());
                }
                else if (hasAnyFlag(MessageFlags.Warning | MessageFlags.Hint))
                {
                    // warning/hints already contain help keys
                    GameGuiManager.CurrentInstance.showHelpPanel((string)this.mTarget);
                }
                else if (hasAnyFlag(MessageFlags.Warning))
                {
                    // warning/hints already contain help keys
                    GameGuiManager.CurrentInstance.showHelpPanel((string)this.mTarget);
                }

                dismiss();
            }
        }

        private void onRightClick()
        {
            if (!GuiManager.Instance.anyModalPanels())
            {
                dismiss();
            }
        }

        /// <summary>
        /// Moves the panel at most Screen.height units per second horizontally and a quarter of
        /// that vertically, because SoundDelay is 0.25. Each step is capped at the remaining
        /// distance, so it never overshoots. For example, at 1080 px height and a 0.016 s frame,
        /// the step is 17.28 horizontally and 4.32 vertically.
        /// </summary>
        private void updatePosition(float timeStep, int messageIndex)
        {
            Vector2 targetPos = getTargetPosition(messageIndex);
            Vector2 distToTarget = targetPos - this.mPanel.getPosition();
            Vector2 absDist = new Vector2(Mathf.Abs(distToTarget.x), Mathf.Abs(distToTarget.y));

            // Snaps to the target once it is within one unit on both axes, so the panel settles on
            // an exact position.
            if (absDist.x < 1 && absDist.y < 1)
            {
                this.mPanel.setPosition(targetPos);
            }
            else
            {
                Vector2 step = new Vector2(
                    Mathf.Min(timeStep * Screen.height, absDist.x),
                    Mathf.Min(timeStep * Screen.height * SoundDelay, absDist.y)
                );

                Vector2 sign = new Vector2(Mathf.Sign(distToTarget.x), Mathf.Sign(distToTarget.y));

                this.mPanel.setPosition(this.mPanel.getPosition() + Vector2.Scale(step, sign));
            }
        }

        public Vector2 getTargetPosition(int messageIndex)
        {
            // Each slot is one panel height plus half a margin further from Screen.height. For
            // example, with an adjusted height of 64 and a half margin of 4, slot 2 gives y =
            // Screen.height − 68·3 = Screen.height − 204.
            Vector2 pos = new Vector2(
                GuiConstants.getAdjustedSize(8),
                Screen.height - (GuiConstants.getAdjustedSize(PanelHeight) + GuiConstants.getMargin() * 0.5f) * (messageIndex + 1)
            );

            // The off-screen offset starts once dismissal begins, so a dismissed panel slides out
            // over its last half second.
            if (this.mTimeLeft < DismissTime)
            {
                // Move panel outside of the screen if time is elapsing
                pos.x -= getLabelWidth() * OutOfScreenFactor;
            }

            return pos;
        }

        private float getMargin()
        {
            return GuiConstants.getAdjustedSize(12);
        }

        private float getLabelWidth()
        {
            // With unscaled sizes this is 240 − 4·12 = 192. The same width sizes the label and
            // sets the off-screen offset.
            return GuiConstants.getAdjustedSize(240) - getMargin() * 4;
        }

        public bool isDismissed()
        {
            // Becomes true 0.5 s before isTimeUp. MessageLog uses this to stop counting the
            // message toward other panels' slots, so the remaining panels close the gap while it
            // slides out.
            return this.mTimeLeft <= DismissTime;
        }
    }
}
