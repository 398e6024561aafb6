/*
 * Declares tween styles and an easing contract that maps elapsed time to a value.
 */
using SharpBrimeTix;
using Mellero.Common.GameData;

namespace Mellero.Engine
{
    public enum TweenStyle
    {
        Liner = 0,
        PingPong = 1,
    }
}

namespace Mellero.Engine.Easing
{
    public interface IEasing
    {
        float GetResult(float time, float duration, float startValue, float endValue);
    }
}
