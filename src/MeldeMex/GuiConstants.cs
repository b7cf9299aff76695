/*
 * Holds the sizing tables and helpers for a UI authored at 1080 pixels tall. Every authored size
 * is scaled by the current screen height alone. The size tables are indexed by the integer value
 * of a GuiElementSize.
 */
using UnityEngine;

namespace MeldeMex
{
    public static class GuiConstants
    {
        public static readonly float[] IconSizes = { 24, 32, 48, 64, 96 };
        public static readonly float[] TextButtonSizes = { 24, 32, 48, 64, 96 };
        /// <summary>
        /// FontSizes and FontStyles have six entries while the icon and button tables have five, so
        /// the sixth index exists only for fonts.
        /// </summary>
        public static readonly int[] FontSizes = { 13, 17, 20, 25, 30, 40 };

        public static readonly SkinFont[] FontStyles =
        {
            SkinFont.Small,
            SkinFont.Bold,
            SkinFont.Bold,
            SkinFont.Bold,
            SkinFont.Bold,
            SkinFont.Bold
        };

        public static readonly Color32 HighlightColor = new Color32(0xFF, 0xDD, 0xAF, 0xFF);
        public const string HighlightColorHex = "#FFDDAFFF";

        public const float ReferenceHeight = 1080f;
        public const float ReferenceHeightInv = 1.0f / ReferenceHeight;

        private const float Margin = 12.0f;
        
        public static float getAdjustedSize(float size)
        {
            // Scaling is linear in height only; on a 720-pixel-tall screen 24 becomes 24 * 720 /
            // 1080 = 16, whatever the width.
            return size * Screen.height * GuiConstants.ReferenceHeightInv;
        }

        public static Vector2 getAdjustedSize(float x, float y)
        {
            return new Vector2(getAdjustedSize(x),
                               getAdjustedSize(y));
        }

        public static Vector2 getAdjustedSize(Vector2 size)
        {
            return size * Screen.height * GuiConstants.ReferenceHeightInv;
        }

        public static int getFontSize(GuiElementSize size)
        {
            // Rounded because font sizes are integers; e.g. index 0 (13) on a 1440-pixel-tall
            // screen gives 17.33, rounded to 17.
            return Mathf.RoundToInt(getAdjustedSize(FontSizes[(int)size]));
        }

        public static float getIconSize(GuiElementSize size)
        {
            return getAdjustedSize(IconSizes[(int)size]);
        }

        public static float getTextButtonSize(GuiElementSize size)
        {
            return getAdjustedSize(TextButtonSizes[(int)size]);
        }

        public static SkinFont getSkinFont(GuiElementSize size)
        {
            // Index 0 maps to the small font and every larger index to the bold font.
            return FontStyles[(int)size];
        }

        public static float getMargin()
        {
            // 12 reference pixels, which is 12 at 1080 tall and 8 at 720.
            return getAdjustedSize(Margin);
        }
    }
}
