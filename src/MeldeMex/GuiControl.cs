using UnityEngine;

namespace MeldeMex
{
    // controls form the main interactive elements of the gui structure
    public abstract class GuiControl : GuiElement
    {
        /// <summary>
        /// Base for every control.
        /// </summary>
        public GuiControl()
        {
        }
    }
}
