/*
 * Shows text, an image or both as a single label, with the text and tooltip either fixed or pulled
 * from callbacks on every update. Each constructor sets the flags, alignment, content and font,
 * then calls calculateSize, so the size is measured from the text known at that moment. Later text
 * changes from the callbacks or setText do not resize the label; only setFontSize, setSkinFont,
 * setPadding and setWidthRatio trigger a new calculateSize. The GUIStyle is built lazily on the
 * first render and never rebuilt, so style setters only take effect if called before that first
 * render.
 */
using UnityEngine;
using System;

namespace MeldeMex
{ 
    /// <summary>Renders a label to the screen to display text</summary>
    public class GuiLabel : GuiControl
    {
        // Fields
        // -----
        private int 		    mFontSize;    		    // font size to use
		/// <summary>
		/// Every constructor overwrites this from the element size before calculateSize reads it.
		/// </summary>
		private SkinFont		mSkinFont = SkinFont.Count;	// skin font

        private TextAnchor 	    mAlignment;			    // alignment of text mode

        private GUIStyle        mStyle;                 // to render the control

        private GUIContent      mContent = new GUIContent();
        /// <summary>
        /// When set, update replaces the content text with this callback's result each update.
        /// </summary>
        private StringCallback  mStringCallback;
        /// <summary>
        /// When set, update replaces the tooltip each update, which also overrides any value given
        /// to setTooltip.
        /// </summary>
        private StringCallback  mTooltipCallback;
        private bool            mWordWrap = true;
		private float			mPadding = 0;
        private Texture2D       mImageBackground;
        private TextClipping    mTextClipping = TextClipping.Clip;
        private GuiElementSize  mElementSize;
        private Color           mTextColor = Constants.ColorWhite;
        /// <summary>
        /// Multiplier on the thumb size for the width of a label with text and no auto-size flag;
        /// for example, a 32 pixel thumb gives 192 pixels.
        /// </summary>
        private float           mWidthRatio = 6;
        /// <summary>
        /// Wrapping width for AutoHeight. Only the text-only constructor sets it, with a default of
        /// float.MaxValue; the other constructors leave it at zero.
        /// </summary>
        private float           mFixedWidth;

