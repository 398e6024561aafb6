// XNA stand-in: Microsoft.Xna.Framework.MathHelper with the members the repo calls.
namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return (float)(degrees * System.Math.PI / 180.0);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
