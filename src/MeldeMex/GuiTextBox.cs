using UnityEngine;

namespace MeldeMex
{ 
    /// <summary>Renders a text box to the screen to allow adding in text input</summary>
    public class GuiTextBox : GuiControl
    {
        // Fields
        // -----
        private bool            mFocus;                 // need to focus on the textbox
        /// <summary>
        /// The box is sized one icon step below this size, but the font uses it unchanged.
        /// </summary>
        private GuiElementSize  mElementSize;           // size for the text
        /// <summary>
        /// The color is read only when the style is first created, so setTextColor must come before
        /// the first render.
        /// </summary>
        private Color           mTextColor;             // color for the text
        private GUIStyle        mStyle;                 // style for the text
        private string          mText;                  // the text string
        /// <summary>
        /// The limit is applied after each edit by cutting the text short.
        /// </summary>
        private int             mMaxCharacters = int.MaxValue; // maximum characters to allow

        // Constructor
        // ------
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiTextBox(string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
        { 
            // The text must not be null, because render reads its length.
            mText = text;
            int lStringSizeFactor = Mathf.Max((int)elementSize - 1, 0);
            float lIconSize = GuiConstants.getIconSize((GuiElementSize)lStringSizeFactor);
            mElementSize = elementSize;
            mRect.width = lIconSize * 6;
            mRect.height = lIconSize;
            mFlags = flags;
        }

        /// <summary>Renders the content of the control
        /// </summary>
        public override void render()
        {
            // A fixed control name is used, so only one focused text box can work at a time.
            createStyle();

			// name the control so that it can be focused
            if (mFocus)
                GUI.SetNextControlName("TextField");
			// render
            mText = GUI.TextField(mRect, mText, mStyle);
			// ensure focus after render
            if (mFocus)
                GUI.FocusControl("TextField");
            
            // check characters
            if (mText.Length > mMaxCharacters)
            {
                // Truncation happens after IMGUI accepts the input, so an overlong string can
                // exist for the rest of this frame's editing.
                mText = mText.Substring(0, mMaxCharacters);
            }

            if (hasAnyFlag(GuiFlags.SimpleCharacters))
            {
                for (int i = 0; i < mText.Length; i++)
                {
                    if (!isSimpleCharacter(mText[i]))
                    {
                        // The index is stepped back so the character that moved into this position
                        // is checked.
                        mText = mText.Remove(i, 1);
                        --i;
                    }
                }
            }
        }
        
        /// <summary>Handles gui events by rendering the control
        /// </summary>
        public override void onEvent()
        {
            render();
        }

        /// <summary>check if a character is a valid character to place in the textbox (if filter is applied)</summary>
        private bool isSimpleCharacter(char c)
        {
            // Only ASCII letters, digits and space are allowed; everything else, including
            // non-Latin letters, is removed.
            if (c >= 'a' && c <= 'z') return true;
            if (c >= 'A' && c <= 'Z') return true;
            if (c >= '0' && c <= '9') return true;
            if (c == ' ') return true;
            return false;
        }
        
        /// <summary>Creates the gui style from the font definition</summary>
        public void createStyle()
        {
			FontDefinition lFontDefinition;
			if (mStyle == null)
			{
				// skin styles
				mStyle = new GUIStyle(GUI.skin.textField);

				// force the style to render the colors we want
				mStyle.normal.textColor = mTextColor;
				mStyle.normal.background = Constants.getBlackTexture();
				mStyle.hover.background = Constants.getBlackTexture();
				mStyle.focused.background = Constants.getBlackTexture();

				int lMargin = Mathf.RoundToInt(GuiConstants.getAdjustedSize(2));
                mStyle.margin = new RectOffset(0, 0, 0, 0);
				// There is no bottom padding, so the text sits lower in the box.
				mStyle.padding = new RectOffset(lMargin, lMargin, lMargin, 0);
                mStyle.border = new RectOffset (0, 0, 0, 0);
                
                mStyle.fontSize = GuiConstants.getFontSize(mElementSize);
                lFontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(GuiConstants.getSkinFont(mElementSize));
                lFontDefinition.applyToStyle(mStyle);
			}
        }
        
        /// <summary>Change the text color</summary>
        public void setTextColor(Color color)
        {
            mTextColor = color;
        }
        
        /// <summary>Set maximum number of characters</summary>
        public void setMaxCharacters(int maxCharacters)
        { 
            mMaxCharacters = maxCharacters; 
        }

        /// <summary>Get text from the control</summary>
        public string getText()
        {
            return mText;
        }
        
        /// <summary>Focus on the text box control</summary>
        public void focus()
        {
            // Focus is requested on every render from now on, and it is never released.
            mFocus = true;
        }
    }
}
