namespace Mellero.Engine
{
    /// <summary>
    /// Message window without face images: a dialogue laid out by its Message objects.
    /// </summary>
    internal class LayoutStateMessage : LayoutStateDialogue
    {
        internal LayoutStateMessage(LayoutManager layoutManager) : base(layoutManager)
        {
        }

        protected override AbstractRenderObject.Events WindowEvent => AbstractRenderObject.Events.Message;
    }
}
