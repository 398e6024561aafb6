// Input device stand-in: the native half of SharpZalvabexIO. No pad and no real keyboard: key codes
// pushed through Controller.pushKey (the engine's BindPropertyGenerator.KeyCode values) are the
// keyboard, one keyboard for every controller. Each is pressed for exactly one frame: the keyboard
// moves on to the next pushed key when a controller reading keys updates after it has read the key
// standing (each controller updates once a frame); a controller that never updates reads the keys as
// they stand.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SharpZalvabexIO
{
    public static class IO
    {
    }

    internal static unsafe class OnBeGCollectedEvent
    {
        public static zalvabexIO.Controller* CreateIOController() => null;
    }

    // Keyboard keys are 0x0067 + key code; the pad's ids lie below them.
    public enum INPUTID
    {
        DPAD_UP = 1,
        DPAD_DOWN,
        DPAD_LEFT,
        DPAD_RIGHT,
        PAD_BUTTON0,
        PAD_BUTTON1,
        PAD_BUTTON2,
        PAD_BUTTON3,
        PAD_BUTTON4,
        PAD_BUTTON5,
        PAD_BUTTON6,
        PAD_BUTTON7,
        PAD_BUTTON8,
        PAD_BUTTON9,
        PAD_BUTTON10,
        PAD_BUTTON11,
        PAD_LEFT_THUMB_X,
        PAD_LEFT_THUMB_Y,
        PAD_RIGHT_THUMB_X,
        PAD_RIGHT_THUMB_Y,
        PAD_LEFT_THUMB_X_PLUS,
        PAD_LEFT_THUMB_X_MINUS,
        PAD_LEFT_THUMB_Y_PLUS,
        PAD_LEFT_THUMB_Y_MINUS,
        PAD_RIGHT_THUMB_X_PLUS,
        PAD_RIGHT_THUMB_X_MINUS,
        PAD_RIGHT_THUMB_Y_PLUS,
        PAD_RIGHT_THUMB_Y_MINUS,
    }

    public static class Peripheral
    {
        public static void setVibrationForce(float force)
        {
        }
    }

    partial class Controller
    {
        const int KEY_BASE = 0x0067;
        static readonly ConcurrentQueue<int> sPushedKeys = new ConcurrentQueue<int>();
        static int sPressed = -1;
        static int sPresses;
        int readPresses = -1;

        readonly Dictionary<string, INPUTID> inputs = new Dictionary<string, INPUTID>();

        public static void pushKey(int keyCode)
        {
            sPushedKeys.Enqueue(KEY_BASE + keyCode);
        }

        // Throws when the name is already registered.
        public void addInput(string name, int deviceId, INPUTID inputId, float threshold)
        {
            inputs.Add(name, inputId);
        }

        public void update(float deltaTime)
        {
            if (!inputs.Values.Any(x => (int)x >= KEY_BASE))
                return;
            if (readPresses == sPresses)
            {
                sPressed = sPushedKeys.TryDequeue(out var id) ? id : -1;
                sPresses++;
            }
            readPresses = sPresses;
        }

        public float getValue(string name)
        {
            return isHold(name) ? 1.0f : 0.0f;
        }

        public bool isHold(string name)
        {
            return inputs.TryGetValue(name, out var id) && (int)id == sPressed;
        }

        // A key is down for a single update, so it goes down and is held at once.
        public bool isDown(string name)
        {
            return isHold(name);
        }

        public void Release()
        {
        }
    }
}
