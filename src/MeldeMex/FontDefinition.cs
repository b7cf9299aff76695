/*
 * Pairs a Unity font with a font style in a serializable form and copies both onto a GUIStyle, so
 * several styles can share one typeface and weight.
 */
using UnityEngine;

namespace MeldeMex
{
    [System.Serializable]
    public class FontDefinition
    {
        public Font     Font;
        public FontStyle FontStyle;

        public FontDefinition(Font font, FontStyle fontStyle)
        {
            Font            = font;
            FontStyle       = fontStyle;
        }

        public void applyToStyle(GUIStyle guiStyle)
        {
            guiStyle.font = this.Font;
            guiStyle.fontStyle = this.FontStyle;
        }
    }
}
