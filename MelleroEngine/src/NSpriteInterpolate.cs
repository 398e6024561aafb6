using Mellero.Common.Resource;
using Mellero.Engine.Easing;

namespace Mellero.Engine
{
    /// <summary>
    /// The easing a sprite's interpolate type names: Linear moves evenly, no interpolation stays
    /// on the start value until the time is up. A zero duration lands on the end value.
    /// </summary>
    public class NSpriteInterpolate : IEasing
    {
        IEasing easing;

        public NSpriteInterpolate(NSprite.InterpolateType type)
        {
            easing = type == NSprite.InterpolateType.Linear ? new Linear() : null;
        }

        public float GetResult(float time, float duration, float startValue, float endValue)
        {
            if (duration <= 0)
            {
                return endValue;
            }
            if (easing == null)
            {
                return time < duration ? startValue : endValue;
            }
            return easing.GetResult(time, duration, startValue, endValue);
        }
    }
}
