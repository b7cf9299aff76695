using System.Linq;
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// Gui chart
    /// Simple chart showing and auto-updating a series of values
    /// All values must be positive
    /// Includes setting to show numbers (measured in 10s) on an axis
    /// </summary>
    public class GuiChart : GuiControl
    {
		// Constansts
		private const float TickTime = 2.0f;			// refresh time for data from the callback

        // Fields
        // -----
		private float mTickTime = 2.0f;					// current tick time
        /// <summary>
        /// Supplied by the callback; refreshed every TickTime seconds.
        /// </summary>
        private int[] mValues; 							// current values
		private Vector3 mTextSize;						// text size for axis heading
		private GUIStyle mStyle;						// text style for legend
		/// <summary>
		/// A multiple of 10, never less than 10, so the axis labels are whole numbers.
		/// </summary>
		private int mTopValue;							// max value, recalculated per refresh and used to calculate the chart points
        private LineRenderer2D mLineRenderer2D;			// rendering the lines
		private ValuesCallback mValuesCallback;			// values callback
        
        // Constructor
        // -----
        public GuiChart(Vector2 size, ValuesCallback valuesCallback, GuiFlags flags = GuiFlags.None)
        {
            mFlags = flags;
            mRect.size = size;
			mValuesCallback = valuesCallback;

			// The first values are fetched at construction, so the callback must already be usable
			// here.
			mValues = mValuesCallback();
        }

        /// <summary>Renders the content of the control
        /// </summary>
        public override void render()
        {
			// Drawing is done only on Repaint, because Layout and input events would draw the same
			// frame again.
			if (Event.current.type != EventType.Repaint)
				return;

			createStyle();
            setPoints();

            GUI.DrawTexture(mRect, Constants.getBlackTexture());

            // draw horizontal line
            float lLineY = mRect.y + mRect.height * 0.5f;
            // A one pixel line on a 540 pixel tall screen, scaled with the screen height.
            float lLineSize = Screen.height / 540.0f;
       		GUI.color = Color.gray;
            GUI.DrawTexture(new Rect(mRect.x, lLineY, mRect.width, lLineSize), Texture2D.whiteTexture);
       		GUI.color = Color.white;
     
            // render chart
            if (mLineRenderer2D != null)
            {
                mLineRenderer2D.render();
            }

			if (hasAnyFlag(GuiFlags.NumbersOnRight))
			{
				float lTextRight = mRect.x + mRect.width - mTextSize.x - lLineSize;
	            GUI.Label(new Rect(lTextRight, mRect.y, mTextSize.x, mTextSize.y), mTopValue.ToString(), mStyle);
	            GUI.Label(new Rect(lTextRight, lLineY, mTextSize.x, mTextSize.y), (mTopValue / 2).ToString(), mStyle);
			}
			else
            {
	            GUI.Label(new Rect(mRect.x, mRect.y, mTextSize.x, mTextSize.y), mTopValue.ToString(), mStyle);
	            GUI.Label(new Rect(mRect.x, lLineY, mTextSize.x, mTextSize.y), (mTopValue / 2).ToString(), mStyle);
			}
        }

        public override void update(float timeStep)
        {
			// decrement tick time and check if reset
			mTickTime -= timeStep;
			// After the tick expires it is reset to TickTime, so leftover time is not carried
			// over.
			if (mTickTime < 0)
			{
				refresh(); // refresh chart
			}
        }

		public void refresh()
		{
			mTickTime = TickTime;					// reset tick time
			mValues = mValuesCallback();			// recalculate data points
			// The renderer is cleared so the next render rebuilds it from the new values.
			mLineRenderer2D = null;					// flush line renderer
		}
        
        public void setPoints()
        {
			if (mLineRenderer2D == null)
			{
				// At least two values are needed, because the x spacing divides by Length - 1;
				// with fewer, no line is drawn.
				if (mValues != null && mValues.Length >= 2) 
				{
		            // convert points to screen space
		            Vector2[] lPoints = new Vector2[mValues.Length];
					mTopValue = 10;
		            for (int i = 0; i < lPoints.Length; i++)
		            {
						// recalculate top value
						if (mValues[i] > mTopValue)
						{
							// Rounds up to the next multiple of 10 above the value; for example,
							// 37 gives 40 and 40 gives 50.
							mTopValue = 10 + (10 * (mValues[i] / 10));
						}
					}

					// calculate points
		            for (int i = 0; i < lPoints.Length; i++)
		            {
		                // x spans the rect width; y is flipped to bottom-origin screen space, with
		                // a value of 0 at the bottom edge and mTopValue at the top.
		                lPoints[i] = new Vector2(mRect.x + (mRect.width - 1) * (float)i / (float)(lPoints.Length - 1), Screen.height - (mRect.y + mRect.height - mRect.height * ((float)mValues[i] / (float)mTopValue)));
		            }

					mLineRenderer2D = new LineRenderer2D(lPoints, GuiConstants.getAdjustedSize(2), Singleton<GuiManager>.Instance.getSkin().getMaterial(SkinMaterial.ChartLine), LineRenderMode.Lines);
				}
            }
        }

        // creates the text label style
		private void createStyle()
		{
			if (mStyle == null)
			{
                // skin styles
                mStyle = new GUIStyle(GUI.skin.label);
                FontDefinition lFontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Normal);
                lFontDefinition.applyToStyle(mStyle);
				// Charts taller than a tenth of the screen get the Small font size, and shorter
				// ones the Huge.
				mStyle.fontSize = GuiConstants.getFontSize(mRect.size.y > Screen.height * 0.1f ? GuiElementSize.Small : GuiElementSize.Huge);
                mStyle.wordWrap = false;
                mStyle.margin = new RectOffset(0, 0, 0, 0);
                mStyle.padding = new RectOffset(0, 0, 0, 0);
                mStyle.border = new RectOffset (0, 0, 0, 0);
                mStyle.padding = new RectOffset(0, 0, 0, 0);
				mStyle.alignment = hasAnyFlag(GuiFlags.NumbersOnRight) ? TextAnchor.UpperRight : TextAnchor.UpperLeft;

				// skin styles
				Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Normal).applyToStyle(mStyle);
				// Each axis label box is a square of a tenth of the screen height.
				mTextSize = new Vector2(Screen.height * 0.1f, Screen.height * 0.1f);
			}
		}
    }
}
