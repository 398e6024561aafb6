namespace Mellero.Engine
{
    /// <summary>
    /// The choices window; ChoiceItemData is what a layout is handed for one choice.
    /// </summary>
    public class ChoiceWindowDrawer
    {
        public struct ChoiceItemData
        {
        }
    }
}
