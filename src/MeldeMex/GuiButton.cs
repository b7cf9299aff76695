/*
 * A clickable GUI button showing text or an icon, drawn with skin textures picked from its flags.
 * A left click fires a plain or tagged callback and a right click fires an optional second one.
 * Constructors size the rect: text buttons are DefaultButtonAspect times wider than tall and icon
 * buttons are square. The GUIStyle is built lazily on the first render or event and kept, so
 * styling setters only work when called before that. render draws and plays hover sounds, and
 * onEvent draws again and sends clicks to doClick.
 */
using System;
using UnityEngine;

namespace MeldeMex
{

public class GuiButton : GuiControl
{	
	/// <summary>
	/// A width above zero replaces the computed width but keeps the height.
	/// </summary>
	public GuiButton(string text, GuiElementSize size, VoidCallback callback, float width = 0.0f, GuiFlags flags = GuiFlags.None)
	{	
		mFlags = flags;	
		mContent.text = text;
		// mContent.image is still unset here, so calculateSize picks the text-button height. A
		// text size of 30 gives a 150x30 button.
		mRect.size = calculateSize(size);	
		mElementSize = size;

		mCallback = callback;

		if (width > 0.0f)
		{
			mRect.width = width;
		}
		
		mSkinFont = GuiConstants.getSkinFont(mElementSize);
		mFontSize = GuiConstants.getFontSize(mElementSize);
	}
	
	public GuiButton(string text, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0, GuiFlags flags = GuiFlags.None)
	{
		mFlags = flags;
		mContent.text = text;		
		mRect.size = calculateSize(size);
		mElementSize = size;
		
		mCallback = callback;
		mTag = tag;
		
		if (width > 0.0f)
		{
			mRect.width = width;
		}
		
		mSkinFont = GuiConstants.getSkinFont(mElementSize);
		mFontSize = GuiConstants.getFontSize(mElementSize);
	}
	
	public GuiButton(Texture2D image, string tooltip, GuiElementSize size, VoidCallback callback, float width = 0f, GuiFlags flags = GuiFlags.None)
	{
		mFlags = flags;
		mContent.tooltip = tooltip;		
		mContent.image = image;

		// Icon buttons are square at the icon size for the element size.
		float buttonSize = GuiConstants.getIconSize(size);
		mRect.size = new Vector2(buttonSize, buttonSize);
		
		mElementSize = size;
		
		mCallback = callback;

		if (width > 0.0f)
		{
			mRect.width = width;
		}
		
		mSkinFont = GuiConstants.getSkinFont(mElementSize);
		mFontSize = GuiConstants.getFontSize(mElementSize);
	}
		
	public GuiButton(Texture2D image, string tooltip, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0f, GuiFlags flags = GuiFlags.None)
	{
		mFlags = flags;
		mContent.tooltip = tooltip;		
		mContent.image = image;
		
		float buttonSize = GuiConstants.getIconSize(size);
		mRect.size = new Vector2(buttonSize, buttonSize);
		
		mElementSize = size;

		mCallback = callback;
		mTag = tag;	
		
		if (width > 0.0f)
		{
			mRect.width = width;
		}
		
		// This overload does not set mSkinFont, so it keeps the field default, SkinFont.Normal.
		mFontSize = GuiConstants.getFontSize(mElementSize);
	}
	
