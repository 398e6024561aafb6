using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// A colour that swings from one colour to another and back, taking the given number of
    /// updates each way.
    /// </summary>
    public class Blinker
    {
        Color from;
        Color to;
        int frames;
        int count;

        public Blinker(Color from, Color to, int frames)
        {
            this.from = from;
            this.to = to;
            this.frames = frames;
        }

        public void update()
        {
            count = (count + 1) % (frames * 2);
        }

        public Color getColor()
        {
            // For example with 30 frames: 0 gives from, 30 gives to, 45 lies half way back.
            float t = frames > 0 ? (count <= frames ? count : frames * 2 - count) / (float)frames : 0;
            return new Color(
                (int)(from.R + (to.R - from.R) * t),
                (int)(from.G + (to.G - from.G) * t),
                (int)(from.B + (to.B - from.B) * t),
                (int)(from.A + (to.A - from.A) * t));
        }
    }
}
