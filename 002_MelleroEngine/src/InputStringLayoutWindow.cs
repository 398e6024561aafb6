namespace Mellero.Engine
{
    /// <summary>
    /// The string input window drawn by INPUT_STRINGS and OUTPUT_STRINGS content; its container
    /// takes the window's height.
    /// </summary>
    internal class InputStringLayoutWindow
    {
        internal float windowHeight;

        internal float GetInputWindowHeight()
        {
            return windowHeight;
        }
    }
}
