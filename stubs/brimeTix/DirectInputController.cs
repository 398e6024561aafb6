// Stand-in for the DirectInput game pad reader (a device that cannot be had here): no pad is
// attached, so nothing is ever held or pressed and values stay at their defaults.
namespace Mellero.Engine
{
    public class DirectInputController
    {
        public class Pad
        {
            public void Poll()
            {
            }
        }

        public Pad pad;

        public void Release()
        {
        }

        public void addInput(string name, int deviceId, SharpZalvabexIO.INPUTID inputId, float threshold)
        {
        }

        public float getValue(string name, float defaultValue)
        {
            return defaultValue;
        }

        public bool isHold(string name)
        {
            return false;
        }

        public bool isDown(string name)
        {
            return false;
        }
    }
}
