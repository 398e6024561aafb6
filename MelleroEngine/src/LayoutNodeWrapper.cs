using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// A layout node listed as an item of a layout folder; it takes the node's Guid and name.
    /// </summary>
    public class LayoutNodeWrapper : RomItem
    {
        public LayoutProperties.LayoutNode node;

        public LayoutNodeWrapper(LayoutProperties.LayoutNode node)
        {
            this.node = node;
            guId = node.Guid;
            name = node.Name;
        }
    }
}
