using SharpZalvabexMath;

namespace Mellero.Engine
{
    /// <summary>
    /// Mouse and touch presses. The player has no pointing device, so nothing is ever touched and
    /// the position is off the screen.
    /// </summary>
    public class Touch
    {
        static readonly Touch sInstance = new Touch();

        public static Touch GetInstance()
        {
            return sInstance;
        }

        public void Update()
        {
        }

        public static bool IsDown()
        {
            return false;
        }

        public static bool IsHold()
        {
            return false;
        }

        public static Vector2 GetTouchPosition(int index = 0)
        {
            return new Vector2(-1, -1);
        }
    }
}
