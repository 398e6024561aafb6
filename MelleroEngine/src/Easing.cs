/*
 * Easing curves that map elapsed time within a duration to a value from start to end;
 * EasingFunction hands the work to a chosen IEasing, once per axis for a Vector2. Time is not
 * clamped, so values outside 0..duration carry past the ends.
 */
using Microsoft.Xna.Framework;

namespace Mellero.Engine.Easing
{
    public class Linear : IEasing
    {
        public float GetResult(float time, float duration, float startValue, float endValue)
        {
            return startValue + (endValue - startValue) * (time / duration);
        }
    }

    public class EaseInCubic : IEasing
    {
        public float GetResult(float time, float duration, float startValue, float endValue)
        {
            var t = time / duration;
            // Halfway, t is 0.5 and the value is start plus 0.125 of the span.
            return startValue + (endValue - startValue) * t * t * t;
        }
    }

    public class EaseOutCubic : IEasing
    {
        public float GetResult(float time, float duration, float startValue, float endValue)
        {
            // t runs from -1 to 0; halfway gives start plus 0.875 of the span.
            var t = time / duration - 1;
            return startValue + (endValue - startValue) * (t * t * t + 1);
        }
    }

    public static class EasingFunction
    {
        public static float GetEasingResult(IEasing easing, float time, float duration, float startValue, float endValue)
        {
            return easing.GetResult(time, duration, startValue, endValue);
        }

        public static Vector2 GetEasingResult(IEasing easing, float time, float duration, Vector2 startValue, Vector2 endValue)
        {
            return new Vector2(easing.GetResult(time, duration, startValue.X, endValue.X), easing.GetResult(time, duration, startValue.Y, endValue.Y));
        }
    }
}
