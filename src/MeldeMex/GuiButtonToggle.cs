using UnityEngine;

namespace MeldeMex
{ 
    /// <summary> Gui Button which toggles the value when pressed</summary>
    public class GuiButtonToggle : GuiButton
    {
        // Fields
        // -----
        private ToggleCallback 		mToggleCallback;		// callback function to use when selected
        /// <summary>
        /// The tag is stored unchanged and handed back as the first argument of every toggle
        /// callback.
        /// </summary>
        private object 				mToggleCallbackTag;		// tag which will be passed to the callback function as an argument
        private bool				mValue = false;			// current value of the toggle
        /// <summary>
        /// While frozen, clicks are ignored but the outline still animates and renders when the
        /// value is true.
        /// </summary>
        private bool 				mFrozen = false;		// no interaction if frozen
        private LineRenderer2D 		mLineRenderer2D;		// rendering box around the element when true
        /// <summary>
        /// Four corners in screen space, filled in each render; the line renderer was built over
        /// this same array, so it must be updated in place rather than replaced.
        /// </summary>
        private Vector2[] 			mPoints = new Vector2[4]; // points for rendering region
        
        // Constants
        // -----
        private const float LineWidth 	= 4;				// width in pixels, before adjusting for resolution

        // Constructor
        // ------
        /// <summary>Constructs a button with the specified image
        /// </summary>
        public GuiButtonToggle(Texture2D image, string tooltip, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0, GuiFlags flags = GuiFlags.None) : base(image, tooltip, size, callback, tag, width, flags)
        { 
            // The base constructor receives the plain callback, so this toggle has no toggle
            // callback until setToggleCallback is called.
            init(); 
        }

        /// <summary>Constructs a button with the specified image
        /// </summary>
        public GuiButtonToggle(Texture2D image, string tooltip, GuiElementSize size, ToggleCallback callback, object tag = null, float width = 0, GuiFlags flags = GuiFlags.None) : base(image, tooltip, size, null, null, width, flags)
        { 
            mToggleCallback = callback;
            mToggleCallbackTag = tag;
            init(); 
        }

        /// <summary>
        /// Builds the looping outline renderer over mPoints; line width scales with resolution.
        /// </summary>
        private void init()
        {
            mLineRenderer2D = new LineRenderer2D(mPoints, GuiConstants.getAdjustedSize(LineWidth), Singleton<GuiManager>.Instance.getSkin().getMaterial(SkinMaterial.ToggleLine), LineRenderMode.Loop);
        }

        /// <summary>Renders the content of the control
        /// </summary>
        public override void render()
        {
            // call the default button render
            base.render();

            // if toggled on, draw the rectangle around the button
            if (mValue)
            {
                // IMGUI rects measure y from the top of the screen, while the outline points
                // measure y from the bottom, so every y is flipped against the screen height.
                float lScreenHeight = Screen.height;
                // Inset by half the line width so the stroke stays inside the button; for example,
                // a 100 px wide rect with a 4 px line becomes 96 px wide.
                float lLineWidth = GuiConstants.getAdjustedSize(LineWidth / 2);

                // shrink the drawing rectangle by half the rectangle width
                Rect lRect = mRect;
                lRect.position += new Vector2(lLineWidth, lLineWidth);
                lRect.size -= new Vector2(lLineWidth, lLineWidth) * 2;
                
                // convert rect to screen coordinates
                mPoints[0].x = lRect.x;
                // Corners run top-left, top-right, bottom-right, bottom-left, which the loop mode
                // closes back to the start.
                mPoints[0].y = lScreenHeight - lRect.y;
                mPoints[1].x = lRect.x + lRect.size.x;
                mPoints[1].y = mPoints[0].y;
                mPoints[2].x = mPoints[1].x;
                mPoints[2].y = lScreenHeight - (lRect.y + lRect.size.y);
                mPoints[3].x = mPoints[0].x;
                mPoints[3].y = mPoints[2].y;

                // render the rectangle
                mLineRenderer2D.updatePoints();
                mLineRenderer2D.render();
            }
        }

        /// <summary>Performs any extra logic for the gui element
        /// </summary>
        public override void update(float timeStep)
        {
            // The texture offset scrolls through one full cycle every two seconds, making the
            // outline appear to move.
            if (mValue)
                mLineRenderer2D.setTexCoordOffset(1 - Time.time * 0.5f % 1);

            // The right mouse button is used unless the LeftClickToggle flag is set.
            if (!mFrozen)
            {
                // get the mouse button based on whether we are toggling using the left or right mouse button
                int lMouseButton = hasAnyFlag(GuiFlags.LeftClickToggle) ? 0 : 1;

                // check for down presses that occured inside the button rectangle
		        if (Input.GetMouseButtonDown(lMouseButton))
                {
                    // get mouse position
			        Vector2 lMousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    // The mouse y is flipped to match the top-origin IMGUI rect before hit
                    // testing.
                    if (mRect.Contains(lMousePosition))
                    {
                        // invert the current toggle value
                        mValue = !mValue;

                        // invoke the callback function if one has been set
                        if (mToggleCallback != null)
                        {
                            // The sound plays only when a toggle callback is set and the right
                            // button is in use.
                            mToggleCallback(mToggleCallbackTag, mValue);

			                if (!hasAnyFlag(GuiFlags.LeftClickToggle))
			                {
				                SfxDefinition2D lSfx = Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Toggle);
				                Singleton<SfxPlayer>.Instance.play2D(lSfx, AudioFlags.None, 1.0f);
			                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any previous toggle callback; a null tag is passed through as is.
        /// </summary>
        public void setToggleCallback(ToggleCallback toggleCallback, object toggleCallbackTag = null)
        {
            mToggleCallback = toggleCallback; 
            mToggleCallbackTag = toggleCallbackTag;
        }

        /// <summary>
        /// Changes the value without invoking the callback or playing a sound.
        /// </summary>
        public void setValue(bool value)
        {
            mValue = value;
        }

        public void setFrozen(bool frozen)
        {
            mFrozen = frozen;
        }
    }
}
