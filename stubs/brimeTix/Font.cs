// Renderer stand-in: the font's measuring half. With no glyphs, every character is a cell of SIZE
// pixels, half as wide for single-byte and half-width characters; lines are SIZE pixels apart.
using System;

namespace SharpBrimeTix
{
    public partial class Font
    {
        public const int SIZE = 24;

        public SharpZalvabexMath.Vector2 measureString(string text)
        {
            var lines = text.Split('\n');
            float width = 0;
            foreach (var line in lines)
            {
                float lineWidth = 0;
                foreach (var c in line.TrimEnd('\r'))
                {
                    lineWidth += c < 0x100 || (c >= 0xFF61 && c <= 0xFF9F) ? SIZE / 2 : SIZE;
                }
                width = Math.Max(width, lineWidth);
            }
            return new SharpZalvabexMath.Vector2(width, lines.Length * SIZE);
        }
    }
}
