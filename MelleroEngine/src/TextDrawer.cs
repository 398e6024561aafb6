/*
 * Aligns a line of text inside a box by measuring it, shifting the start position by the leftover
 * space and passing the result to Graphics.DrawString. The shorter overloads fill in the font from
 * the drawer's font index and draw with no angle, bold, italic or outline.
 */
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// Draws a line of text aligned inside a box (position, size). Calls without a font use the
    /// Graphics font at the drawer's font index.
    /// </summary>
    public class TextDrawer
    {
        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right,
        }

        public enum VerticalAlignment
        {
            Top,
            Center,
            Bottom,
        }

        /// <summary>
        /// Index into the Graphics font list, used by the overloads that take no font argument.
        /// </summary>
        int fontIndex;

        public TextDrawer(int fontIndex = 0)
        {
            this.fontIndex = fontIndex;
        }

        public Vector2 MeasureString(string text)
        {
            return Graphics.MeasureString(fontIndex, text);
        }

        public Vector2 MeasureString(SharpBrimeTix.Font font, string text)
        {
            return Graphics.MeasureString(font, text);
        }

        public void DrawString(string text, Vector2 position, int width, HorizontalAlignment horizontalAlignment, Color color, float scale)
        {
            // The box height is 0 and alignment is Top, so only horizontal alignment has an effect
            // and the text stays at position.Y.
            DrawStringSoloColor(Graphics.sInstance.mFonts[fontIndex], text, position, new Vector2(width, 0), horizontalAlignment, VerticalAlignment.Top, color, false, scale);
        }

        /// <summary>
        /// Text in a single colour, with no outline.
        /// </summary>
        public void DrawStringSoloColor(SharpBrimeTix.Font font, string text, Vector2 position, Vector2 size, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, Color color, bool clip, float scale)
        {
            DrawString(font, text, position, size, horizontalAlignment, verticalAlignment, color, clip, scale, 0, false, false);
        }

        public void DrawString(SharpBrimeTix.Font font, string text, Vector2 position, Vector2 size, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, Color color, bool clip, float scale, float angle, bool bold, bool italic, bool outline = false)
        {
            // For example, a 40 px wide text centred in a 100 px box starts 30 px in.
            var space = size - MeasureString(font, text) * scale;
            // space is negative when the scaled text is larger than the box, so Center and Right
            // then start left of position.
            if (horizontalAlignment == HorizontalAlignment.Center)
            {
                position.X += space.X / 2;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                position.X += space.X;
            }
            // Vertically, a 20 px tall line bottom-aligned in a 50 px box moves down 30 px;
            // centred, it moves down 15 px.
            if (verticalAlignment == VerticalAlignment.Center)
            {
                position.Y += space.Y / 2;
            }
            else if (verticalAlignment == VerticalAlignment.Bottom)
            {
                position.Y += space.Y;
            }
            Graphics.DrawString(font, text, position, color, scale, angle, bold, italic, outline, clip);
        }
    }
}
