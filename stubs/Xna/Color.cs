// XNA stand-in: Microsoft.Xna.Framework.Color (8-bit RGBA) with the members the repo calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Color
    {
        /// <summary>
        /// The channels are plain byte fields here, while XNA's Color exposes R, G, B and A as
        /// properties over one packed value.
        /// </summary>
        public byte R, G, B, A;

        public Color(int r, int g, int b, int a)
        {
            R = (byte)Math.Max(0, Math.Min(255, r));
            G = (byte)Math.Max(0, Math.Min(255, g));
            B = (byte)Math.Max(0, Math.Min(255, b));
            A = (byte)Math.Max(0, Math.Min(255, a));
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        // Channels from 0 to 1.
        public Color(float r, float g, float b, float a) : this((int)(r * 255), (int)(g * 255), (int)(b * 255), (int)(a * 255))
        {
        }

        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Aqua => new Color(0, 255, 255);
        public static Color Beige => new Color(245, 245, 220);
        public static Color Crimson => new Color(220, 20, 60);
        public static Color IndianRed => new Color(205, 92, 92);
        public static Color LimeGreen => new Color(50, 205, 50);
        public static Color MediumPurple => new Color(147, 112, 219);

        public static Color operator *(Color c, float s) => new Color((int)(c.R * s), (int)(c.G * s), (int)(c.B * s), (int)(c.A * s));
    }
}
