using UnityEngine;

namespace MeldeMex
{
    /// <summary>Presents a choice of different options through a set of left and right buttons.  
    /// The currently selected option is displayed between the arrows in the centre of the element
    /// </summary>
    public class GuiSelector : GuiControl
    {
        // Fields
        // -----
		private SkinFont			    mSkinFont;			// skin font to use
        private GUIStyle                mButtonStyle;       // style to apply for arrow buttons
        private GUIStyle                mLabelStyle;        // style for the label
        private GUIContent              mLeftContent = new GUIContent();
        private GUIContent              mRightContent = new GUIContent();
        private GUIContent              mMainContent = new GUIContent();
        /// <summary>
        /// The index is not range checked; it must lie within mOptions.
        /// </summary>
        private int                     mSelectedOption = 0;// currently selected option
        private object                  mTag;               // tag to pass to the callback when the selection changes
        private GuiElementSize          mElementSize;       // element size, sets the font and icon size used
        private string[]                mOptions;           // options to choose from
		private Color 					mTextColor = Constants.ColorWhite; // text color for control
		private Color 					mArrowColor = Constants.ColorWhite; // arrow color for control
        private SelectorChangedCallback mCallback;          // callback to use when option is changed

        // Constructor
        // ------
        /// <summary>Constructs the selector with an array of string options, allowing a choice of one of them
        /// </summary>
        public GuiSelector(string[] options, int selectedOption, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None, SelectorChangedCallback callback = null, object tag = null)
        {
            mElementSize    = elementSize;
            mSelectedOption = selectedOption;
            mOptions        = options;
            // The size depends only on the element size, not on the option strings.
            mRect.size      = calculateSize();
            // This constructor leaves the flags at their default.
            mFlags          = flags;
            mCallback       = callback;
            mTag            = tag;
            // A null or empty options array, or an index out of range, throws here.
            mMainContent.text = mOptions[mSelectedOption];
			// The skin font is set after calculateSize, which does not use it.
			mSkinFont		= GuiConstants.getSkinFont(elementSize);
        }

        /// <summary>Constructs the selector with an array of string options, allowing a choice of one of them
        /// </summary>
        public GuiSelector(string[] options, int selectedOption, GuiElementSize elementSize, SelectorChangedCallback callback = null, object tag = null)
        {
            mElementSize    = elementSize;
            mSelectedOption = selectedOption;
            mOptions        = options;
            mRect.size      = calculateSize();
            mCallback       = callback;
            mTag            = tag;
            mMainContent.text = mOptions[mSelectedOption];
			mSkinFont		= GuiConstants.getSkinFont(elementSize);
        }
        
        private Vector2 calculateSize()
        {
            float lIconSize = GuiConstants.getIconSize((GuiElementSize)Mathf.Max((int)mElementSize - 1, 0));
            float lWidth = lIconSize * 6;
            return new Vector2(lWidth, lIconSize);
        }
        
        /// <summary f="render">
        /// render the control
        /// </summary>
        public override void render()
        {
            Vector2 lPosition = mRect.position;
            Vector2 lSize = mRect.size;
            Vector2 lArrowSize = new Vector2(mRect.height, mRect.height);

            // create the styles for rendering controls
            createStyle();

			Vector2 lMainSize = lSize;
			// The label is made one margin taller at the top and bottom, so text can extend beyond
			// the control's height.
			lMainSize.y += GuiConstants.getMargin() * 2;

            Vector2 lMainPos = lPosition;
            lMainPos.y -= GuiConstants.getMargin();

			GUI.Label(new Rect(lMainPos, lMainSize), mMainContent, mLabelStyle);

			Color lOriginalColor = GUI.contentColor;
			GUI.contentColor = mArrowColor;
            
            // draw and check the left arrow button
            if (GUI.Button(new Rect(lPosition, lArrowSize), mLeftContent, mButtonStyle))
            {
                playSound();

                // Adding Length before the modulo keeps the result non-negative, so stepping back
                // from 0 wraps to the last option.
                mSelectedOption = (mSelectedOption - 1 + mOptions.Length) % mOptions.Length;
                if (mCallback != null)
                {
                    mCallback(this, mTag, mSelectedOption);
                }
                mMainContent.text = mOptions[mSelectedOption];
            }
            
            // draw and check the right arrow button
			lPosition.x += lSize.x - lArrowSize.x;
            if (GUI.Button(new Rect(lPosition, lArrowSize), mRightContent, mButtonStyle))
            {
                playSound();
                
                mSelectedOption = (mSelectedOption + 1 + mOptions.Length) % mOptions.Length;
                if (mCallback != null)
                {
                    mCallback(this, mTag, mSelectedOption);
                }
                mMainContent.text = mOptions[mSelectedOption];
            }
			// The content color is restored so later controls are not tinted.
			GUI.contentColor = lOriginalColor;
        }
        