	private void createStyle()
	{
		if(mGuiStyle == null)
		{
			// A sound given through setClickSound before the first draw is kept. Otherwise the
			// skin's Cancel sound is used when the CancelSound flag is set, and its Click sound
			// when it is not.
			if(mClickSound == null)
			{
				mClickSound = GuiManager.Instance.getSkin().getSound(hasAnyFlag(GuiFlags.CancelSound) ? SkinSound.Cancel : SkinSound.Click);
			}
			
			GuiManager manager = GuiManager.Instance;
			GuiSkin skin = manager.getSkin();
			
			mGuiStyle = new GUIStyle(GUI.skin.button);
			// Margins and padding are zeroed so that the content fills the whole rect.
			mGuiStyle.margin = new RectOffset(0, 0, 0, 0);
			mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
			mGuiStyle.normal.textColor = mTextColor;
			mGuiStyle.hover.textColor = mTextHoverColor;
			mGuiStyle.alignment = mTextAlignment;
			mGuiStyle.contentOffset = new Vector2(mTextOffset, 0.0f);
			
			// The skin font and size are applied only when there is text, so icon-only buttons
			// keep the default font.
			bool hasText = mContent.text != null && mContent.text.Length > 0;
			if(hasText)
			{
				mGuiStyle.fontSize = mFontSize;
				skin.getFontDefinition(mSkinFont).applyToStyle(mGuiStyle);
			}			

			mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
			// Text buttons and Wide buttons use the wide textures, and SmallTexture picks the
			// small variants. NoBackground clears only the normal state, so hover and active
			// textures still show.
			if(hasText || hasAnyFlag(GuiFlags.Wide))
			{
				if(hasAnyFlag(GuiFlags.SmallTexture))
				{
					if(hasAnyFlag(GuiFlags.NoBackground))
					{
						mGuiStyle.normal.background = null;
					}
					else
					{
						mGuiStyle.normal.background = skin.getTexture(SkinTexture.SmallWideButton);
					}
					mGuiStyle.hover.background = skin.getTexture(SkinTexture.SmallWideButtonHover);
					mGuiStyle.active.background = skin.getTexture(SkinTexture.SmallWideButtonActive);
				}
				else
				{
					if(hasAnyFlag(GuiFlags.NoBackground))
					{
						mGuiStyle.normal.background = null;
					}
					else
					{
						mGuiStyle.normal.background = skin.getTexture(SkinTexture.WideButton);
					}
					mGuiStyle.hover.background = skin.getTexture(SkinTexture.WideButtonHover);
					mGuiStyle.active.background = skin.getTexture(SkinTexture.WideButtonActive);
				}
			}
			else
			{
				if(hasAnyFlag(GuiFlags.SmallTexture))
				{
					if(hasAnyFlag(GuiFlags.NoBackground))
					{
						mGuiStyle.normal.background = null;
					}
					else
					{
						mGuiStyle.normal.background = skin.getTexture(SkinTexture.SmallButton);
					}

					mGuiStyle.hover.background = skin.getTexture(SkinTexture.SmallButtonHover);
					mGuiStyle.active.background = skin.getTexture(SkinTexture.SmallButtonActive);
				}
				else
				{
					if(hasAnyFlag(GuiFlags.NoBackground))
					{
						mGuiStyle.normal.background = null;
					}
					else
					{
						mGuiStyle.normal.background = skin.getTexture(SkinTexture.Button);
					}

					mGuiStyle.hover.background = skin.getTexture(SkinTexture.ButtonHover);
					mGuiStyle.active.background = skin.getTexture(SkinTexture.ButtonActive);					
				}
			}
			
			// Textures given through the setters override the skin choice, each for its own state.
			if(mBackground != null)
			{
				mGuiStyle.normal.background = mBackground;
			}
			
			if(mHoverBackground != null)
			{
				mGuiStyle.hover.background = mHoverBackground;
			}
			
			if(mActivebackground != null)
			{
				mGuiStyle.active.background = mActivebackground;
			}
			
			if (mContent.text != null)
			{
				// If the text is wider than the rect minus the margin, the font shrinks once to
				// 90% in integer steps, for example 20 to 18. It is not checked again, so long
				// text can still overflow.
				if (mGuiStyle.CalcSize(new GUIContent(mContent.text)).x > mRect.width - GuiConstants.getMargin())
				{
					mGuiStyle.fontSize = (mGuiStyle.fontSize * 9) / 10;
				}
			}
		}
	}
	
	public override void render()
	{
		createStyle();
		// The return value is ignored here because clicks are handled in onEvent; this call only
		// draws.
		GUI.Button(mRect, mContent, mGuiStyle);
		processSound();
	}
	
	public override void onEvent()
	{
		createStyle();
		if(GUI.Button(mRect, mContent, mGuiStyle))
		{		
			doClick();
		}
	}
	
	private void processSound()
	{
		// Hover tracking runs only when an enter or exit sound is set and the GUI is enabled.
		if(mEnterSound != null || mExitSound != null)
		{		
			if(GUI.enabled)
			{
				// Input.mousePosition counts y from the bottom and GUI rects count from the top,
				// so y is flipped. On a 1080-high screen, mouse y 100 becomes 980.
				Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);			
				bool isInside = mRect.Contains(mousePos);	
				// Sounds play only when the pointer crosses the edge, not on every frame it stays
				// inside or outside.
				if(isInside && !mWasInside)
				{				
					if(mEnterSound != null)
					{
						SfxPlayer.Instance.play2D(mEnterSound);
					}
				}
				else if(!isInside && mWasInside)
				{				
					if(mExitSound != null)
					{
						SfxPlayer.Instance.play2D(mExitSound);
					}
				}
				
				mWasInside = isInside;	
			}
		}
	}
	
