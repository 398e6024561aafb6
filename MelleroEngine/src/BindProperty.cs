/*
 * Describes input bindings in three parts. BindProperty ties one keyboard key and key state to a
 * game state, and names pad inputs by enum. BindPropertyGenerator holds the keyboard codes and
 * turns a stored name back into a pad input. InputBindings keeps the player's bindings in one flat
 * dictionary keyed by category, device, action and slot. Its swap and add methods keep that
 * dictionary consistent as bindings are edited.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Engine
{
    /// <summary>
    /// One keyboard key bound to the buttons it presses while in a game state.
    /// </summary>
    public class BindProperty
    {
        /// <summary>
        /// NONE is 0, so a default InputIds value means nothing is bound.
        /// </summary>
        public enum InputIds
        {
            NONE,
            DPAD_UP,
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

        /// <summary>
        /// All three are set only by the constructor, so a BindProperty cannot be changed after it
        /// is made.
        /// </summary>
        public BindPropertyGenerator.KeyCode Key { get; private set; }
        public Input.KeyStates Action { get; private set; }
        public Input.GameState GameState { get; private set; }

        public BindProperty(BindPropertyGenerator.KeyCode key, Input.KeyStates action, Input.GameState gameState)
        {
            Key = key;
            Action = action;
            GameState = gameState;
        }

        public static string InputIdToName(InputIds id)
        {
            // NONE becomes the empty string and every other value its enum name, which
            // ConvertString2PadCode reads back; "" fails to parse and returns NONE, so the round
            // trip holds.
            return id == InputIds.NONE ? "" : id.ToString();
        }
    }

    public class BindPropertyGenerator
    {
        // A pad binding is stored by its InputIds name; anything else is NONE.
        public static BindProperty.InputIds ConvertString2PadCode(string name)
        {
            // Enum.TryParse also accepts numeric strings, so "5" gives PAD_BUTTON0, and matching
            // is case-sensitive, so "dpad_up" gives NONE.
            return System.Enum.TryParse(name, out BindProperty.InputIds id) ? id : BindProperty.InputIds.NONE;
        }

        /// <summary>
        /// Keyboard keys by their virtual-key code; the device sees key code + 0x0067 as its INPUTID.
        /// </summary>
        public enum KeyCode
        {
            Backspace = 8,
            Tab = 9,
            Enter = 13,
            Pause = 19,
            CapsLock = 20,
            Escape = 27,
            Space = 32,
            /// <summary>
            /// Values count on from Space, so PageUp is 33 and DownArrow is 40.
            /// </summary>
            PageUp,
            PageDown,
            End,
            Home,
            LeftArrow,
            UpArrow,
            RightArrow,
            DownArrow,
            Print = 42,
            Insert = 45,
            Delete,
            Help,
            /// <summary>
            /// Counts on from Insert at 45, so Alpha0 is 48 and Alpha9 is 57.
            /// </summary>
            Alpha0,
            Alpha1,
            Alpha2,
            Alpha3,
            Alpha4,
            Alpha5,
            Alpha6,
            Alpha7,
            Alpha8,
            Alpha9,
            A = 65,
            B,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            J,
            K,
            L,
            M,
            N,
            O,
            P,
            Q,
            R,
            S,
            T,
            U,
            V,
            W,
            X,
            Y,
            Z,
            /// <summary>
            /// Follows Z at 90, making LeftWindows 91 and RightWindows 92.
            /// </summary>
            LeftWindows,
            RightWindows,
            NumPad0 = 96,
            NumPad1,
            NumPad2,
            NumPad3,
            NumPad4,
            NumPad5,
            NumPad6,
            NumPad7,
            NumPad8,
            NumPad9,
            NumPadMultiply,
            NumPadAdd,
            NumPadEnter,
            NumPadMinus,
            NumPadPeriod,
            NumPadDivide,
            /// <summary>
            /// Follows NumPadDivide at 111, so F1 is 112 and F15 is 126.
            /// </summary>
            F1,
            F2,
            F3,
            F4,
            F5,
            F6,
            F7,
            F8,
            F9,
            F10,
            F11,
            F12,
            F13,
            F14,
            F15,
            NumLock = 144,
            ScrollLock,
            LeftShift = 160,
            RightShift,
            LeftControl,
            RightControl,
            LeftAlt,
            RightAlt,
        }
    }

    /// <summary>
    /// The player's bindings: for each category, device and action (a button), the input names in
    /// slots 0, 1, ...; the keys are "category/device/action/slot".
    /// </summary>
    public class InputBindings
    {
        public enum Category
        {
            KEYBOARD,
            SYSTEM,
            BUTTON,
            DIRECTION,
        }

        public enum Device
        {
            Key,
            Pad,
            PAD_HOLD,
        }

        /// <summary>
        /// Each value is an input name; a key missing from the dictionary means that slot is
        /// unbound.
        /// </summary>
        public Dictionary<string, string> names = new Dictionary<string, string>();

        static string key(Category category, Device device, int action, int slot)
        {
            // Uses the enum names, for example "BUTTON/Pad/3/0" for slot 0 of action 3.
            return $"{category}/{device}/{action}/{slot}";
        }

        public InputBindings Clone()
        {
            // Copies the dictionary, so editing the clone leaves this object's bindings unchanged.
            return new InputBindings() { names = new Dictionary<string, string>(names) };
        }

        public void Clear()
        {
            names.Clear();
        }

        // Null when nothing is bound there.
        public string GetInputName(Category category, Device device, int action, int slot)
        {
            return names.TryGetValue(key(category, device, action, slot), out var name) ? name : null;
        }

        // A null name removes the binding.
        public void SetInputName(Category category, Device device, int action, int slot, string name)
        {
            if (name == null)
                names.Remove(key(category, device, action, slot));
            else
                names[key(category, device, action, slot)] = name;
        }

        // Where the name is already bound in the same category and device, that place gets this
        // place's old input, so one input never presses two actions.
        public void SetInputNameWithSwap(Category category, Device device, int action, int slot, string name)
        {
            // The trailing slash limits the search to this exact category and device.
            var prefix = $"{category}/{device}/";
            // The default KeyValuePair has a null Key, so other is null when the name is bound
            // nowhere; only the first match is handled.
            var other = names.FirstOrDefault(x => x.Key.StartsWith(prefix) && x.Value == name).Key;
            if (other != null)
            {
                var old = GetInputName(category, device, action, slot);
                // If this place was empty, the input moves and its old place is cleared; if it
                // held "A" and "B" was at action 2, action 2 now gets "A". Rebinding a name to
                // where it already sits finds that place itself and changes nothing.
                if (old == null)
                    names.Remove(other);
                else
                    names[other] = old;
            }
            SetInputName(category, device, action, slot, name);
        }

        // Binds the name in the action's first free slot.
        public void AddInputName(Category category, Device device, int action, string name)
        {
            // Stops at the first gap, so with slots 0 and 2 bound the name goes into slot 1; a
            // name already bound to this action is added again.
            int slot = 0;
            while (GetInputName(category, device, action, slot) != null)
                slot++;
            SetInputName(category, device, action, slot, name);
        }
    }
}
