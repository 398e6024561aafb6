using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mellero.Engine.Controls
{
	/// <summary>
	/// A tree view whose nodes are selected several at a time: Ctrl+select adds a node to
	/// SelectedNodes or takes it out, a plain select leaves only that node. A checkbox click on a
	/// selected node applies to every selected node.
	/// </summary>
	public class MultiSelectTreeView : SBTreeView
	{
		public List<TreeNode> SelectedNodes { get; } = new List<TreeNode>();

		/// <summary>
		/// Called after each select with the node and whether only the selected node changed
		/// (a plain select) rather than the multiple selection.
		/// </summary>
		public Action<TreeNode, bool> onMultiSelectLister;

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			bool multi = (ModifierKeys & Keys.Control) != 0;
			if (!multi)
				SelectedNodes.Clear();
			if (!multi || !SelectedNodes.Remove(e.Node))
				SelectedNodes.Add(e.Node);
			base.OnAfterSelect(e);
			onMultiSelectLister?.Invoke(e.Node, !multi);
		}

		protected override List<TreeNode> GetClickNodes(TreeNode clickNode)
		{
			return SelectedNodes.Contains(clickNode) ? new List<TreeNode>(SelectedNodes) : base.GetClickNodes(clickNode);
		}
	}
}