        // Constructor
        // ------
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiLabel(Texture2D image, string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
        {
            mFlags			= flags;
			mAlignment		= TextAnchor.MiddleLeft;

            mContent.image  = image;
            mContent.text   = text;
            mElementSize    = elementSize;
            mFontSize       = GuiConstants.getFontSize(elementSize);
			mSkinFont		= GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        // Constructor
        // ------
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiLabel(Texture2D image, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
        {
            mFlags			= flags;
            mAlignment		= TextAnchor.MiddleLeft;

            mContent.text 	= null;
            mContent.image  = image;
            mElementSize    = elementSize;
            mFontSize       = GuiConstants.getFontSize(elementSize);
            mSkinFont       = GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiLabel(string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None, float fixedWidth = float.MaxValue)
        {
            mFlags			= flags;
			mAlignment		= TextAnchor.UpperLeft;
			mContent.text 	= text;
            mElementSize    = elementSize;
            mFixedWidth     = fixedWidth;
            mFontSize       = GuiConstants.getFontSize(elementSize);
			mSkinFont		= GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        /// <summary>Constructs the element as a pointer to a string callback</summary>
        public GuiLabel(StringCallback stringCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
        {
            mFlags          = flags;
            mAlignment      = TextAnchor.UpperLeft;
            mStringCallback = stringCallback;
            if (stringCallback != null)
            {
                // Reads the callback once here so calculateSize can measure real text.
                mContent.text   = stringCallback();
            }
            mElementSize    = elementSize;
            mFontSize       = GuiConstants.getFontSize(elementSize);
            mSkinFont       = GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiLabel(Texture2D image, StringCallback stringCallback, string tooltip, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
        {
            mFlags			= flags;
            mAlignment		= TextAnchor.MiddleLeft;
            mStringCallback = stringCallback;
            mContent.image  = image;
            if (stringCallback != null)
            {
                mContent.text   = stringCallback();
            }
            // The tooltip stays fixed in this overload, because no tooltip callback is stored.
            mContent.tooltip = tooltip;
            mElementSize    = elementSize;
            mFontSize       = GuiConstants.getFontSize(elementSize);
            mSkinFont       = GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        /// <summary>Constructs the element using a font size, alignment, and the default font</summary>
        public GuiLabel(Texture2D image, StringCallback stringCallback, StringCallback tooltipCallback, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
        {
            mFlags			= flags;
            mAlignment		= TextAnchor.MiddleLeft;
            mContent.image  = image;
            if (stringCallback != null)
            {
                mContent.text   = stringCallback();
            }
            mStringCallback = stringCallback;
            // The tooltip is not read here, so it stays empty until the first update.
            mTooltipCallback = tooltipCallback;
            mElementSize    = elementSize;
            mFontSize       = GuiConstants.getFontSize(elementSize);
            mSkinFont       = GuiConstants.getSkinFont(elementSize);
            calculateSize();
        }
        
        public override void render()
        {
            // Builds the style only on the first call, so a label first appears after a render
            // pass, never at construction.
            createStyle();
            GUI.Label(mRect, mContent, mStyle);
        }
      
        public override void update(float timeStep)
        {
            if (mStringCallback != null)
            {
                mContent.text = mStringCallback();
            }
            
            if (mTooltipCallback != null)
            {
                mContent.tooltip = mTooltipCallback();
            }
        }

        private void calculateSize()
        {
			FontDefinition lFontDef = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(mSkinFont);
            // Uses the next smaller GuiElementSize value for the thumb, clamped so the smallest
            // size maps to itself.
            int lStringSizeFactor = Math.Max((int)mElementSize - 1, 0);
            float lImageThumbSize = GuiConstants.getIconSize((GuiElementSize)lStringSizeFactor);
            Vector2 lElementSize = Constants.Vector2Zero;
            if (hasAnyFlag(GuiFlags.AutoSize))
            {
                // AutoSize is checked first and wins if AutoHeight is also set. The text is
                // measured without wrapping, and an image adds the thumb width plus half a margin,
                // for example 100 + 32 + margin/2. The height becomes at least the thumb height.
                lElementSize = Util.getTextSize(mContent.text, lFontDef.Font, mFontSize, lFontDef.FontStyle, float.MaxValue);
                if (mContent.image != null)
                {
                    lElementSize.x += lImageThumbSize + GuiConstants.getMargin() * 0.5f;
                    lElementSize.y = Mathf.Max(lImageThumbSize, lElementSize.y);
                }
            }
            else if (hasAnyFlag(GuiFlags.AutoHeight))
            {
                // Wraps at mFixedWidth so only the height follows the text. The width is forced to
                // mFixedWidth even when the measured text is narrower.
                lElementSize = Util.getTextSize(mContent.text, lFontDef.Font, mFontSize, lFontDef.FontStyle, mFixedWidth);
                lElementSize.x = mFixedWidth;
                if (mContent.image != null)
                {
                    lElementSize.y = Mathf.Max(lImageThumbSize, lElementSize.y);
                }
            }
            else
            {
                // Without auto flags the size ignores the font. Null or empty text gives a square
                // thumb-sized box, and any text gives thumb × mWidthRatio by thumb.
                float lWidth = mContent.text != null && mContent.text.Length > 0 ? lImageThumbSize * mWidthRatio : lImageThumbSize;
                lElementSize = new Vector2(lWidth, lImageThumbSize);
            }
            // Padding is applied on both sides, so a padding of 4 adds 8 to each dimension. This
            // matches the RectOffset that createStyle builds from the same value.
            lElementSize += new Vector2(mPadding * 2, mPadding * 2);
            mRect.size = lElementSize;
        }

        /// <summary>Changes the font size to render</summary>
        public void setFontSize(int fontSize)
        {
            mFontSize = fontSize;
            calculateSize();
        }

        public int getFontSize()
        { 
            return mFontSize; 
        }
        
        /// <summary>Changes the skin font set to render</summary>
        public void setSkinFont(SkinFont skinFont)
        {
            mSkinFont = skinFont;
            calculateSize();
        }
        
        /// <summary>Creates the gui style from the font definition</summary>
		private void createStyle()
		{
			// Runs once per label. The skin font definition is applied after these fields, so
			// anything it sets takes precedence over them.
			if (mStyle == null)
			{
				// skin styles
				mStyle = new GUIStyle(GUI.skin.label);
                mStyle.fontSize = mFontSize;
                mStyle.wordWrap = mWordWrap;
                mStyle.margin = new RectOffset(0, 0, 0, 0);
                mStyle.padding = new RectOffset(0, 0, 0, 0);
                mStyle.border = new RectOffset (0, 0, 0, 0);
                mStyle.alignment = mAlignment;
                mStyle.normal.background = mImageBackground;
                mStyle.clipping = mTextClipping;
                mStyle.normal.textColor = mTextColor;
				int lPadding = Mathf.RoundToInt(mPadding);
				// Replaces the zero padding set above with mPadding rounded to whole pixels.
				mStyle.padding = new RectOffset(lPadding, lPadding, lPadding, lPadding);

				// skin styles
				Singleton<GuiManager>.Instance.getSkin().getFontDefinition(mSkinFont).applyToStyle(mStyle);

                if (hasAnyFlag(GuiFlags.Rich))
                {
                    mStyle.richText = true;
                }
			}
		}
        
        /// <summary>Whether to word wrap the text within the label</summary>
        public void setWordWrap(bool wordWrap)
        {
            // Only read by createStyle, so this must be called before the first render.
            mWordWrap = wordWrap;
        }
        
        /// <summary>Sets the text of the label</summary>
        public void setText(string text)
        {
            // The size is not recalculated, so longer text may be clipped or wrapped inside the
            // existing rectangle.
            mContent.text = text;
        }

        public void setTooltip(string tooltip)
        {
            mContent.tooltip = tooltip;
        }
        
        public void setAlignment(TextAnchor alignment)
        {
            // Like the background, clipping and color setters below, this is only copied into the
            // style when createStyle first runs.
            mAlignment = alignment;
        }
        
        public void setImageBackground(Texture2D imageBackground)
        {
            mImageBackground = imageBackground;
        }
        
        public void setPadding(float padding)
        {
            mPadding = padding;
            // The size changes immediately, but the style padding is fixed once it has been built.
            calculateSize();
        }

        public void setWidthRatio(float widthRatio)
        {
            mWidthRatio = widthRatio;
            calculateSize();
        }
        
        public void setTextClipping(TextClipping textClipping)
        {
            mTextClipping = textClipping;
        }

        public void setTextColor(Color color)
        {
            mTextColor = color;
        }

	}
}
