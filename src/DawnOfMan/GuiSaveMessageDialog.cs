/*
 * Builds two modal dialogs on the GuiGameDialog base. One shows a message with a single OK button;
 * the other asks for a name in a text box with Cancel and OK buttons. Each constructor builds a
 * one-column grid: a content group with a mosaic background, then its buttons. It passes the grid
 * to GuiManager, which creates a modal panel stored in mPanel. The message dialog calls realPause
 * when built and unpause in its close override. The name dialog closes itself and then runs the
 * stored yes or no callback, giving the yes callback the text box contents.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiMessageDialog : GuiGameDialog
    {
        public GuiMessageDialog(string title, string text, SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null)
        {
            GuiLayout grid = new GuiGridLayout(1, GuiFlags.None);
            grid.setOuterMargin(GuiConstants.getMargin() * 2.0f);
            grid.setInnerMargin(GuiConstants.getMargin());
            //---labelBg
            float bgHeight = Screen.height * 0.2f;

            // Trailing whitespace is trimmed before markup replacement. The label wraps, and its
            // last size argument scales with screen height.
            GuiLabel label = new GuiLabel(StringReplacer.replace(text.TrimEnd(), ReplacementFlags.Markup),
                GuiElementSize.Small, GuiFlags.Wrap | GuiFlags.CenterHeight, Screen.height * 0.425f);
            label.setTextColor(GuiSettings.Instance.TextColor);
            // The label is at least 20% of screen height tall, so a short message still fills the
            // box. On a 1080-pixel screen the minimum is 216.
            if (label.getHeight() < bgHeight)
                label.setHeight(bgHeight);
            
            GuiLayout group = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
            group.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            group.add(label);
            grid.add(group);

            GuiButton okButton = GuiUtil.createMenuButton(StringList.get("ok"), onOk, GuiFlags.CenterHorizontally);
            okButton.setEnterSound(enterSound);
            okButton.setExitSound(exitSound);
            grid.add(okButton);

            // The message sound plays once, when the dialog is built, not when OK is pressed.
            Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.MessageDialog, AudioFlags.None);

            mPanel = Singleton<GuiManager>.Instance.createPanel(grid, title, AlignmentFlags.None,
                GuiPanelFlags.Modal);
            mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
            mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

            // This pause is undone only by the close override below.
            TransientSingleton<TimeManager>.CurrentInstance.realPause();
        }

        //---callbacks
        private void onOk()
        {
            // close runs first, so time is unpaused before the game GUI refresh is requested.
            close();
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
        }

        //---public
        public override void close()
        {
            // The base close runs first, then time resumes. Any path that closes through this
            // method unpauses.
            base.close();
            TransientSingleton<TimeManager>.CurrentInstance.unpause();
        }
    }



    public class GuiSaveNameDialog : GuiGameDialog
    {
        private GuiTextBox mTextBox;
        private VoidParameterCallback mYesCallback;
        private VoidCallback mNoCallback;

        public GuiSaveNameDialog(string text, VoidParameterCallback yesCallback, VoidCallback noCallback = null, 
            SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null)
        {
            GuiLayout grid = new GuiGridLayout(1, GuiFlags.None);
            grid.setOuterMargin(GuiConstants.getMargin() * 2.0f);
            grid.setInnerMargin(GuiConstants.getMargin());
            
            mTextBox = new GuiTextBox(text, GuiElementSize.Medium, GuiFlags.InnerEdge | GuiFlags.CenterHorizontally | GuiFlags.CenterHeight);
            // The box is ten times as wide as it is tall and accepts at most 20 characters.
            mTextBox.setWidth(mTextBox.getHeight() * 10);
            mTextBox.setTextColor(GuiSettings.Instance.TextColor);
            mTextBox.setMaxCharacters(20);
            // Focus goes to the box so typing reaches it at once.
            mTextBox.focus();
            
            GuiLayout group = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
            group.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            group.add(mTextBox);
            grid.add(group);

            // A two-column row with no outer margin. The add order puts Cancel in the first column
            // and OK in the second.
            GuiLayout buttons = new GuiGridLayout(2, GuiFlags.None);
            buttons.setOuterMargin(0.0f);
            buttons.setInnerMargin(GuiConstants.getMargin());

            GuiButton noButton = GuiUtil.createMenuButton(StringList.get("cancel"), onNo, GuiFlags.None);
            noButton.setEnterSound(enterSound);
            noButton.setExitSound(exitSound);
            buttons.add(noButton);

            GuiButton yesButton = GuiUtil.createMenuButton(StringList.get("ok"), onYes, GuiFlags.None);
            yesButton.setEnterSound(enterSound);
            yesButton.setExitSound(exitSound);
            buttons.add(yesButton);

            grid.add(buttons);

            mPanel = Singleton<GuiManager>.Instance.createPanel(grid, StringList.get("save_name_title"), AlignmentFlags.None,
                GuiPanelFlags.Modal);
            mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
            mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

            // Either callback may be null; onYes and onNo check before calling.
            mYesCallback = yesCallback;
            mNoCallback = noCallback;
        }

        //---callbacks
        private void onYes()
        {
            // The dialog closes before the callback runs. The typed text is still read from
            // mTextBox, which the field keeps.
            close();
            if (mYesCallback != null)
                mYesCallback(mTextBox.getText());
        }

        private void onNo()
        {
            close();
            // Cancel with no callback only closes the dialog.
            if (mNoCallback != null)
                mNoCallback();
        }
    }
}
