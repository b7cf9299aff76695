using UnityEngine;

namespace MeldeMex
{
    /// <summary>Renders an image for use on the screen</summary>
    public class GuiImage : GuiControl
    {
        // Fields
        // -----
        protected Texture2D mImage; // image to be rendered to screen
		/// <summary>
		/// When set, it is drawn behind the main image across the full rect.
		/// </summary>
		protected Texture2D mBackgroundImage;
        private ScaleMode mScaleMode = ScaleMode.StretchToFill; // scale mode to use on the image

        // Constructor
        // ------
        /// <summary>Constructs an image of a certain dimensions
        /// </summary>
        public GuiImage(Texture2D image, float height, GuiFlags flags = GuiFlags.None)
        {
            mImage = image;
            // Width follows the texture's aspect ratio; for example, a 200x100 texture at height
            // 50 gives a width of 100.
            mRect.width = height * image.width / image.height;
            mRect.height = height;
            mFlags = flags;
        }

        /// <summary>Constructs an image of a certain dimensions
        /// </summary>
        public GuiImage(Texture2D image, float width, float height, GuiFlags flags = GuiFlags.None)
        {
            mImage = image;
            mRect.width = width;
            mRect.height = height;
            mFlags = flags;
        }

        /// <summary>Constructs an image of an element size
        /// </summary>
        public GuiImage(Texture2D image, GuiElementSize elementSize)
        {
            mImage = image;
            // Square, sized by the element size; flags are left at their default.
            mRect.width = GuiConstants.getIconSize(elementSize);
            mRect.height = mRect.width;
        }
        
		/// <summary>Constructs an image of an element size
		/// </summary>
		public GuiImage(Texture2D image, Texture2D backgroundImage, GuiElementSize elementSize)
		{
			mImage = image;
			mBackgroundImage = backgroundImage;
			mRect.width = GuiConstants.getIconSize(elementSize);
			mRect.height = mRect.width;
		}
        
        /// <summary>Renders the content of the control
        /// </summary>
        public override void render()
        {
			if (mBackgroundImage != null)
			{	GUI.DrawTexture(mRect, mBackgroundImage); }

			if (mImage != null)
			{
				if (hasAnyFlag(GuiFlags.Mosaic))
				{
					// With the Mosaic flag set, the scale mode is not used.
					Util.renderMosaicTexture(mRect, mImage, 0.0625f);
				}
				else
				{
		            GUI.DrawTexture(mRect, mImage, mScaleMode);
				}
			}
        }

        /// <summary>Gets the image which will be rendered
        /// </summary>
        public Texture2D getTexture()
        {
            return mImage;
        }

        /// <summary>Sets the image scale mode, to control how it will fit inside it's rectangle
        /// </summary>
        public void setScaleMode(ScaleMode scaleMode)
        {
            mScaleMode = scaleMode;
        }
    }
}