	private void doClick()
	{
		// Button 0 is the left mouse button and button 1 the right; other mouse buttons do
		// nothing.
		if (Event.current.button == 0)
		{
			if (mClickSound != null)
			{
				SfxPlayer.Instance.play2D(mClickSound);
			}
			
			if (mCallback != null)
			{
				// The callback type is checked directly, so a parameter callback is called even
				// when its tag is null.
				if (mCallback is VoidParameterCallback)
				{
					((VoidParameterCallback)mCallback)(mTag);
				}
				else
				{
					((VoidCallback)mCallback)();
				}
			}
		}
		else if (Event.current.button == 1)
		{
			// A right click plays the click sound only when a right-click callback is set, while a
			// left click plays it whether or not a callback exists.
			if (mRightClickCallback != null)
			{
				if (mClickSound != null)
				{
					SfxPlayer.Instance.play2D(mClickSound);
				}
				
				if (mRightClickCallback is VoidParameterCallback)
				{
					((VoidParameterCallback)mRightClickCallback)(mRightClickTag);
				}
				else
				{
					((VoidCallback)mRightClickCallback)();
				}
			}
		}
	}
	
	/// <summary>
	/// The height comes from mContent.image as it is at call time, and the width is always
	/// DefaultButtonAspect times that height.
	/// </summary>
	private Vector2 calculateSize(GuiElementSize size)
	{
		// Start with height
		float height = GuiConstants.getTextButtonSize(size);
		
		if (mContent.image != null)
		{
			height = GuiConstants.getIconSize(size);
		}
				
		float width = DefaultButtonAspect * height;		
		return new Vector2(width, height);
	}
	
	public void setTooltip(string tooltip)
	{
		mContent.tooltip = tooltip;
	}
	
	/// <summary>
	/// Changing the text after the style exists does not redo the font shrink done in createStyle.
	/// </summary>
	public void setText(string text)
	{
		mContent.text = text;
	}
	
	public void setBackground(Texture2D background)
	{
		mBackground = background;
	}
	
	public void setHoverBackground(Texture2D hoverBackground)
	{
		mHoverBackground = hoverBackground;
	}

	public void setActiveBackground(Texture2D activebackground)
	{
		mActivebackground = activebackground;
	}	

	public void setSkinFont(SkinFont skinFont)
	{
		mSkinFont = skinFont;
	}
	
	public void setRightClickCallback(VoidCallback callback)
	{		
		mRightClickCallback = callback;
	}

	public void setRightClickCallback(VoidParameterCallback callback, object tag)
	{
		mRightClickCallback = callback;
		mRightClickTag = tag;
	}

	public void setClickSound(SfxDefinition2D clickSound)
	{		
		mClickSound = clickSound;
	}

	public void setEnterSound(SfxDefinition2D enterSound)
	{
		mEnterSound = enterSound;
	}

	public void setExitSound(SfxDefinition2D exitSound)
	{
		mExitSound = exitSound;
	}
	
	public void setTextColor(Color textColor)
	{
		mTextColor = textColor;
	}

	public void setTextHoverColor(Color hoverColor)
	{
		mTextHoverColor = hoverColor;
	}
	
	public void setTextAlignment(TextAnchor alignment)
	{
		mTextAlignment = alignment;
	}
	
	public void setTextOffset(float padding)
	{
		mTextOffset = padding;
	}

	public void setFontSize(int fontSize) 
	{
		mFontSize = fontSize;
	}
	
	// Styling
	private int mFontSize;
	private SkinFont mSkinFont = SkinFont.Normal;
	private SfxDefinition2D mClickSound;
	private SfxDefinition2D mEnterSound;
	private SfxDefinition2D mExitSound;
	private Color mTextColor = Constants.ColorWhite;
	private Color mTextHoverColor = Constants.ColorWhite;
	private TextAnchor mTextAlignment = TextAnchor.MiddleCenter;
	private float mTextOffset = 0.0f;

	private GUIStyle mGuiStyle;
	private object mTag;	
	/// <summary>
	/// The callbacks are stored as object so that either delegate type fits; doClick tells them
	/// apart by type.
	/// </summary>
	private object mCallback;
	private object mRightClickTag;
	private object mRightClickCallback;		
	private GUIContent mContent = new GUIContent();
	private GuiElementSize mElementSize;
	
	// Externally set dynamic backgrounds
	private Texture2D mBackground;
	private Texture2D mActivebackground;
	private Texture2D mHoverBackground;

	/// <summary>
	/// Holds the hover state from the previous render so that processSound can detect enter and
	/// exit.
	/// </summary>
	private bool mWasInside = false;

	/// <summary>
	/// The width of a text button is five times its height.
	/// </summary>
	public const float DefaultButtonAspect = 5.0f;
}

}
