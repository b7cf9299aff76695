/*
 * A window around one main GuiElement. Its size is the element's size plus room for an optional
 * title, and its position comes from alignment flags against the screen edges. Each repaint draws
 * a background from the skin or a custom texture, the title and an optional close button, then
 * places the main element under the title and renders it. Input events go through onEvent, where a
 * close-button click asks GuiManager to remove the panel and plays the cancel sound. Styles are
 * built on the first render or event call, inside Unity's GUI pass.
 */
using UnityEngine;
using UnityEngine.Profiling;

namespace MeldeMex
{
    public class GuiPanel
    {
        private GUIStyle mGuiStyle;
        private GUIStyle mButtonStyle;
        private AlignmentFlags mAlignment;
        /// <summary>
        /// Custom background; when null, drawBackground picks a skin texture by flags and switches
        /// the type to Mosaic.
        /// </summary>
        private Texture2D mBackground;
        /// <summary>
        /// Optional textures drawn centred on the left and right edges, half outside the panel.
        /// </summary>
        private Texture2D mBackgroundDetailLeft;
        private Texture2D mBackgroundDetailRight;
        /// <summary>
        /// Run by GuiManager.removePanel.
        /// </summary>
        private VoidCallback mOnCloseCallback;

        private string        mTitle;
        private Vector2       mPosition;
        private Vector2       mSize;
        /// <summary>
        /// Both stay zero for untitled panels, so content starts at the panel's top edge.
        /// </summary>
        private float         mTitleHeight = 0;
        private float         mTitleMargin = 0;
        
        private GuiElementSize mTitleSize = GuiElementSize.VeryLarge;
        /// <summary>
        /// Passed to the Util mosaic renderers with the panel rectangle and texture.
        /// </summary>
        private float mMosaicRatio = 0.25f;

        private GuiPanelFlags mFlags;

        private Color mTitleColor = Constants.ColorWhite;

        private Color mCloseButtonColor = Constants.ColorWhite;

        private bool mVisible = true;

        /// <summary>
        /// Overwritten with Mosaic on every draw while no custom background is set.
        /// </summary>
        private BackgroundType mBackgroundType = BackgroundType.Simple;
        
        private GuiElement mMainElement;

        public GuiPanel(GuiElement mainElement,
                        string title,
                        AlignmentFlags alignment,
                        GuiPanelFlags flags)
        {
            init(mainElement, title, alignment, flags);
        }

        private void init(GuiElement mainElement, string title, AlignmentFlags alignment, GuiPanelFlags flags)
        {
            mMainElement = mainElement;
            mTitle = title;
            mFlags = flags;            
            mAlignment = alignment;
            
            calculateSize();
        }

        public void calculateSize()
        {
            // The element's size is read once here; if the element resizes later, calculateSize
            // must run again.
            mSize = mMainElement.getSize();

            // Add title margin and title size, if any
            if (mTitle != null && mTitle.Length > 0)
            {
                mTitleHeight = GuiConstants.getFontSize(mTitleSize);
                mTitleMargin = getTitleMargin();
                // E.g. a 300x200 element on a 1080-pixel screen becomes 200 + title font size + 24
                // tall, the 24 being twice the 12-pixel margin.
                mSize.y += mTitleHeight + mTitleMargin;
            }

            // Rounded to whole pixels before the position is derived from it.
            mSize.x = Mathf.Round(mSize.x);
            mSize.y = Mathf.Round(mSize.y);

            calculatePosition();
        }
        
        private void calculatePosition()
        {
            // Default alignment is centered in both axis
            mPosition = new Vector2(Mathf.Round((Screen.width - mSize.x) * 0.5f), Mathf.Round((Screen.height - mSize.y) * 0.5f));

            // Half the standard margin; e.g. 6 at 1080 tall, so a Right-aligned 400-wide panel on
            // a 1920-wide screen sits at x 1514.
            float margin = GuiConstants.getMargin() * 0.5f;

            // Alignment
            if ((mAlignment & AlignmentFlags.Right) != 0)
            {
                mPosition.x = Screen.width - mSize.x - margin;
            }

            if ((mAlignment & AlignmentFlags.Left) != 0)
            {
                mPosition.x = margin;
            }

            if ((mAlignment & AlignmentFlags.Bottom) != 0)
            {
                mPosition.y = Screen.height - mSize.y - margin;
            }

            if ((mAlignment & AlignmentFlags.Top) != 0)
            {
                mPosition.y = margin;
            }
        }

