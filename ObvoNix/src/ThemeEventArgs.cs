using System;
using System.Windows.Forms;

namespace ObvoNix
{
    /// <summary>
    /// A handler gives Node its Id, tells whether it is a leaf and, for a folder, whether it
    /// starts expanded.
    /// </summary>
    public class SBTreeViewInitializeNodeEventArgs : EventArgs
    {
        public TreeNode Node { get; private set; }
        public Guid Id { get; set; }
        public bool IsLeaf { get; set; }
        public bool IsInitializeExpand { get; set; }

        public SBTreeViewInitializeNodeEventArgs(TreeNode inNode)
        {
            Node = inNode;
        }
    }

    public class SBGraphViewChangeValueEventArgs : EventArgs
    {
    }
}
