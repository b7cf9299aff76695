/*
 * Draws a connector texture between GUI elements, reading positions and sizes at render time. An
 * arrow built from two elements runs horizontally from the right edge of the start element to the
 * left edge of the end element, at the start element's mid-height. An arrow built from another
 * arrow runs vertically from the mid-height of that arrow's start element down to the top of the
 * end element.
 */
using UnityEngine;

namespace MeldeMex
{
    public class GuiArrow
    {
        private GuiArrow mStartArrow;

        private GuiElement mStart;
        private GuiElement mEnd;

        public GuiArrow(GuiElement start, GuiElement end)
        {
            mStart = start;
            mEnd = end;
        }

        public GuiArrow(GuiArrow start, GuiElement end)
        {
            mStartArrow = start;
            mEnd = end;
        }
        
        public void render()
        {
            if (mStartArrow != null)
            {
                GuiSkin guiSkin = Singleton<GuiManager>.Instance.getSkin();
                Texture2D verticalTexture = guiSkin.getTexture(SkinTexture.ArrowVertical);

                // Centres the vertical texture on the end element's horizontal midpoint; e.g. end
                // at x 100, width 40 and a texture 8 wide give x = 100 + 20 - 4 = 116.
                float x = mEnd.getPosition().x + (mEnd.getSize().x * 0.5f) - (verticalTexture.width * 0.5f);

                float startHeight = mStartArrow.mStart.getPosition().y + (mStartArrow.mStart.getSize().y * 0.5f);

                // The height is the end element's top minus the start mid-height, so the end
                // element has to sit below that point.
                Rect rect = new Rect(x, startHeight, verticalTexture.width, mEnd.getPosition().y - startHeight);
                GUI.DrawTexture(rect, verticalTexture);
            }
            else
            {
                float startWidth = mStart.getSize().x;

                float posStart = mStart.getPosition().x + startWidth;
                float posEnd = mEnd.getPosition().x;

                GuiSkin guiSkin = Singleton<GuiManager>.Instance.getSkin();
                Texture2D horizontalTexture = guiSkin.getTexture(SkinTexture.ArrowHorizontal);
                float height = horizontalTexture.height;

                // Offset uses the start element's height, so the arrow sits at
                // the start element's mid-height.
                float y = mStart.getPosition().y + (mStart.getSize().y * 0.5f) - (height * 0.5f);

                // The width is the gap between the two elements; e.g. start at x 50, 100 wide, and
                // end at x 200 give an arrow 50 wide starting at x 150.
                Rect rect = new Rect(posStart, y, posEnd - posStart, height);
                GUI.DrawTexture(rect, horizontalTexture);
            }
        }
    }
}
