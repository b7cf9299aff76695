/*
 * Draws a horizontal or vertical fill bar for a 0..1 value read from a callback. A black label is
 * the background and a skin texture is cropped to the filled fraction. Each constructor stores its
 * callbacks, seeds the value, sizes the rect from the element size and flags, then calls update
 * once so that the tooltip and color exist before the first render. update polls the callbacks
 * every step, can ease the shown value toward the target, and builds the tooltip text. render
 * builds its style lazily and draws.
 */
using UnityEngine;

namespace MeldeMex
{
public class GuiBar : GuiControl
{
	public GuiBar(string name, FloatCallback valueCallback, ColorCallback colorCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
	{		
		mTooltip = name;
		mValueCallback = valueCallback;
		mColorCallback = colorCallback;

		mElementSize = elementSize;
		mFlags = flags;
		
		// Seeding the current value from the callback means a smoothed bar starts at its real
		// level instead of easing up from zero.
		mCurrentValue = mValueCallback();		
		calculateSize();
		update(0.0f);
	}
	
	public GuiBar(StringCallback nameCallback, FloatCallback valueCallback, ColorCallback colorCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
	{	
		mNameCallback = nameCallback;
		mValueCallback = valueCallback;
		mColorCallback = colorCallback;
		
		mElementSize = elementSize;
		mFlags = flags;
		
		mCurrentValue = mValueCallback();	
		calculateSize();
		update(0.0f);		
	}
	
	/// <summary>
	/// This overload takes no color callback, so the bar stays white unless setColor is called.
	/// </summary>
	public GuiBar(StringCallback stringCallback, FloatCallback valueCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
	{	
		mNameCallback = stringCallback;
		mValueCallback = valueCallback;
		mFlags = flags;
		
		mElementSize = elementSize;
		mCurrentValue = mValueCallback();
		
		calculateSize();
		update(0.0f);
	}
	
	private void calculateSize()
	{
		if(!hasAnyFlag(GuiFlags.Vertical))
		{
			// The bar height is half the icon size. With an icon size of 64, the bar is 32 high
			// and 320 wide by default, 192 wide with Narrow, and 512 wide with Wide.
			float height = GuiConstants.getIconSize(mElementSize) * 0.5f;
			
			if(hasAnyFlag(GuiFlags.Narrow))
			{
				mRect.size = new Vector2(height * 6.0f, height);
			}
			else if(hasAnyFlag(GuiFlags.Wide))
			{
				mRect.size = new Vector2(height * 16.0f, height);
			}
			else
			{
				mRect.size = new Vector2(height * 10.0f, height);
			}
		}
		else
		{
			// A vertical bar is the transpose: with an icon size of 64 it is 32 wide and 192 high.
			float width = GuiConstants.getIconSize(mElementSize) * 0.5f;
			mRect.size = new Vector2(width, width * 6.0f);
		}
		
		// The fill is inset by the padding on every side. With padding 2, a 320x32 rect gives a
		// 316x28 fill area.
		mBarOffset = new Vector2(mPadding, mPadding);
		mBarSize = mRect.size - (mBarOffset * 2.0f);
		
		if(hasAnyFlag(GuiFlags.Vertical))
		{
			mBarTexCoords = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		}
		else
		{
			mBarTexCoords = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		}
	}
	
	public override void render()
	{
		createStyle();
		GUI.Label(mRect, mRenderContent, mTextStyle);
	    
		// At zero only the background label is drawn.
		if(mCurrentValue > 0.0f)
		{	        
			Vector2 offset = mRect.position + mBarOffset;
			GUI.color = mColor;
			
			if(hasAnyFlag(GuiFlags.Vertical))
			{
				// The texture height is cut to the value so that the texture is cropped rather
				// than squashed, and the rect is pushed down so the fill grows from the bottom.
				// With a value of 0.25 and a fill height of 188, the fill starts 141 down and is
				// 47 high.
				mBarTexCoords.height = mCurrentValue;
				Rect barRect = new Rect(offset.x, offset.y + ((1.0f - mCurrentValue) * mBarSize.y), mBarSize.x, (mBarSize.y * mCurrentValue));
				GUI.DrawTextureWithTexCoords(barRect, mForegroundTexture, mBarTexCoords);
			}
			else
			{
				// The horizontal fill grows from the left, and its texture width is cropped to the
				// same fraction.
				mBarTexCoords.width = mCurrentValue;
				Rect barRect = new Rect(offset.x, offset.y, (mBarSize.x * mCurrentValue), mBarSize.y);
				GUI.DrawTextureWithTexCoords(barRect, mForegroundTexture, mBarTexCoords);
			}
			
			// Resets the tint so that controls drawn afterwards are not colored by this bar.
			GUI.color = Constants.ColorWhite;
		}
	}
	
	public override void update(float timeStep)
	{		
		if(mNameCallback != null)
		{
			mTooltip = mNameCallback();
		}
		
		// The target is clamped so that callback values outside 0..1 never overdraw the rect.
		float value = Mathf.Clamp01(mValueCallback());
		
		if(hasAnyFlag(GuiFlags.Smooth))
		{
			// Process the smoothing
			float diff = value - mCurrentValue;
			if(Mathf.Abs(diff) > 0.001f)
			{
				// Each step moves the value by at most timeStep toward the target. From 0.2 toward
				// 0.8 with a timeStep of 0.016, it goes to 0.216. Within 0.001 of the target it
				// snaps exactly.
				float step = Mathf.Min(Mathf.Abs(diff), timeStep);
				mCurrentValue = Mathf.Clamp01(mCurrentValue + (Mathf.Sign(diff) * step));
			}
			else
			{
				mCurrentValue = value;
			}
		}
		else
		{
			mCurrentValue = value;
		}
		
		// The tooltip is rebuilt from the stored name every update, so the suffixes below never
		// pile up.
		mRenderContent.tooltip = mTooltip;
		
		if(mMaxPoints > 0)
		{
			// With mMaxPoints 50 and a value of 0.5, this appends " 25/50".
			mRenderContent.tooltip += " " + Mathf.RoundToInt(mCurrentValue * mMaxPoints) + "/" + Mathf.RoundToInt((float)mMaxPoints);
		}
		
		if(hasAnyFlag(GuiFlags.DisplayPercentage))
		{
			mRenderContent.tooltip += " " + Mathf.RoundToInt(mCurrentValue * 100.0f) + "%";
		}
		
		if(mColorCallback != null)
		{
			mColor = mColorCallback();
		}
	}
	
	public void createStyle()
	{
		// The style and textures are built once, on the first render. Flags changed after that do
		// not change the chosen texture.
		if(mTextStyle == null)
		{
			mTextStyle = new GUIStyle(GUI.skin.label);
			mTextStyle.alignment = TextAnchor.MiddleCenter;
			mTextStyle.fontSize = GuiConstants.getFontSize(mElementSize);
			mTextStyle.fontStyle = FontStyle.Bold;		
			
			mTextStyle.normal.background = Constants.getBlackTexture();
	
			// Plain white is the fallback when no skin is set; the bar color then tints it.
			mForegroundTexture = Texture2D.whiteTexture;
			
			GuiSkin skin = GuiManager.Instance.getSkin();
			if(skin != null)
			{
				if(hasAnyFlag(GuiFlags.Vertical))
				{
					mForegroundTexture = skin.getTexture(SkinTexture.BarVertical);
				}
				else if(hasAnyFlag(GuiFlags.Narrow))
				{
					mForegroundTexture = skin.getTexture(SkinTexture.BarHorizontalNarrow);
				}
				else
				{
					mForegroundTexture = skin.getTexture(SkinTexture.BarHorizontal);
				}
			}
		}		
	}
	
	public void setTooltip(string tooltip)
	{
		mTooltip = tooltip;
	}

	public void setMaxPoints(int maxPoints)
	{
		mMaxPoints = maxPoints;
	}

	public void setColor(Color color)
	{
		mColor = color;
	}

	private GUIStyle mTextStyle;
	
	/// <summary>
	/// The padding is rounded to whole pixels so that the fill edges land on pixel boundaries.
	/// </summary>
	private float mPadding = Mathf.RoundToInt(GuiConstants.getAdjustedSize(2.0f));
	private Texture2D mForegroundTexture;
	
	private float mCurrentValue;	
	private Vector2 mBarSize;
	private Vector2 mBarOffset;
	private Rect mBarTexCoords;
	private Color mColor = Constants.ColorWhite;
	/// <summary>
	/// A value of 0 leaves out the points suffix.
	/// </summary>
	private int mMaxPoints = 0;
	
	private string mTooltip;
	private GuiElementSize mElementSize;
	private StringCallback mNameCallback;
	private FloatCallback mValueCallback;
	private ColorCallback mColorCallback;
	private GUIContent mRenderContent = new GUIContent();
}

}
