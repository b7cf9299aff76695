using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Title state representing the UI element where controls can be adjusted.
    /// </summary>
    public class TitleStateControls : TitleState
    {
        private GuiGridLayout mBindingsLayout;
        /// <summary>
        /// Count means no action is currently waiting for a new key.
        /// </summary>
        private GameAction mGameAction = GameAction.Count;
        private bool mPrimary = false;
        private GuiPanel mPressKeyPanel = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TitleStateControls()
        {
        }

        /// <summary>
        /// Initializes the title state.
        /// </summary>
        public override void init()
        {
            GuiLayout layoutOuter = new GuiGridLayout(1);

            float listWidth = Screen.height * 0.3f;
            // Sized for 15 rows of small buttons plus 14 half-margin gaps between them.
            float listHeight = GuiConstants.getTextButtonSize(GuiElementSize.Small) * 15.0f + GuiConstants.getMargin() * 0.5f * 14.0f;
            float buttonWidth = GuiConstants.getTextButtonSize(GuiElementSize.Small) * 5.0f;

            GuiGridLayout layoutTitle = new GuiGridLayout(3);
            layoutTitle.setOuterMargin(0);
            GuiLabel labelAction = createTitlelabel("binding_title_action", TextAnchor.MiddleLeft);
            labelAction.setWidth(listWidth);
            labelAction.setTextColor(GuiSettings.Instance.TextColor);
            layoutTitle.add(labelAction);
            GuiLabel labelControl = createTitlelabel("binding_title_control", TextAnchor.MiddleCenter);
            labelControl.setWidth(buttonWidth);  // same as buttons below
            labelControl.setTextColor(GuiSettings.Instance.TextColor);
            layoutTitle.add(labelControl);
            GuiLabel labelAlternativeControl = createTitlelabel("binding_title_alternative", TextAnchor.MiddleCenter);
            labelAlternativeControl.setWidth(buttonWidth);  // same as buttons below
            labelAlternativeControl.setTextColor(GuiSettings.Instance.TextColor);
            layoutTitle.add(labelAlternativeControl);

            // Four columns per row: action label, primary key, alternate key and a spacer.
            mBindingsLayout = new GuiGridLayout(4);
            mBindingsLayout.setOuterMargin(0.0f);
            // Filled once here and again after each rebind or reset.
            refreshUi();

            GuiGridLayout innerContentLayout = new GuiGridLayout(1);
            innerContentLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            innerContentLayout.setOuterMargin(GuiConstants.getMargin());
            innerContentLayout.add(layoutTitle);
            innerContentLayout.add(new GuiScrollLayout(mBindingsLayout, listHeight));

            GuiButton buttonReset = new GuiButton(GlobalResources.getIcon(Icon.ResetControls), StringList.get("bindings_reset"), GuiElementSize.Small, new VoidCallback(onResetControls), 0.0f, GuiFlags.AlignRight);

            layoutOuter.add(innerContentLayout);
            layoutOuter.add(new GuiModifier(buttonReset, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
            layoutOuter.add(GuiUtil.createBackButton(new VoidCallback(onBack)));

            GuiPanel panelOuter = GuiManager.Instance.createPanel(layoutOuter, StringList.get("controls"), AlignmentFlags.None);
            panelOuter.setTitleSize(GuiElementSize.Huge);
            panelOuter.setTitleColor(GuiSettings.Instance.TextColorTitles);
        }

        /// <summary>
        /// Refreshes the user interface,
        /// </summary>
        private void refreshUi()
        {
            mBindingsLayout.clear();

            // Only the first 33 actions are listed; an action added after these stays hidden
            // unless the count changes.
            for (int i = 0; i < 33; ++i)
            {
                GameAction gameAction = (GameAction)i;
                Binding binding = Settings.Instance.getBinding(gameAction);

                // The label key is built from the enum name converted by camelCaseToLowerCase and
                // prefixed with "game_action_".
                GuiLabel label = new GuiLabel(StringList.get("game_action_" + Util.camelCaseToLowerCase(gameAction.ToString())), GuiElementSize.Medium);
                label.setWidth(Screen.height * 0.3f);
                label.setTextColor(GuiSettings.Instance.TextColorDark);
                mBindingsLayout.add(label);
                mBindingsLayout.add(createBindingButton(getBindingString(binding.getKeyCode()), new VoidParameterCallback(onControlChanged), gameAction));
                mBindingsLayout.add(createBindingButton(getBindingString(binding.getAltKeyCode()), new VoidParameterCallback(onAltControlChanged), gameAction));

                // spacing
                mBindingsLayout.add(new GuiSpacing(1, GuiConstants.getMargin()));
            }
        }

        /// <summary>
        /// Creates a binding button.
        /// </summary>
        /// <param name="str">Text string of the button.</param>
        /// <param name="callback">The button callback.</param>
        /// <param name="gameAction">Game action associated to this button.</param>
        /// <returns>The gui element.</returns>
        private GuiButton createBindingButton(string str, VoidParameterCallback callback, GameAction gameAction)
        {
            // The game action becomes the button tag so the shared callbacks know which binding
            // was clicked.
            GuiButton button = new GuiButton(str, GuiElementSize.Small, callback, gameAction, 0.0f, (GuiFlags)17408);
            button.setTextColor(GuiSettings.Instance.ButtonTextColor);

            return button;
        }

        /// <summary>
        /// Destroys the title state.
        /// </summary>
        public override void destroy()
        {
            GuiManager.Instance.clear();
        }

        /// <summary>
        /// Called every time the OnGui method is called.
        /// </summary>
        public override void onGui()
        {
            // Keys are only captured while the press-key panel is open.
            if (mPressKeyPanel != null)
            {
                Event current = Event.current;
                if (current.type == EventType.KeyDown)
                {
                    KeyCode keyCode = current.keyCode;
                    // An invalid key closes the panel without changing or saving any binding.
                    if (Binding.isValidKey(keyCode))
                    {
                        // close
                        Settings settings = Settings.Instance;
                        if (mPrimary)
                        {
                            settings.setBindingKeyCode(mGameAction, keyCode);
                        }
                        else
                        {
                            settings.setBindingAltKeyCode(mGameAction, keyCode);
                        }

                        // Saved right away so the new binding persists without a separate confirm
                        // step.
                        settings.save();
                    }

                    GuiManager.Instance.removePanel(mPressKeyPanel);
                    mPressKeyPanel = null;
                    // Buttons are rebuilt so they show the new key text.
                    refreshUi();
                }
            }
        }

        /// <summary>
        /// On reset of the controls.
        /// </summary>
        private void onResetControls()
        {
            Settings settings = Settings.Instance;
            settings.resetBindings();
            // Reset defaults are saved at once, like single rebinds.
            settings.save();

            refreshUi();
        }

        /// <summary>
        /// Retrives the string for a binding.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        /// <returns>The string for the binding.</returns>
        private string getBindingString(KeyCode keyCode)
        {
            if (keyCode == KeyCode.None)
            {
                // Unbound keys show an empty button.
                return "";
            }

            return Binding.keyCodeToString(keyCode);
        }

        /// <summary>
        /// Creates a title label.
        /// </summary>
        /// <param name="id">The id of the string.</param>
        /// <param name="textAnchor">The text anchor.</param>
        /// <returns>The GUI element.</returns>
        private GuiLabel createTitlelabel(string id, TextAnchor textAnchor = TextAnchor.MiddleLeft)
        {
            GuiLabel label = new GuiLabel(StringList.get(id), GuiElementSize.Large);
            label.setAlignment(textAnchor);

            return label;
        }

        /// <summary>
        /// Activates the appropriate panel, when the control is hit.
        /// </summary>
        /// <param name="tag">Tag associated to the button pressed.</param>
        private void onControlChanged(object tag)
        {
            // The tag carries the GameAction set in createBindingButton.
            mGameAction = (GameAction)tag;
            mPrimary = true;
            createPressKeyPanel();
        }

        /// <summary>
        /// Activates the appropriate panel, when the alternative control is hit.
        /// </summary>
        /// <param name="tag">Tag associated to the button pressed.</param>
        private void onAltControlChanged(object tag)
        {
            mGameAction = (GameAction)tag;
            mPrimary = false;
            createPressKeyPanel();
        }

        /// <summary>
        /// On back by user.
        /// </summary>
        private void onBack()
        {
            // Back leads to the settings state, not the main title state.
            setState(new TitleStateSettings());
        }

        /// <summary>
        /// Creates the panel where the new key is expected to be entered by the user.
        /// </summary>
        private void createPressKeyPanel()
        {
            GuiLayout layout = new GuiGridLayout(1);
            layout.add(new GuiLabel(StringList.get("binding_press_key"), GuiElementSize.Medium, GuiFlags.AutoSize));

            // The panel is modal, so clicks elsewhere are blocked until a key is pressed.
            mPressKeyPanel = GuiManager.Instance.createPanel(layout, AlignmentFlags.None, GuiPanelFlags.Modal);
        }
    }
}