        /// <summary>Handles gui events by rendering the control
        /// </summary>
        public override void onEvent()
        {
            // GUI.Button reports clicks only while handling events, so event handling must draw
            // the control.
            render();
        }

        // plays the selection change sound
        private void playSound()
        {
			SfxDefinition2D lSfx = Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Click);
			// A missing click sound is skipped.
			if(lSfx != null)
			{
				Singleton<SfxPlayer>.Instance.play2D(lSfx, AudioFlags.None, 1.0f);
			}
        }
        
        /// <summary>Returns the index of the currently selected option
        /// </summary>
        public int getSelectedOption()
        {
            return mSelectedOption;
        }
        
        /// <summary>Returns the currently selected option string
        /// </summary>
        public string getSelectedOptionString()
        {
            return mOptions[mSelectedOption];
        }

        private void createStyle()
        {
            GuiManager lGuiManager = Singleton<GuiManager>.Instance;
			GuiSkin lSkin = lGuiManager.getSkin();

            // styles for each part of the control
            if (mButtonStyle == null)
            {
                mButtonStyle = new GUIStyle(GUI.skin.button);
                mButtonStyle.fontSize = GuiConstants.getFontSize(mElementSize);
                mButtonStyle.wordWrap = false;
                mButtonStyle.alignment = TextAnchor.MiddleCenter;
                mButtonStyle.fontStyle = FontStyle.Bold;
                mButtonStyle.margin = new RectOffset(0, 0, 0, 0);
                mButtonStyle.padding = new RectOffset(0, 0, 0, 0);

				// skin styles
				lSkin.getFontDefinition(GuiConstants.getSkinFont(mElementSize)).applyToStyle(mButtonStyle);
				// The font definition above is applied before this null check on the skin.
				if (lSkin != null)
				{
					mButtonStyle.normal.background = Texture2D.blackTexture;
					mButtonStyle.hover.background = lSkin.getTexture(SkinTexture.ButtonHover); 
					mButtonStyle.active.background = lSkin.getTexture(SkinTexture.ButtonActive); 
				}

				mButtonStyle.normal.textColor = Color.red;
            }
            
            // label style takes the main skin font
            if (mLabelStyle == null)
            {
                mLabelStyle = new GUIStyle(GUI.skin.label);
                mLabelStyle.fontSize = GuiConstants.getFontSize(mElementSize);
                mLabelStyle.wordWrap = false;
                mLabelStyle.alignment = TextAnchor.MiddleCenter;
				mLabelStyle.normal.textColor = mTextColor;

				// skin styles
				lSkin.getFontDefinition(mSkinFont).applyToStyle(mLabelStyle);
            }

			// The arrow images are fetched again on every render, so skin changes take effect at
			// once.
			mLeftContent.image = lSkin.getTexture(SkinTexture.SelectorLeft);
			mRightContent.image = lSkin.getTexture(SkinTexture.SelectorRight);
        }
        
        /// <summary>Sets a tooltip to display when hovering over the element
        /// </summary>
        public void setTooltip(string tooltip)
        {
            mMainContent.tooltip = tooltip;
            mLeftContent.tooltip = tooltip;
            mRightContent.tooltip = tooltip;
        }
        
        /// <summary>Sets the selector option by it's string
        /// </summary>
        public void setSelectedOptionString(string option)
        {
            // If no option matches, the selection and display are left unchanged; with duplicates,
            // the first match wins.
            for (int i = 0; i < mOptions.Length; i++)
            {
                if (mOptions[i] == option)
                {
                    mSelectedOption = i;
                    mMainContent.text = mOptions[mSelectedOption];
                    break;
                }
            }
        }
         
        /// <summary>Sets the selector option by it's index
        /// </summary>
        public void setSelectedOptionIndex(int i)
        {
            mSelectedOption = i;
            mMainContent.text = mOptions[mSelectedOption];
        }

        /// <summary>Sets the display string for the control.  
        /// If using this function, call setSelectedOptionString or setSelectedOptionIndex to 
        /// change the display (as opposed to the displayString)
        /// </summary>
		public void setDisplayString(string displayString)
        {
            // This is overwritten the next time an arrow is clicked while a callback is set.
            mMainContent.text = displayString;
        }

        /// <summary>Sets the color to render the text
        /// </summary>
        public void setTextColor(Color color)
		{
			// The colors and skin font are read only when the styles are first created.
			mTextColor = color;
		}

        /// <summary>Sets the color to render the arrows
        /// </summary>
        public void setArrowColor(Color color)
		{
			mArrowColor = color;
		}

		/// <summary>Sets the skin font to use
		/// </summary>
		public void setSkinFont(SkinFont skinFont)
		{
			mSkinFont = skinFont;
		}
   }
}
