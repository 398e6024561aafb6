/*
 * Reads keyboard keys through one shared controller and turns them into button bitmasks, one set
 * for walking and one for menus. The static constructor registers the default keys with the
 * controller, and Initialize swaps in new bindings and registers any keys it does not yet know.
 * Once a frame, Update polls the controller and ORs together the actions of every held key in each
 * state. From that it builds the held, newly-pressed and repeat masks, using the previous frame's
 * mask and a per-bit count of held frames. GetState, KeyTest and SetTriggerConsumed work on these
 * stored masks until the next Update, while GetAxis asks the controller directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Engine
{
    /// <summary>
    /// The game's buttons, per game state: held (DIRECT), pressed this frame (TRIGGER), or pressed
    /// this frame and again every REPEAT_INTERVAL frames once held for REPEAT_DELAY (REPEAT).
    /// Keyboard keys are read through a SharpZalvabexIO controller and turned into buttons by the
    /// bindings; Update reads them once a frame.
    /// </summary>
    public static class Input
    {
        [Flags]
        public enum KeyStates
        {
            NONE = 0,
            UP = 1 << 0,
            DOWN = 1 << 1,
            LEFT = 1 << 2,
            RIGHT = 1 << 3,
            DECIDE = 1 << 4,
            CANCEL = 1 << 5,
            MENU = 1 << 6,
            DASH = 1 << 7,
            JUMP = 1 << 8,
            // actionCnt consecutive bits
            ACTION1 = 1 << 9,
            ACTION2 = 1 << 10,
            ACTION3 = 1 << 11,
            BRAKE = 1 << 12,
            BACK_GEAR = 1 << 13,
            CAMERA_HORIZONTAL_ROT_CLOCKWISE = 1 << 14,
            CAMERA_HORIZONTAL_ROT_COUNTER_CLOCKWISE = 1 << 15,
            FAST_FORWARD = 1 << 16,
            BINDING_REMOVE = 1 << 17,
        }

        public enum StateType
        {
            DIRECT,
            TRIGGER,
            REPEAT,
        }

        public enum GameState
        {
            WALK,
            MENU,
        }

        public const int actionCnt = 3;
        const int REPEAT_DELAY = 24;
        const int REPEAT_INTERVAL = 6;
        const float DEFAULT_DEADZONE = 0.3f;

        class State
        {
            public KeyStates direct, trigger, repeat;
            /// <summary>
            /// There is one counter per bit of an int mask, so every KeyStates bit has a slot. Each
            /// counts the consecutive frames that button has been held and drops to 0 on the first
            /// frame it is up.
            /// </summary>
            public int[] heldFrames = new int[32];
        }
        /// <summary>
        /// The index is (int)GameState, with WALK at 0 and MENU at 1, so the array needs one entry
        /// per GameState value in enum order.
        /// </summary>
        static readonly State[] states = { new State(), new State() };

        /// <summary>
        /// Static field initializers run before the static constructor's body, so property already
        /// holds the default bindings when the constructor registers their keys.
        /// </summary>
        static InputProperty property = new InputProperty(DefaultBindings(), DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE);
        static SharpZalvabexIO.Controller controller = new SharpZalvabexIO.Controller();

        static Input()
        {
            foreach (var key in property.BindProperties.Select(x => x.Key).Distinct())
            {
                // Each key is registered under its enum name, and Update and GetAxis look it up by
                // that same name.
                controller.addInput(key.ToString(), 0, (SharpZalvabexIO.INPUTID)(0x0067 + key), 1.0f);
            }
        }

        internal static List<BindProperty> DefaultBindings()
        {
            var result = new List<BindProperty>();
            // key, buttons while walking, buttons in menus
            foreach (var (key, walk, menu) in new[] {
                (KeyCode.UpArrow, KeyStates.UP, KeyStates.UP),
                (KeyCode.DownArrow, KeyStates.DOWN, KeyStates.DOWN),
                (KeyCode.LeftArrow, KeyStates.LEFT, KeyStates.LEFT),
                (KeyCode.RightArrow, KeyStates.RIGHT, KeyStates.RIGHT),
                (KeyCode.Z, KeyStates.DECIDE, KeyStates.DECIDE),
                (KeyCode.Enter, KeyStates.DECIDE, KeyStates.DECIDE),
                (KeyCode.Space, KeyStates.DECIDE, KeyStates.DECIDE),
                (KeyCode.X, KeyStates.CANCEL | KeyStates.MENU, KeyStates.CANCEL | KeyStates.MENU),
                (KeyCode.Escape, KeyStates.CANCEL | KeyStates.MENU, KeyStates.CANCEL | KeyStates.MENU),
                (KeyCode.LeftShift, KeyStates.DASH, KeyStates.DASH),
                (KeyCode.A, KeyStates.ACTION1, KeyStates.ACTION1),
                (KeyCode.S, KeyStates.ACTION2, KeyStates.ACTION2),
                (KeyCode.D, KeyStates.ACTION3, KeyStates.ACTION3),
                (KeyCode.C, KeyStates.JUMP, KeyStates.NONE),
                (KeyCode.Q, KeyStates.CAMERA_HORIZONTAL_ROT_CLOCKWISE, KeyStates.NONE),
                (KeyCode.E, KeyStates.CAMERA_HORIZONTAL_ROT_COUNTER_CLOCKWISE, KeyStates.NONE),
                (KeyCode.B, KeyStates.BRAKE, KeyStates.NONE),
                (KeyCode.R, KeyStates.BACK_GEAR, KeyStates.NONE),
                (KeyCode.LeftControl, KeyStates.NONE, KeyStates.FAST_FORWARD),
                (KeyCode.Delete, KeyStates.NONE, KeyStates.BINDING_REMOVE),
            })
            {
                // A NONE column adds no binding, so C jumps only while walking and Delete acts
                // only in menus.
                if (walk != KeyStates.NONE)
                    result.Add(new BindProperty(key, walk, GameState.WALK));
                if (menu != KeyStates.NONE)
                    result.Add(new BindProperty(key, menu, GameState.MENU));
            }
            return result;
        }

        // Rebinds the keys: to the system data's bindings, or to the defaults.
        public static void Initialize(GameMain gameMain, bool useDefaults)
        {
            var bindings = useDefaults ? DefaultBindings() : InputCore.GetBindProperties(gameMain.data.system.inputBindings);
            property = new InputProperty(bindings, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE);
            // Keys from earlier bindings stay registered with the controller; only property
            // decides which of them count.
            foreach (var key in bindings.Select(x => x.Key).Distinct())
            {
                try
                {
                    controller.addInput(key.ToString(), 0, (SharpZalvabexIO.INPUTID)(0x0067 + key), 1.0f);
                }
                catch (ArgumentException)
                {
                    // already read by the controller
                }
            }
        }

        public static void Update()
        {
            // The controller is polled first so that the hold checks below see this frame's keys.
            controller.update(0);
            for (int i = 0; i < states.Length; i++)
            {
                var now = KeyStates.NONE;
                foreach (var bp in property.BindProperties)
                {
                    // Several keys can feed one action. X and Escape both give CANCEL|MENU, and
                    // either one sets those bits.
                    if ((int)bp.GameState == i && controller.isHold(bp.Key.ToString()))
                        now |= bp.Action;
                }

                var s = states[i];
                // A bit is a trigger only if it is set now and was clear in last frame's direct
                // mask. This has to run before direct is overwritten.
                s.trigger = now & ~s.direct;
                s.direct = now;
                s.repeat = KeyStates.NONE;
                for (int bit = 0; bit < s.heldFrames.Length; bit++)
                {
                    int frames = s.heldFrames[bit] = ((int)now & (1 << bit)) != 0 ? s.heldFrames[bit] + 1 : 0;
                    // A button repeats on its first held frame and then every REPEAT_INTERVAL
                    // frames from REPEAT_DELAY on. With 24 and 6, that means frames 1, 24, 30, 36
                    // and so on.
                    if (frames == 1 || (frames >= REPEAT_DELAY && (frames - REPEAT_DELAY) % REPEAT_INTERVAL == 0))
                        s.repeat |= (KeyStates)(1 << bit);
                }
            }
        }

        public static KeyStates GetState(StateType type, GameState gameState)
        {
            var s = states[(int)gameState];
            switch (type)
            {
                case StateType.TRIGGER:
                    return s.trigger;
                case StateType.REPEAT:
                    return s.repeat;
                default:
                    return s.direct;
            }
        }

        public static bool KeyTest(StateType type, KeyStates key, GameState gameState)
        {
            // A mask with several bits passes when any one of them is set. For example, UP|DOWN is
            // true while either is held.
            return (GetState(type, gameState) & key) != KeyStates.NONE;
        }

        // The press stays held but no longer counts as pressed this frame.
        public static void SetTriggerConsumed(KeyStates key, GameState gameState)
        {
            // Only this frame's trigger and repeat bits are cleared. direct and heldFrames are
            // left alone, so the hold continues and repeats come back at the next interval.
            states[(int)gameState].trigger &= ~key;
            states[(int)gameState].repeat &= ~key;
        }

        // Every binding is a keyboard key, so onlyKeyboard leaves none out.
        public static float GetAxis(KeyStates key, GameState gameState, bool onlyKeyboard)
        {
            float axis = 0;
            foreach (var bp in property.BindProperties)
            {
                // This takes the largest value among keys bound in this state to any bit of key.
                // If none is bound, the result is 0.
                if (bp.GameState == gameState && (bp.Action & key) != KeyStates.NONE)
                    axis = Math.Max(axis, controller.getValue(bp.Key.ToString()));
            }
            // As a stick's axes: left and down are the negative halves.
            return (key & (KeyStates.LEFT | KeyStates.DOWN)) != KeyStates.NONE ? -axis : axis;
        }

        // Movement axes are the left stick's.
        public static bool IsAxisOverDeadZone(KeyStates key, float axis, GameState gameState)
        {
            // Only the axis's magnitude is compared. With the default 0.3, an axis of -0.5 is over
            // the dead zone, but 0.3 itself is not.
            return Math.Abs(axis) > property.DeadZoneLeftThumb;
        }

        // The player has no mouse cursor to hide.
        public static void LockMouseCorsor(bool isLock)
        {
        }
    }
}
