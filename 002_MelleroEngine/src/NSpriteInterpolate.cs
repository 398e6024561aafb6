using Mellero.Common.Resource;
using Mellero.Engine.Easing;

namespace Mellero.Engine
{
    /// <summary>
    /// The easing a sprite's interpolate type names. A zero duration lands on the end value.
    /// </summary>
    public class NSpriteInterpolate : IEasing
    {
        IEasing easing;

        public NSpriteInterpolate(NSprite.InterpolateType type)
        {
            // Linear is the only interpolation sprites name.
            easing = new Linear();
        }

        public float GetResult(float time, float duration, float startValue, float endValue)
        {
            if (duration <= 0)
            {
                return endValue;
            }
            return easing.GetResult(time, duration, startValue, endValue);
        }
    }
}
