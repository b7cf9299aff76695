using UnityEngine;

namespace MeldeMex
{ 
    /// <summary>
    /// SLider element, allows the selection of a value between 0 and 1
    /// </summary>
    public class GuiSlider : GuiControl
    {
        // Fields
        // -----
        private FloatParameterCallback mValueCallback;  // callback to invoke when value changes
        /// <summary>
        /// Kept in the range 0 to 1 by the slider.
        /// </summary>
        private float mValue = 0;                       // current value
        private GuiElementSize mElementSize;            // element size
        
        // Constructor
        // ------
        /// <summary>Constructs the slider sized from the element size</summary>
        public GuiSlider(FloatParameterCallback valueCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
        { 
            // Three quarters of the icon size in height, and eight times that height in width.
            float lIconSize = GuiConstants.getIconSize(elementSize) * 0.75f;
            mRect.size = new Vector2(lIconSize * 8, lIconSize); 
            mValueCallback = valueCallback;
            mFlags = flags;
        }

        /// <summary>Render the element and perform any interactive logic
        /// </summary>
        public override void render()
        {
            float lPreviousValue = mValue;
            mValue = GUI.HorizontalSlider(mRect, mValue, 0, 1);
            // The callback runs only when the user drags the slider; it must not be null.
            if (lPreviousValue != mValue)
            {
                mValueCallback(mValue);
            }
        }

        /// <summary>Override the event handling
        /// </summary>
        public override void onEvent()
        {
            // The slider must be drawn during event handling to receive input.
            render();
        }

        /// <summary>Sets the value displayed by the slider.
        /// To invoke the callback, the user must interact with the slider
        /// </summary>
        public void setValue(float value)
        {
            mValue = value;
        }
        
    }
}