        public void render()
        {
            // A hidden panel draws nothing, including its close button.
            if (mVisible)
            {
                createStyle();

                // NoBackground also hides the title, since the label is drawn inside this branch.
                if (!hasAnyFlag(GuiPanelFlags.NoBackground))
                {
                    Profiler.BeginSample("Panel background");

                    drawBackground();

                    if (mTitle != null)
                    {
                        // The title is inset by the title margin on both axes.
                        GUI.Label(new Rect(mPosition + new Vector2(mTitleMargin, mTitleMargin), mSize), mTitle, mGuiStyle);
                    }

                    Profiler.EndSample();
                }

                if (hasAnyFlag(GuiPanelFlags.CloseButton))
                {
                    // Drawn here only; the click result is read in onEvent, because GUI.Button
                    // reports clicks on input events, not on Repaint.
                    renderCloseButton();
                }

                // Render Content
                Vector2 contentPosition = mPosition;
                // The main element's position is reset on every repaint to just under the title,
                // so positions set on it from outside are overwritten.
                contentPosition.y += mTitleHeight + mTitleMargin;
            
                mMainElement.setPosition(contentPosition);
                mMainElement.render();
            }
        }

        public void onEvent()
        {
            if (mVisible)
            {
                createStyle();

                if (hasAnyFlag(GuiPanelFlags.CloseButton))
                {
                    if (renderCloseButton())
                    {
                        // Removal runs the panel's close callback through GuiManager.removePanel.
                        Singleton<GuiManager>.Instance.removePanel(this);

                        Singleton<SfxPlayer>.Instance.play2D(Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Cancel), AudioFlags.None);
                    }
                }

                // The main element still receives this event after the panel has removed itself.
                mMainElement.onEvent();
            }
        }

        private void drawBackground()
        {
            GuiSkin guiSkin = Singleton<GuiManager>.Instance.getSkin();

            // Without a skin, nothing is drawn, not even a custom background.
            if (guiSkin != null)
            {
                Texture2D backgroundTexture = mBackground;

                if (backgroundTexture == null)
                {
                    // Tooltip takes precedence over SmallTexture when both flags are set.
                    if (hasAnyFlag(GuiPanelFlags.Tooltip))
                    {
                        mBackgroundType = BackgroundType.Mosaic;
                        backgroundTexture = guiSkin.getTexture(SkinTexture.BoxTooltip);
                    }
                    else if (hasAnyFlag(GuiPanelFlags.SmallTexture))
                    {
                        mBackgroundType = BackgroundType.Mosaic;
                        backgroundTexture = guiSkin.getTexture(SkinTexture.BoxPanelSmall);
                    }
                    else
                    {
                        mBackgroundType = BackgroundType.Mosaic;
                        backgroundTexture = guiSkin.getTexture(SkinTexture.BoxPanel);
                    }
                }

                switch (mBackgroundType)
                {
                    case BackgroundType.Simple:
                        {
                            GUI.DrawTexture(new Rect(mPosition, mSize), backgroundTexture);
                            break;
                        }
                    case BackgroundType.Mosaic:
                        {
                            Util.renderMosaicTexture(new Rect(mPosition, mSize), backgroundTexture, mMosaicRatio);
                            break;
                        }
                    case BackgroundType.HorizontalMosaic:
                        {
                            Util.renderHorizontalMosaicTexture(new Rect(mPosition, mSize), backgroundTexture, mMosaicRatio);
                            break;
                        }
                }

                if (mBackgroundDetailLeft != null)
                {
                    Vector2 detailSize = new Vector2(mBackgroundDetailLeft.width, mBackgroundDetailLeft.height);
                    // E.g. panel at (100, 50), 400x300, with a 32x64 detail: the left detail lands
                    // at (84, 168) and the right one at (484, 168).
                    Vector2 detailPos = new Vector2(mPosition.x - (detailSize.x * 0.5f),
                                                    mPosition.y + (mSize.y * 0.5f) - (detailSize.y * 0.5f));

                    GUI.DrawTexture(new Rect(detailPos, detailSize), mBackgroundDetailLeft);
                }

                if (mBackgroundDetailRight != null)
                {
                    Vector2 detailSize = new Vector2(mBackgroundDetailRight.width, mBackgroundDetailRight.height);
                    Vector2 detailPos = new Vector2(mPosition.x + mSize.x - (detailSize.x * 0.5f), 
                                                    mPosition.y + (mSize.y * 0.5f) - (detailSize.y * 0.5f));

                    GUI.DrawTexture(new Rect(detailPos, detailSize), mBackgroundDetailRight);
                }
            }
        }

        public void update(float timeStep)
        {
            if (mVisible)
            {
                // Hidden panels do not update their content.
                mMainElement.update(timeStep);
            }
        }

        private bool renderCloseButton()
        {
            float size = GuiConstants.getIconSize(GuiElementSize.Small);
            float titleMargin = getTitleMargin();
            // Top-right corner, inset by the title margin from the top and right edges, sized as a
            // small icon.
            Rect closeButtonRect = new Rect(mPosition + new Vector2(mSize.x - size - titleMargin, titleMargin), new Vector2(size, size));

            Texture2D closeTexture = Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.CloseWindow);

            // The content colour is saved and restored, so only this button is tinted.
            Color contentColor = GUI.contentColor;
            GUI.contentColor = mCloseButtonColor;

            bool clicked;

