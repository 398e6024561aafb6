using SharpZalvabexIO;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Engine
{
    /// <summary>
    /// The string input window drawn by INPUT_STRINGS and OUTPUT_STRINGS content; its container
    /// takes the window's height. It reads the keyboard itself: a letter key types the letter,
    /// Backspace takes the last one away, Enter decides and Escape cancels.
    /// </summary>
    internal class InputStringLayoutWindow
    {
        internal float windowHeight;
        internal string text;
        internal bool isFinished;
        internal bool isDecided;

        readonly Controller keyboard = new Controller();

        internal InputStringLayoutWindow(string text)
        {
            this.text = text;
            for (var key = KeyCode.A; key <= KeyCode.Z; key++)
                addKey(key);
            addKey(KeyCode.Backspace);
            addKey(KeyCode.Enter);
            addKey(KeyCode.Escape);
        }

        void addKey(KeyCode key)
        {
            keyboard.addInput(key.ToString(), 0, (INPUTID)(0x0067 + (int)key), 1.0f);
        }

        internal float GetInputWindowHeight()
        {
            return windowHeight;
        }

        /// <summary>
        /// Takes the key pressed this frame; an empty name is not decided.
        /// </summary>
        internal void Update()
        {
            if (isFinished)
                return;
            if (keyboard.isDown(KeyCode.Enter.ToString()) && text.Length > 0)
            {
                isFinished = isDecided = true;
            }
            else if (keyboard.isDown(KeyCode.Escape.ToString()))
            {
                isFinished = true;
            }
            else if (keyboard.isDown(KeyCode.Backspace.ToString()))
            {
                if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
            else
            {
                for (var key = KeyCode.A; key <= KeyCode.Z; key++)
                {
                    if (keyboard.isDown(key.ToString()))
                        text += key.ToString();
                }
            }
        }

        internal void Release()
        {
            keyboard.Release();
        }
    }
}
