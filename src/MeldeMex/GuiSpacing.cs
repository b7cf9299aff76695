/*
 * An invisible control that draws nothing and only takes up space in a layout. Its size can be
 * square from an element's icon size, a single value, or an explicit width and height.
 */
using UnityEngine;

namespace MeldeMex
{
    public class GuiSpacing : GuiControl
    {
        public GuiSpacing(GuiElementSize elementSize)
        {
            mRect.size = new Vector2(GuiConstants.getIconSize(elementSize),
                                     GuiConstants.getIconSize(elementSize));
        }
        public GuiSpacing(float width, float height)
        {
            mRect.size = new Vector2(width, height);
        }
        public GuiSpacing(float size)
        {
            mRect.size = new Vector2(size, size);
        }

        public override void render()
        {
        }
    }
}
