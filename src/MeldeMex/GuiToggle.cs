/*
 * A checkbox built on an immediate-mode button: it shows the skin's checkbox image while its value
 * is true and no image otherwise. Each click flips the value, calls the optional callback with the
 * stored tag and the new value, and plays the skin's click sound. Repaint and input events run the
 * same code, since GUI.Button both draws and reports clicks.
 */
using UnityEngine;

namespace MeldeMex
{
    public class GuiToggle : GuiControl
    {
        private GUIContent mContent = new GUIContent();

        private Texture2D mActiveTexture;
        private GUIStyle mGuiStyle;

        private bool mValue = false;
        /// <summary>
        /// Passed back unchanged to the callback, so one handler can serve several toggles.
        /// </summary>
        private object mTag;

        private GuiElementSize mElementSize;
        private ToggleCallback mCallback;

        public GuiToggle(GuiElementSize size, ToggleCallback callback = null, object tag = null)
        {
            mElementSize = size;
            mRect.size = calculateSize();

            mCallback = callback;
            mTag = tag;

            // The checkbox texture is read once here, so a skin must already be loaded.
            mActiveTexture = Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.Checkbox);
        }

        public GuiToggle(GuiElementSize size, string tooltip, ToggleCallback callback = null, object tag = null)
        {
            mElementSize = size;
            mRect.size = calculateSize();

            mCallback = callback;
            mTag = tag;

            mContent.tooltip = tooltip;

            mActiveTexture = Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.Checkbox);
        }

        private Vector2 calculateSize()
        {
            // Uses the icon size one step below the requested size, floored at the first entry;
            // e.g. a size with value 2 uses IconSizes[1] = 32, which is 32 pixels at 1080 tall.
            int relativeSize = Mathf.Max((int)mElementSize - 1, 0);
            float size = GuiConstants.getIconSize((GuiElementSize)relativeSize);
            return new Vector2(size, size);
        }

        public override void render()
        {
            createStyle();

            // The image is chosen from the current value on every call, so setValue shows on the
            // next repaint.
            mContent.image = mValue ? mActiveTexture : null;

            if (GUI.Button(mRect, mContent, mGuiStyle))
            {
                // The value flips before the callback runs, so the callback receives the new
                // state.
                mValue = !mValue;

                if (mCallback != null)
                {
                    mCallback(mTag, mValue);
                }

                SfxDefinition2D clickSound = Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Click);
                Singleton<SfxPlayer>.Instance.play2D(clickSound, AudioFlags.None);
            }
        }

        public override void onEvent()
        {
            // Clicks are detected by the GUI.Button call inside render.
            render();
        }

        private void createStyle()
        {
            // Only create styles once
            if (mGuiStyle == null)
            {
                GuiManager guiManager = Singleton<GuiManager>.Instance;
                mGuiStyle = new GUIStyle(GUI.skin.button);
                GuiSkin guiSkin = guiManager.getSkin();

                if (guiSkin != null)
                {
                    // Without a skin, the style keeps the default button look and padding.
                    mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
                    mGuiStyle.normal.background = guiSkin.getTexture(SkinTexture.Button);
                    mGuiStyle.hover.background = guiSkin.getTexture(SkinTexture.ButtonHover);
                    mGuiStyle.active.background = guiSkin.getTexture(SkinTexture.ButtonActive);
                }
            }
        }

        public void setValue(bool value)
        {
            // Does not call the callback or play a sound.
            mValue = value;
        }
    }
}