            if (closeTexture != null)
            {
                clicked = GUI.Button(closeButtonRect, closeTexture, mButtonStyle);
            }
            else
            {
                // Text fallback when the skin has no close texture.
                clicked = GUI.Button(closeButtonRect, "x", mButtonStyle);
            }

            GUI.contentColor = contentColor;

            return clicked;
        }

        private float getTitleMargin()
        {
            return GuiConstants.getMargin() * 2.0f;
        }

        public void setY(float y)
        {
            // Holds until calculateSize, setSize or setHeight recomputes the position from
            // alignment.
            mPosition.y = y;
        }

        public void setX(float x)
        {
            mPosition.x = x;
        }

        public void setSize(Vector2 size)
        {
            // Unlike calculateSize, no title height is added and no rounding is applied; the
            // position is then re-aligned.
            mSize = size;
            calculatePosition();
        }

        public void setHeight(float height)
        {
            mSize.y = height;
            calculatePosition();
        }

        public void setPosition(Vector2 position)
        {
            mPosition = position;
        }

        private void createStyle()
        {
            // Only create styles once
            if (mGuiStyle == null)
            {
                GuiManager guiManager = Singleton<GuiManager>.Instance;
                // Copies the skin's label style, so edits here do not change other labels.
                mGuiStyle = new GUIStyle(GUI.skin.label);

                // The title font size and colour are fixed the first time this runs, so later
                // setTitleSize or setTitleColor calls do not change the drawn text style.
                mGuiStyle.fontSize = GuiConstants.getFontSize(mTitleSize);
                mGuiStyle.wordWrap = false;
                mGuiStyle.alignment = TextAnchor.UpperLeft;
                mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
                mGuiStyle.margin = new RectOffset(0, 0, 0, 0);
                mGuiStyle.normal.textColor = mTitleColor;
                // Only the font and fontStyle are replaced, so the size set above is kept.
                guiManager.getSkin().getFontDefinition(SkinFont.Title).applyToStyle(mGuiStyle);

                mButtonStyle = new GUIStyle(GUI.skin.button);
                mButtonStyle.margin = new RectOffset(0, 0, 0, 0);
                mButtonStyle.padding = new RectOffset(0, 0, 0, 0);
                mButtonStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Large);

                GuiSkin guiSkin = guiManager.getSkin();

                if (guiSkin != null)
                {
                    mButtonStyle.normal.background = guiSkin.getTexture(SkinTexture.SmallButton);
                    mButtonStyle.hover.background = guiSkin.getTexture(SkinTexture.SmallButtonHover);
                    mButtonStyle.active.background = guiSkin.getTexture(SkinTexture.SmallButtonActive);
                }
            }
        }

        public bool hasAnyFlag(GuiPanelFlags flag)
        {
            return (mFlags & flag) != 0;
        }

        public Vector2 getPosition()
        {
            return mPosition;
        }

        public float getHeight()
        {
            return mSize.y;
        }

        public Vector2 getSize()
        {
            return mSize;
        }

        public void setVisible(bool visible)
        {
            mVisible = visible;
        }

        public bool isVisible()
        {
            return mVisible;
        }

        public void setOnCloseCallback(VoidCallback onCloseCallback)
        {
            mOnCloseCallback = onCloseCallback;
        }

        public void invokeOnCloseCallback()
        {
            if (mOnCloseCallback != null)
            {
                mOnCloseCallback();
            }          
        }

        public bool isInside(Vector2 position)
        {
            // Tested against the panel rectangle in the same GUI coordinates used for drawing,
            // where y grows downward.
            Rect rect = new Rect(mPosition, mSize);
            return rect.Contains(position);
        }

        public void setBackground(Texture2D background)
        {
            mBackground = background;
        }

        public void setMosaicRatio(float mosaicRatio)
        {
            mMosaicRatio = mosaicRatio;
        }

        public void setTitleSize(GuiElementSize size)
        {
            mTitleSize = size;

            // Recomputes the size and position so the new title height is included.
            calculateSize();
        }

        public void setBackgroundType(BackgroundType backgroudnType)
        {
            // Takes effect only together with setBackground; otherwise drawBackground resets it to
            // Mosaic.
            mBackgroundType = backgroudnType;
        }

        public void setBackgroundDetails(Texture2D left, Texture2D right)
        {
            mBackgroundDetailLeft = left;
            mBackgroundDetailRight = right;
        }

        public void setBackgroundDetails(SkinTexture left, SkinTexture right)
        {
            // Both textures are looked up in the current skin, so a skin must be loaded before
            // this call.
            mBackgroundDetailLeft = Singleton<GuiManager>.Instance.getSkin().getTexture(left);
            mBackgroundDetailRight = Singleton<GuiManager>.Instance.getSkin().getTexture(right);
        }

        public void setTitleColor(Color color)
        {
            mTitleColor = color;
        }

        public void setCloseButtonColor(Color color)
        {
            mCloseButtonColor = color;
        }

        public string getTitle()
        {
            return mTitle;
        }
    }
}
