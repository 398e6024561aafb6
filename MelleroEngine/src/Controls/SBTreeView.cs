/*
 * A WinForms TreeView subclass that adds an in-place text search, optional owner drawing with
 * cached images and right-aligned check icons, folder-style nodes whose open state lives in a
 * FolderTag, and child-count suffixes on labels. Searching moves the real root nodes into
 * masterData and shows clones in their place, with two ConditionalWeakTable maps linking each
 * source node to its clone and back. While IsSearching is true, selection, check state, text
 * edits, invalidation and node additions are routed through these maps. Mouse, label-edit and
 * expand/collapse overrides share flags such as iconImageClicked, isCancelToggleNode,
 * isFolderLabelEdit and isBeginExpandCollapse, so one handler's flag decides whether a later event
 * is cancelled. EndInit builds the tab page map and turns on owner drawing, so it has to run after
 * the designer has set the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using ObvoNix.Util;
using Mellero.Common;
using System.Threading.Tasks;
using System.Drawing.Drawing2D;
using Mellero.Engine.Properties;
using System.Runtime.CompilerServices;


namespace Mellero.Engine.Controls
{
	public class SBTreeView : TreeView, ISupportInitialize
	{
		[DllImport("USER32.DLL", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("USER32.DLL", CharSet = CharSet.Auto)]
		private static extern int GetScrollPos(IntPtr hWnd, int nBar);

		[DllImport("USER32.DLL", CharSet = CharSet.Auto)]
		private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

		private const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
		private const int TVS_EX_DOUBLEBUFFER = 0x0004;

		private const int checkBoxSize = 14;

		private const int SB_HORZ = 0x0;
		private const int SB_VERT = 0x1;

		protected override void OnHandleCreated(EventArgs e)
		{
			// Sets the extended style before base handling; the flag is passed as both mask and
			// value, so only double buffering is switched on and other extended styles are left as
			// they were.
			SendMessage(this.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
			base.OnHandleCreated(e);
		}

		public enum LockStates
		{
			Lock = 0,
			LockParent,
			UnLock,
		}

		public enum SelectedImages
		{
			CheckOn = 0,
			CheckOff,
			CheckBoth
		}

		/// <summary>
		/// Wraps a node's Tag so a node can act as a folder even with no children: isExpanded holds
		/// an open state the native control cannot keep for a childless node, the key pairs choose
		/// closed and open icons in UpdateFolderImage, and tag carries the caller's own value, read
		/// and written through getNodeTag and setNodeTag.
		/// </summary>
		public class FolderTag
		{
			public bool isExpanded { get; set; }
			public string expandedImageKey { get; set; }
			public string expandedSelectedImageKey { get; set; }
			public string imageKey { get; set; }
			public string selectedImageKey { get; set; }
			public object tag { get; set; }
		}

		/// <summary>
		/// Three-state check value that GetSelectedImage prefers over TreeNode.Checked; CheckBoth
		/// draws a third icon, but GetCheck treats it as unchecked, so clicking it gives CheckOn.
		/// </summary>
		public class CheckedTag
		{
			public SelectedImages SelectedImage { get; set; }
			public object Tag { get; set; }

			public CheckedTag(object inTag = null, SelectedImages inSelectedImage = SelectedImages.CheckOff)
			{
				SelectedImage = inSelectedImage;
				Tag = inTag;
			}
		}

		private class Boolean
		{
			public bool value;
			public Boolean(bool v) { value = v; }
		}

		public enum DropTargetPosition
		{
			None = 0,
			Prev = 1,
			Next = 2,
			ParentNext = 3,
			Child = 4,
			Last = 5,
		}

		/// <summary>
		/// Called after a check icon click has already flipped the state; the list argument comes
		/// from GetClickNodes, a single-node list unless a subclass overrides it.
		/// </summary>
		public Action<TreeNodeMouseClickEventArgs, List<TreeNode>> ClickCheckBoxIcon;

		/// <summary>
		/// Set true in OnBeforeLabelEdit and false in OnAfterLabelEdit.
		/// </summary>
		public bool LabelEditing;

		public event EventHandler BeforeEndInit;
		public event EventHandler AfterEndInit;
		public event TreeViewEventHandler AfterExpandedChanged;
		public event NodeLabelEditEventHandler BeforeLabelEditInit;

		[Browsable(true)]
		[Description("キー入力での検索・移動を無効にする")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(false)]
		public bool DisableKeyboardSearch { get; set; }

		[DefaultValue(false)]
		public bool UseDefaultOwnerDraw { get; set; }

		[DefaultValue(false)]
		public bool IsLabelEdit { get; set; }

		[DefaultValue(false)]
		public bool IsMouseDoubleClickLabelEdit { get; set; }

		/// <summary>
		/// The DefaultValue attribute only informs the designer; the constructor sets this to true.
		/// It lets a childless FolderTag node flip its stored open state when its image is clicked.
		/// </summary>
		[DefaultValue(true)]
		public bool EnableEmptyNodeExpand { get; set; }

		/// <summary>
		/// Hides TreeView.CheckBoxes, so native check boxes stay off; this flag turns on the drawn
		/// check icons and the icon hit tests in the click handlers. Code holding a TreeView
		/// reference reaches the base property instead.
		/// </summary>
		public bool CheckBoxes { get; set; }

		/// <summary>
		/// When set, selected rows draw their node image as the recolored copy cached by
		/// getSelectedImage.
		/// </summary>
		[DefaultValue(false)]
		public bool ReverseDrawSelectedImage { get; set; }

		/// <summary>
		/// When set and the control lacks focus, selected rows get a SystemColors.Control
		/// background and the control's normal fore color.
		/// </summary>
		[DefaultValue(false)]
		public bool ChangeDrawingWhenNotFocusing { get; set; }

		/// <summary>
		/// DrawDropTargetNode marks the row of DropNode according to DropPosition; a null DropNode
		/// draws no marker.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode DropNode { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DropTargetPosition DropPosition { get; set; }

		/*////////////////////////// 独自検索処理で使用 ////////////////////////**/

		[DefaultValue(true)]
		public bool UseThemeColor { get; set; } = true;

		private Color highlightBackColor;
		private Color highlightForeColor;
		private Color nonActiveHighlightBackColor;
		private Color nonActiveHighlightForeColor;
		private Color dropTargetLineColor;

		/// <summary>
		/// A Color.Empty field is replaced by SystemColors.Highlight on first read, so assigning
		/// Color.Empty restores the system default at the next read; the next three properties work
		/// the same way with their own defaults.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color HighlightBackColor
		{
			get
			{
				if (highlightBackColor.IsEmpty)
				{
					highlightBackColor = SystemColors.Highlight;
				}
				return highlightBackColor;
			}

			set
			{
				highlightBackColor = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color HighlightForeColor
		{
			get
			{
				if (highlightForeColor.IsEmpty)
				{
					highlightForeColor = SystemColors.HighlightText;
				}
				return highlightForeColor;
			}

			set
			{
				highlightForeColor = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color NonActiveHighlightBackColor
		{
			get
			{
				if (nonActiveHighlightBackColor.IsEmpty)
				{
					nonActiveHighlightBackColor = SystemColors.Highlight;
				}
				return nonActiveHighlightBackColor;
			}

			set
			{
				nonActiveHighlightBackColor = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color NonActiveHighlightForeColor
		{
			get
			{
				if (nonActiveHighlightForeColor.IsEmpty)
				{
					nonActiveHighlightForeColor = SystemColors.HighlightText;
				}
				return nonActiveHighlightForeColor;
			}

			set
			{
				nonActiveHighlightForeColor = value;
			}
		}

		/// <summary>
		/// Same lazy default as the highlight colors, falling back to red.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color DropTargetLineColor
		{
			get
			{
				if (dropTargetLineColor.IsEmpty)
				{
					dropTargetLineColor = Color.Red;
				}
				return dropTargetLineColor;
			}

			set
			{
				dropTargetLineColor = value;
			}
		}

		/// <summary>
		/// Bitmap cache read by DrawNodeDefault, keyed either by an ImageList key or by an image
		/// index written as a decimal string, the same form SetImage(int) uses, so both lookups
		/// share one dictionary.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<string, Bitmap> ImageDic { get; set; } = new Dictionary<string, Bitmap>();

		/// <summary>
		/// Recolored check icons per check state, made once by getSelectedIconImage and disposed in
		/// Dispose.
		/// </summary>
		private Dictionary<SelectedImages, Bitmap> selectedIconImages = new Dictionary<SelectedImages, Bitmap>();

		/// <summary>
		/// Recolored node images per image key, used for ReverseDrawSelectedImage and disposed in
		/// Dispose.
		/// </summary>
		private Dictionary<string, Bitmap> selectedImages = new Dictionary<string, Bitmap>();

		/// <summary>
		/// nodeIdDic and idNodeDic form a two-way map kept in step by SetNodeId.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<TreeNode, Guid> nodeIdDic { get; set; } = new Dictionary<TreeNode, Guid>();

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private Dictionary<Guid, TreeNode> idNodeDic { get; set; } = new Dictionary<Guid, TreeNode>();

		// 検索対象となるTreeNode群
		protected List<TreeNode> masterData = null;

		/// <summary>
		/// Null unless searching; during a search it holds the real root nodes that were taken out
		/// of Nodes.
		/// </summary>
		[Browsable(false)]
		public List<TreeNode> MasterData { get { return masterData; } }

		// 検索状態であるかどうか
		[Browsable(false)]
		public bool IsSearching { get { return masterData != null; } }

		// 検索文字列
		protected string mSearchText = null;

		/// <summary>
		/// An assignment that leaves the text null or empty when it already was does nothing.
		/// Otherwise one of three transitions runs: an empty value restores the masterData roots
		/// ("ResultToMaster"), the first nonempty value starts a search ("MasterToResult"), and a
		/// new value during a search rebuilds the results ("ResultToResult"). The selection is
		/// carried across by first resolving it to its source node.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SearchText
		{
			get { return mSearchText; }
			set
			{
				// The built-in substring match is installed on first assignment only if no
				// NodeCheck was set beforehand.
				if (NodeCheck == null)
				{
					NodeCheck = ItsTargetNode;
				}

				if (string.IsNullOrEmpty(mSearchText) && string.IsNullOrEmpty(value))
				{
					return;
				}

				mSearchText = value;

				string pattern = "";
				// During a search SelectedNode is a clone, so it is mapped back to its source
				// through DictionaryResultToSource; outside a search the selected node is already
				// a source node.
				if (SelectedNode != null)
				{
					SelectedMasterDatum = SelectedNode;

					TreeNode source;
					if (DictionaryResultToSource != null && DictionaryResultToSource.TryGetValue(SelectedMasterDatum, out source))
					{
						SelectedMasterDatum = source;
					}
				}

				// This class's counting BeginUpdate; WndProc swallows one message while the count
				// is above zero, and the EndUpdate below balances it.
				BeginUpdate();
				this.SuspendLayout();
				if (string.IsNullOrEmpty(value))
				{
					// Clearing Nodes drops the clones; masterData's roots go back in their
					// original order, and setting masterData to null ends IsSearching.
					Nodes.Clear();
					if (masterData != null)
					{
						Nodes.AddRange(masterData.ToArray());
					}
					masterData = null;
					pattern = "ResultToMaster";
				}
				else
				{
					pattern = (masterData == null) ? "MasterToResult" : "ResultToResult";

					// When BeforeSearch returns false, mSearchText still takes the new text but
					// the displayed tree is left as it was.
					if ((BeforeSearch == null) || BeforeSearch(this, SearchText))
					{
						DoSearch();
					}
				}
				this.ResumeLayout();

				if (SelectedMasterDatum != null)
				{
					List<TreeNode> nodes = new List<TreeNode>();
					Aggregate(nodes, Nodes.Cast<TreeNode>(), false);

					// Presence is tested by Text on a flat list of clones of every displayed node,
					// not by reference, so any node with the same text counts; when none matches
					// the selection is cleared.
					if (nodes.Where(v => v.Text == SelectedMasterDatum.Text).Count() == 0)
					{
						SelectedNode = null;
					}
					else
					{
						if (pattern == "MasterToResult")
						{
							TreeNode result;
							// The fresh map from DoSearch gives the clone built for the remembered
							// source node.
							if (DictionarySourceToResult != null && DictionarySourceToResult.TryGetValue(SelectedMasterDatum, out result))
							{
								SelectedNode = result;
							}
						}
						else if (pattern == "ResultToMaster")
						{
							// After leaving a search the source node is back in Nodes, so it is
							// selected directly.
							SelectedNode = SelectedMasterDatum;
						}
						else if (pattern == "ResultToResult")
						{
							TreeNode result;
							if (DictionarySourceToResult != null && DictionarySourceToResult.TryGetValue(SelectedMasterDatum, out result))
							{
								SelectedNode = result;
							}
						}

						if (SelectedNode != null)
						{
							SelectedNode.EnsureVisible();
						}
					}
				}

				EndUpdate();

				// Raised after redraw resumes, also when BeforeSearch vetoed the search.
				if (AfterSearch != null)
				{
					AfterSearch(this, SearchText);
				}
			}
		}

		[Browsable(true)]
		[Description("検索結果に子ノードが現れた場合に親ノードを表示するか")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IncludeResultNodesParentToSearchResult { get; set; } = true;

		/// <summary>
		/// Maps a tab page's string Tag to the container holding that page's controls; built in
		/// EndInit only when SourceTabControl is set, so GetPage and OnAfterSelect rely on it only
		/// then.
		/// </summary>
		private Dictionary<string, Control> pageDic;
		
		[DefaultValue(9)]
		private int PlusMinusSize { get; set; } = 9;

		/// <summary>
		/// Nodes currently inside OnDrawNode, used to drop a nested draw request for the same node.
		/// </summary>
		private List<TreeNode> drawingNodeList = new List<TreeNode>();

		const int WM_VSCROLL = 0x0115;      // 垂直スクロールバーが動いたことを知らせてくれる定数

		public SBTreeView()
		{
			InitializeComponent();

			EnableEmptyNodeExpand = true;

			KeyPress += SBTreeView_KeyPress;

			MouseWheel += SBTreeView_MouseWheel;
		}

		[DefaultValue(null)]
		public TabControl SourceTabControl { get; set; }

		/// <summary>
		/// The page container for the selected node's string Tag, or null without a
		/// SourceTabControl or a matching page.
		/// </summary>
		[Browsable(false)]

		public Control SelectedPage
		{
			get
			{
				if (SourceTabControl != null)
				{
					return GetPage(SelectedTag);
				}
				return null;
			}
		}

		/// <summary>
		/// The getter gives the selected node's Tag only when it is a string. The setter scans root
		/// nodes only, comparing with Equals; a null value or no match leaves the selection
		/// unchanged.
		/// </summary>
		[Browsable(false)]
		public string SelectedTag
		{
			get
			{
				return SelectedNode?.Tag as string;
			}
			set
			{
				if (value == null)
				{
					return;
				}
				int index = 0;
				foreach (TreeNode node in Nodes)
				{
					if (value.Equals(node.Tag))
					{
						SelectedNode = node;
						break;
					}
					index++;
				}
			}
		}

		/// <summary>
		/// Copies every keyed image into ImageDic, overwriting equal keys; an image that is not a
		/// Bitmap is stored as null because of the as-cast.
		/// </summary>
		public void InitializeImage(ImageList inImageList)
		{
			foreach (string key in inImageList.Images.Keys)
			{
				ImageDic[key] = inImageList.Images[key] as Bitmap;
			}
		}

		public void InitializeImage()
		{
			InitializeImage(ImageList);
		}

		/// <summary>
		/// Uses Dictionary.Add, so a key already present throws ArgumentException, unlike SetImage
		/// which overwrites.
		/// </summary>
		public void AddImage(Dictionary<string, Bitmap> inAddImageDic)
		{
			foreach (KeyValuePair<string, Bitmap> imagePair in inAddImageDic)
			{
				ImageDic.Add(imagePair.Key, imagePair.Value);
			}
		}

		/// <summary>
		/// Every cached bitmap is disposed before the clear, including ones handed in through
		/// SetImage or AddImage, so callers must not keep drawing with them.
		/// </summary>
		public void ClearImageDic()
		{
			foreach (KeyValuePair<string, Bitmap> value in ImageDic)
			{
				value.Value?.Dispose();
			}
			ImageDic.Clear();
		}

		/// <summary>
		/// Paired with EndEditList around changes to the source tree during a search. Saves the
		/// current search text, and when a node is selected, a search is active and
		/// IgnoreNotifyOnEditListMethods is off, selects the selected clone's source node and keeps
		/// it in TemporarySelectedNode.
		/// </summary>
		public void BeginEditList()
		{
			if (IsSearching)
			{
				TemporarySearchText = SearchText;
			}
			else
			{
				TemporarySearchText = null;
			}
			TemporarySelectedNode = null;
			Action action = new Action(() =>
			{
				TreeNode source;
				if (DictionaryResultToSource.TryGetValue(SelectedNode, out source))
				{
					SelectedNode = source;
					TemporarySelectedNode = source;
				}
			});
			if (SelectedNode != null && IsSearching && !IgnoreNotifyOnEditListMethods)
			{
				action.Invoke();
			}
		}

		/// <summary>
		/// Only when BeginEditList recorded a source node does this reapply the saved search text,
		/// which rebuilds the clones through DoSearch, and then select and scroll to the new clone
		/// of that node. TemporarySearchText is cleared either way, which also ends the WndProc
		/// suppression tied to IgnoreNotifyOnEditListMethods.
		/// </summary>
		public void EndEditList()
		{
			Action action = new Action(() =>
			{
				if (!string.IsNullOrEmpty(TemporarySearchText))
				{
					SearchText = TemporarySearchText;
				}
				TreeNode result;
				if (DictionarySourceToResult.TryGetValue(TemporarySelectedNode, out result))
				{
					SelectedNode = result;
					result.EnsureVisible();
				}
			});
			if (TemporarySelectedNode != null)
			{
				action.Invoke();
			}
			TemporarySearchText = null;
		}

		/// <summary>
		/// With masterData dropped, DoSearch takes whatever is in Nodes at that moment as the new
		/// source roots.
		/// </summary>
		public void ReSearchWithCacheClear()
		{
			masterData = null;
			ReSearch();
		}

		/// <summary>
		/// Assigning the current value reruns the setter; when the text is null or empty the setter
		/// returns at once and nothing changes.
		/// </summary>
		public void ReSearch()
		{
			SearchText = SearchText;
		}

		/// <summary>
		/// Overwrites any entry; ImageDic keeps the given bitmap object itself.
		/// </summary>
		public void SetImage(string inKey, Bitmap inImage)
		{
			ImageDic[inKey] = inImage;
		}

		/// <summary>
		/// Stores under the decimal string of the index, the same key DrawNodeDefault builds for
		/// index lookups.
		/// </summary>
		public void SetImage(int inIndex, Bitmap inImage)
		{
			SetImage(inIndex.ToString(), inImage);
		}

		/// <summary>
		/// Builds a fresh clone tree on each search. masterData captures Nodes only on the first
		/// search, so later searches still clone the real nodes. New maps replace the old ones, and
		/// Aggregate clones each source node, strips its copied children and attaches it under its
		/// parent's clone, giving a tree that mirrors the source plus a flat pre-order list of
		/// every clone.
		/// </summary>
		private void DoSearch()
		{
			// 検索対象を検索
			if (masterData == null)
			{
				masterData = new List<TreeNode>();
				masterData.AddRange(Nodes.Cast<TreeNode>());
			}
			Nodes.Clear();
			DictionarySourceToResult = new ConditionalWeakTable<TreeNode, TreeNode>();
			DictionaryResultToSource = new ConditionalWeakTable<TreeNode, TreeNode>();
			List<TreeNode> cloneMasterDataList = new List<TreeNode>();
			Aggregate(cloneMasterDataList, masterData, true);

			// NodeCheck is tested on clones at every depth; a matching parent brings its whole
			// clone subtree, matching or not.
			var result = cloneMasterDataList.Where(v => NodeCheck(v, SearchText)).ToArray();

			// Example with source A > B > C where A and C match: this mode detaches C from B and
			// shows A (still holding B) and C as separate roots; the other branch drops C because
			// its ancestor A matched and shows only A with B and C beneath it.
			if (TemporaryRemoveWhenAddSearchResult) {
				foreach (var node in result) {
					node.Remove();
				}
			}
			else {
				// A clone that already sits under a matching ancestor clone is shown through it.
				var matched = result;
				result = matched.Where(v => !HasAncestorIn(v, matched)).ToArray();
			}
			Nodes.AddRange(result);

		}

		/// <summary>
		/// Walks up the clone parents up to the root, checking each one against the matched array.
		/// </summary>
		private static bool HasAncestorIn(TreeNode inNode, TreeNode[] inNodes)
		{
			for (TreeNode p = inNode.Parent; p != null; p = p.Parent)
			{
				if (inNodes.Contains(p))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Case-insensitive substring test through ToUpper; "Folder" with "old" compares "FOLDER"
		/// with "OLD", finds it at index 1 and returns true.
		/// </summary>
		private static bool ItsTargetNode(TreeNode inNode, string inSearchText)
		{
			return inNode.Text.ToUpper().IndexOf(inSearchText.ToUpper()) != -1;
		}

		private void Aggregate(List<TreeNode> inList, IEnumerable<TreeNode> inNodes, bool inRegister)
		{
			foreach (TreeNode node in inNodes)
			{
				Aggregate(inList, node, inRegister);
			}
		}

		/// <summary>
		/// With inRegister true the clone's copied children are cleared and the clone is linked
		/// under its parent's clone, which exists because a parent is visited before its children;
		/// root clones stay parentless. With inRegister false nothing is registered and each clone
		/// keeps its copied subtree; the SearchText setter uses this mode only to compare texts.
		/// Both modes recurse, so the list gets one clone per node in pre-order.
		/// </summary>
		private void Aggregate(List<TreeNode> inList, TreeNode inNode, bool inRegister)
		{
			TreeNode clone = inNode.Clone() as TreeNode;

			//クローンの 子 要素削除
			if (inRegister) {
				clone.Nodes.Clear();
				if (inNode.Parent != null)
				{
					TreeNode parentClone;
					if (DictionarySourceToResult.TryGetValue(inNode.Parent, out parentClone))
					{
						 parentClone.Nodes.Add(clone);
					}
				}
			}

			if (inRegister)
			{
				// ConditionalWeakTable.Add throws when the key is already present; DoSearch
				// creates new tables just before this pass.
				DictionarySourceToResult.Add(inNode, clone);
				DictionaryResultToSource.Add(clone, inNode);
			}

			inList.Add(clone);


			foreach (TreeNode node in inNode.Nodes)
			{
				Aggregate(inList, node, inRegister);
			}
		}

		public Control GetPage(string inTag)
		{
			// Null tag or an unknown tag gives null instead of a lookup exception.
			if (inTag == null || !pageDic.ContainsKey(inTag))
			{
				return null;
			}
			return pageDic[inTag];
		}

		public void BeginInit()
		{
		}

		/// <summary>
		/// Raises BeforeEndInit, then outside design mode moves each tab's content out of
		/// SourceTabControl into hidden containers and hides the tab control, so node selection
		/// replaces tab switching.
		/// </summary>
		public void EndInit()
		{
			BeforeEndInit?.Invoke(this, EventArgs.Empty);

			if (!DesignMode)
			{
				if (SourceTabControl != null)
				{
					pageDic = new Dictionary<string, Control>();
					foreach (TabPage tabPage in SourceTabControl.TabPages)
					{
						// A tab whose only child is a SplitContainer or Panel reuses that control;
						// otherwise a docked Panel is created to hold all of the tab's controls.
						Control testPage = null;
						bool isAddParent = false;
						if (tabPage.Controls.Count == 1)
						{
							testPage = tabPage.Controls[0] as SplitContainer;
							if (testPage == null)
							{
								testPage = tabPage.Controls[0] as Panel;
							}
						}
						if (testPage == null)
						{
							testPage = new Panel();
							testPage.Dock = System.Windows.Forms.DockStyle.Fill;
							isAddParent = true;
						}
						// Adding to the parent's Controls moves the container out of the tab page,
						// since a control has one parent; every container starts hidden and
						// OnAfterSelect shows one.
						SourceTabControl.Parent.Controls.Add(testPage);
						testPage.Visible = false;
						if (isAddParent)
						{
							// The controls are copied to an array first because moving each one
							// removes it from tabPage.Controls during the loop.
							Control[] arrControl = new Control[tabPage.Controls.Count];
							tabPage.Controls.CopyTo(arrControl, 0);
							foreach (Control control in arrControl)
							{
								testPage.Controls.Add(control);
							}
						}
						// A tab without a string Tag still gets a hidden container, but no node
						// can select it.
						string tag = tabPage.Tag as string;
						if (tag != null)
						{
							pageDic.Add(tag, testPage);
						}
					}
					SourceTabControl.Visible = false;
				}
				// Owner drawing is turned on only with UseDefaultOwnerDraw and an ImageList both
				// present.
				if (UseDefaultOwnerDraw && ImageList != null)
				{
					DrawMode = TreeViewDrawMode.OwnerDrawAll;
				}
			}

			// Runs in design mode too; it subscribes the drag handler only if AllowDrop is already
			// true at this point.
			SupportDragScroll();

			AfterEndInit?.Invoke(this, EventArgs.Empty);
		}

		[Browsable(true)]
		[Description("BeginEditList、EndEditList時に各種通知を行わない場合はtrueを設定します")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IgnoreNotifyOnEditListMethods { get; set; }

		/// <summary>
		/// Makes DoSearch and TryAddSearchClone show every match as a flat root instead of keeping
		/// matches under matching ancestors.
		/// </summary>
		internal bool TemporaryRemoveWhenAddSearchResult { get; set; }

		/// <summary>
		/// Only message number 8270 gets special handling; every other message goes straight to the
		/// base. That message is swallowed while a BeginUpdate count is open, or while an EditList
		/// pass holds a search text with IgnoreNotifyOnEditListMethods set. Otherwise it is
		/// processed, and a NullReferenceException thrown from one of the TreeNode getters listed
		/// in IsDetachedTreeNodeAccess is passed to ReportSwallowedException and answered with a
		/// zero result instead of propagating.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			int msg = m.Msg;
			if (msg != 258)
			{
				if (msg == 8270)
				{
					if (callBeginEditCount > 0)
					{
						return;
					}
					if (IgnoreNotifyOnEditListMethods && !string.IsNullOrEmpty(TemporarySearchText))
					{
						return;
					}

					// TreeView に attach されていないノードへのアクセスで発生する
					// NullReferenceException は握り潰す。
					try
					{
						base.WndProc(ref m);
					}
					catch (NullReferenceException ex) when (IsDetachedTreeNodeAccess(ex))
					{
						ObvoNix.Util.ControlUtils.ReportSwallowedException(ex);
						m.Result = IntPtr.Zero;
					}
					return;
				}
			}
			base.WndProc(ref m);
		}

		// TreeView に attach されていないノードのプロパティ取得で発生した例外かどうかを判定する
		private static bool IsDetachedTreeNodeAccess(NullReferenceException e)
		{
			// Decides by the method that threw: it must be declared on TreeNode and be one of five
			// property getters; any other site makes the filter false and the exception
			// propagates.
			System.Reflection.MethodBase site = e.TargetSite;
			if (site == null || site.DeclaringType != typeof(TreeNode)) return false;

			string m = site.Name;
			if (m == "get_Handle" || m == "get_Bounds" || m == "get_RowBounds"
				|| m == "get_NextNode" || m == "get_PrevNode")
				return true;
			return false;
		}

		/// <summary>
		/// A node counts as detached when it has no TreeView or, for a root node, when the
		/// collection slot at its Index holds a different node; child nodes that have a TreeView
		/// are treated as attached. DrawNodeDefault skips detached nodes.
		/// </summary>
		private static bool isDetachedNode(TreeNode node)
		{
			TreeView treeView = node.TreeView;
			if (treeView == null) return true;

			if (node.Parent != null) return false;
			int index = node.Index;
			return index < 0 || index >= treeView.Nodes.Count || !ReferenceEquals(treeView.Nodes[index], node);
		}

		/// <summary>
		/// Hides every page, then shows only the one keyed by the selected node's string Tag; a
		/// non-string Tag or an unknown key leaves all pages hidden.
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			if (SourceTabControl != null)
			{
				foreach (KeyValuePair<string, Control> pair in pageDic)
				{
					pair.Value.Visible = false;
				}

				string tag = SelectedNode?.Tag as string;
				Control control = (tag != null && pageDic.ContainsKey(tag)) ? pageDic[tag] : null;
				if (control != null)
				{
					control.Visible = true;
				}
			}
		}


		/// <summary>
		/// ドラッグ時のスクロール有効化
		/// </summary>
		public void SupportDragScroll()
		{
			if(AllowDrop)
            {
				DragOver += new DragEventHandler(_DragOver);
			}
		}

		/// <summary>
		/// スクロールを制御
		/// </summary>
		public void Scroll()
		{
			// マウス位置の取得
			Point p = PointToClient(Cursor.Position);

			// 枠のチェック
			int scrollRange = ItemHeight / 3;
			// The edge band is a third of ItemHeight: with ItemHeight 18 it is 6, so with Height
			// 200 a cursor below y 194 sends WM_VSCROLL with wParam 1 and one above y 6 sends
			// wParam 0. Since this runs on every DragOver, holding the cursor in a band keeps
			// scrolling one step per event.
			if (p.Y + scrollRange > this.Height)
			{
				SendMessage(this.Handle, WM_VSCROLL, (IntPtr)1, (IntPtr)0);
				return;
			}

			if (p.Y < scrollRange)
			{
				SendMessage(this.Handle, WM_VSCROLL, (IntPtr)0, (IntPtr)0);
			}
		}

		/// <summary>
		/// OnDragのイベント化
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _DragOver(object sender, DragEventArgs e)
        {
			Scroll();
		}


		/// <summary>
		/// スクロール座標を取得
		/// </summary>
		/// <returns></returns>
		public Point GetScrollPosition()
		{
			// Reads the native scroll bar positions, X from the horizontal bar and Y from the
			// vertical one.
			return new Point(GetScrollPos(this.Handle, SB_HORZ), GetScrollPos(this.Handle, SB_VERT));
		}

		/// <summary>
		/// スクロール座標を設定
		/// </summary>
		/// <param name="scrollPos"></param>
		/// <param name="redraw"></param>
		public void SetScrollPosition(Point scrollPos, bool redraw = true)
		{
			// Sets the scroll bar positions only; the redraw flag is passed to both calls.
			SetScrollPos(this.Handle, SB_HORZ, scrollPos.X, redraw);
			SetScrollPos(this.Handle, SB_VERT, scrollPos.Y, redraw);
		}

		/// <summary>
		/// Set only by AppendChildCounter(bool) and never cleared; once on, the label-edit handlers
		/// strip the counter before editing and put it back afterwards.
		/// </summary>
		private bool isAppendChildCounter = false;// フォルダのカウンタ表示制御用
		private bool isFolderCount = false;// フォルダ下の数表示を変更する

		/// <summary>
		/// 子階層の数をカウントする
		/// </summary>
		public void AppendChildCounter(bool foldercount = false)
		{
			// Passing null starts from the root collection, so every node that has descendants
			// gets a counter.
			isAppendChildCounter = true;
			isFolderCount = foldercount;
			AppendChildCounter(null);
		}

		public void AppendChildCounters(List<TreeNode> inNodeList)
		{
			if (!isAppendChildCounter)
			{
				return;
			}
			foreach (TreeNode node in inNodeList)
			{
				AppendChildCounter(node);
			}
		}

		/// <summary>
		/// 子階層もカウントする
		/// </summary>
		/// <param name="node"></param>
		public int AppendChildCounter(TreeNode node)
		{
			// Returns the number of descendants: the direct children plus each child's own total,
			// while folder counts direct children that have children. Example: N has children X
			// and Y, and Y has three children; Y becomes "Y (3)   ", N totals 2 + 0 + 3 = 5 with
			// folder 1 and becomes "N (5)   ", or "N (1:5)   " with folder counting. Nodes with no
			// descendants keep their text.
			int total = 0;
			int folder = 0;
			var nodes = (node == null) ? Nodes : node.Nodes;
			total = nodes.Count;
			foreach (TreeNode n in nodes)
			{
				if (n.Nodes.Count > 0)
				{
					folder += 1;
				}
				total += AppendChildCounter(n);
			}
			if (total > 0 && node != null)
			{
				string oldCounter = ")   ";
				// The label is Name, or Text when Name is empty.
				var label = node.Name;
				if (label == "")
					label = node.Text;
				// An existing counter is cut by removing the trailing ")   " and then everything
				// from the last space: "N (5)   " becomes "N (5" and then "N". This replaces the
				// Name-based label, so the text before the old counter wins.
				if (node.Text.EndsWith(oldCounter)) {
					label = node.Text.Substring(0, node.Text.Length - oldCounter.Length);
					int nrBackSpaceLabelIndex = label.LastIndexOf(' ');
					label = node.Text.Substring(0, nrBackSpaceLabelIndex);
				}

				if (isFolderCount) {
					node.Text = string.Format("{0} ({1}:{2}{3}", label, folder, total, oldCounter);

				}
				else {
					node.Text = string.Format("{0} ({1}{2}", label, total, oldCounter);
				}
			}
			return total;
		}

		/// <summary>
		/// In double-click label edit mode the DoubleClick event is not raised.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if (!IsMouseDoubleClickLabelEdit)
			{
				base.OnDoubleClick(e);
			}
		}

		/// <summary>
		/// The check icon is placed by getChecBoxIcon at the right end of a row spanning the client
		/// width; a click inside it flips the check state, sets iconImageClicked so the next label
		/// edit, expand or collapse is cancelled, and calls ClickCheckBoxIcon. The unselected icon
		/// is used only for its geometry.
		/// </summary>
		private bool CheckNodeCheckBox(TreeNodeMouseClickEventArgs e)
		{
			if (!CheckBoxes) return false;

			int iconOffset = 0;

			// Nodeの描画行を取得
			Rectangle rowRc = new Rectangle(0, e.Node.Bounds.Y, ClientSize.Width, e.Node.Bounds.Height);
			
			// アイコンの表示位置を取得
			Rectangle iconRc = new Rectangle(rowRc.X - iconOffset, rowRc.Y, rowRc.Width, rowRc.Height);

			var icon = getChecBoxIcon(e.Node, iconRc, false);
			iconOffset += icon.Item2.Width;
			
			// チェックボックスをクリックされていたら値を変更
			if (icon.Item2.Contains(e.Location))
			{
				ChangeNodeChecked(e.Node);

				iconImageClicked = true;
				if (ClickCheckBoxIcon != null)
				{
                    ClickCheckBoxIcon(e, GetClickNodes(e.Node));
				}
				return true;
			}

			return false;
		}

		
		/// <summary>
		/// Set by a label double-click to stop the delayed toggle queued by the first click; the
		/// worker in ToggleNodeAsync reads and clears it.
		/// </summary>
		protected bool isCancelToggleNode;
		/// <summary>
		/// Lets the edit restarted by BeginEdit pass OnBeforeLabelEdit once; that pass clears it
		/// again.
		/// </summary>
		private bool isFolderLabelEdit;
		/// <summary>
		/// Reset at each click, set on a check icon hit, and consumed by the next
		/// OnBeforeLabelEdit, OnBeforeExpand or OnBeforeCollapse, which cancel that action.
		/// </summary>
		protected bool iconImageClicked;

		/// <summary>
		/// Nodes with a FolderTag or children go through the check icon, delayed toggle, label and
		/// image branches; any other node only gets the check icon test.
		/// </summary>
		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);
			TreeNode node = e.Node;
			iconImageClicked = false;

			if (node != null)
			{
				var tag = node.Tag as FolderTag;
				if (tag != null || node.Nodes.Count > 0)
				{
					if (CheckNodeCheckBox(e))
					{
						return;
					}

					if (IsMouseDoubleClickLabelEdit)
					{
						// The toggle runs after a 300 ms delay so a double-click on the label can
						// cancel it before it happens.
						ToggleNodeAsync(node);
						return;
					}

					TreeViewHitTestInfo oHitInfo = HitTest(e.Location);
					if ((oHitInfo.Location & TreeViewHitTestLocations.Label) != 0)
					{
						// A click on the already selected folder label with counters on swaps the
						// text back to Name and starts editing at once.
						if (isAppendChildCounter && node == SelectedNode)
						{
							if (!string.IsNullOrEmpty(node.Name))
								node.Text = node.Name;
							node.BeginEdit();
							return;
						}
					}
					else if ((oHitInfo.Location & TreeViewHitTestLocations.Image) != 0)
					{
						// With children the image works as a toggle; the selection is reset to
						// null and set to the node again so the clicked node ends up selected
						// after the toggle.
						if (node.Nodes.Count > 0)
						{
							if (!isCancelToggleNode)
							{
								ToggleNode(node);
								isCancelToggleNode = false;
							}
							SelectedNode = null;            // ノードのクリック後、開ける閉じるアイコンをクリックした時のケアを行う。
							SelectedNode = node;
							return;
						}
						else if (EnableEmptyNodeExpand)
						{
							if (tag != null)
							{
								// 空フォルダ
								tag.isExpanded = !tag.isExpanded;
								// A childless folder only changes its stored flag and icon, then
								// reports the change as an expand or collapse.
								UpdateFolderImage(node);
								AfterExpandedChanged?.Invoke(this, new TreeViewEventArgs(node, tag.isExpanded ? TreeViewAction.Expand : TreeViewAction.Collapse));
							}
							return;
						}
					}
				}
				else
				{
					// チェック処理を実行
					CheckNodeCheckBox(e);
				}
			}
		}

		/// <summary>
		/// Sleeps on a thread-pool thread, then ToggleNode marshals the work back through Invoke. A
		/// set isCancelToggleNode is consumed here, so it cancels exactly one pending toggle.
		/// </summary>
		private async void ToggleNodeAsync(TreeNode inNode)
		{
			await Task.Run(() =>
			{
				System.Threading.Thread.Sleep(300);
				if (isCancelToggleNode)
				{
					isCancelToggleNode = false;
					return;
				}
				ToggleNode(inNode);
			});
		}

		/// <summary>
		/// Goes through this class's Expand and Collapse so that isBeginExpandCollapse lets the
		/// change pass in double-click mode.
		/// </summary>
		private void ToggleNode(TreeNode inNode)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() => { ToggleNode(inNode); }));
			}
			else
			{
				if (inNode.IsExpanded)
				{
					Collapse(inNode);
				}
				else
				{
					Expand(inNode);
				}
			}
		}

		/// <summary>
		/// Double-click label editing needs both IsLabelEdit and IsMouseDoubleClickLabelEdit; in
		/// that mode a double-click that does not start an edit does nothing, and the base handler
		/// is not called.
		/// </summary>
		protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
		{
			TreeViewHitTestInfo oHitInfo = HitTest(e.Location);
			TreeNode node = e.Node;
			iconImageClicked = false;
			// ノードをWクリックした場合はラベル編集を開始させる
			if (IsLabelEdit && IsMouseDoubleClickLabelEdit)
			{
				if ((oHitInfo.Location & TreeViewHitTestLocations.Label) != 0 && node != null)
				{
					NodeLabelEditEventArgs eventArgs = new NodeLabelEditEventArgs(node);

					// BeforeLabelEditInit can cancel the edit here; it is raised again from
					// OnBeforeLabelEdit once BeginEdit starts.
					BeforeLabelEditInit?.Invoke(this, eventArgs);
					if (!eventArgs.CancelEdit)
					{
						// Cancels the toggle queued by the first click; LabelEdit is enabled only
						// for this edit and switched off again in OnAfterLabelEdit.
						isCancelToggleNode = true;
						LabelEdit = true;
						if (node.Tag is FolderTag)
						{
							if (isAppendChildCounter && !string.IsNullOrEmpty(node.Name))
							{
								node.Text = node.Name;
							}
						}
						node.BeginEdit();
						return;
					}

				}
			}
			else
			{
				// Otherwise the check icon is hit-tested as in CheckNodeCheckBox; a hit returns
				// before the base handler, so a double-click on the icon raises no
				// NodeMouseDoubleClick event.
				int iconOffset = 0;

				// Nodeの描画行を取得
				Rectangle rowRc = new Rectangle(0, e.Node.Bounds.Y, ClientSize.Width, e.Node.Bounds.Height);
				// チェックボックス処理
				if (CheckBoxes)
				{
					// アイコンの表示位置を取得
					Rectangle iconRc = new Rectangle(rowRc.X - iconOffset, rowRc.Y, rowRc.Width, rowRc.Height);
					var icon = getChecBoxIcon(e.Node, iconRc, false);
					iconOffset += icon.Item2.Width;

					if (icon.Item2.Contains(e.Location))
					{
						ChangeNodeChecked(e.Node);

						iconImageClicked = true;
						if (ClickCheckBoxIcon != null)
						{
							ClickCheckBoxIcon(e, GetClickNodes(e.Node));
						}
						return;
					}
				}

				// 文字列を押下していない
				if ((oHitInfo.Location & TreeViewHitTestLocations.Label) == 0 && node != null)
				{
					// ノードを持っている
					var tag = node.Tag as FolderTag;
					if (tag != null)
					{
						// ヒットしたのが開閉アイコンだった
						if ((oHitInfo.Location & TreeViewHitTestLocations.Image) != 0)
						{
							// When the node has children the native control owns the expansion, so
							// the tag just copies its current IsExpanded.
							if (node.Nodes.Count > 0)
							{
								// ノードを持っている場合

								// 子ノードが存在していれば、標準機能で展開状態からデータを取得
								tag.isExpanded = node.IsExpanded;
							}
							else if (EnableEmptyNodeExpand)
							{
								// 空フォルダ
								tag.isExpanded = !tag.isExpanded;
								UpdateFolderImage(node);
								AfterExpandedChanged?.Invoke(this, new TreeViewEventArgs(node, tag.isExpanded ? TreeViewAction.Expand : TreeViewAction.Collapse));
							}
						}
					}
				}

				base.OnNodeMouseDoubleClick(e);
			}
		}


		/// <summary>
		/// A FolderTag is unwrapped to its inner tag, repeatedly when nested, a CheckedTag gives
		/// its stored state, and any other tag falls back to TreeNode.Checked.
		/// </summary>
		private SelectedImages GetSelectedImage(TreeNode node, object tag)
		{
			var ftag = tag as FolderTag;
			if (ftag != null)
			{
				return GetSelectedImage(node, ftag.tag);
			}

			var ctag = tag as CheckedTag;
			if (ctag != null)
			{
				return ctag.SelectedImage;
			}

			// 独自でつけたSS以外はデフォルトのクリック処理をみる
			if (!node.Checked)
			{
				return SBTreeView.SelectedImages.CheckOff;
			}
			return SBTreeView.SelectedImages.CheckOn;
		}

		private SelectedImages GetSelectedImage(TreeNode node)
		{
			return GetSelectedImage(node, node.Tag);
		}

		/// <summary>
		/// Only CheckOn counts as checked; CheckBoth and CheckOff both give false.
		/// </summary>
		private bool GetCheck(TreeNode node)
		{
			return (GetSelectedImage(node) == SBTreeView.SelectedImages.CheckOn) ? true : false;
		}

		/// <summary>
		/// Only a CheckedTag, possibly inside a FolderTag, stores the state; for any other tag this
		/// does nothing and TreeNode.Checked alone holds it.
		/// </summary>
		private void SetSelectedImage(TreeNode node, object tag, SelectedImages inSelectedImage)
		{
			var ftag = tag as FolderTag;
			if (ftag != null)
			{
				SetSelectedImage(node, ftag.tag, inSelectedImage);
				return;
			}
			var ctag = tag as CheckedTag;
			if (ctag != null)
			{
				ctag.SelectedImage = inSelectedImage;
			}
		}

		protected void SetSelectedImage(TreeNode node, SelectedImages inSelectedImage)
		{
			SetSelectedImage(node, node.Tag, inSelectedImage);
		}

		/// <summary>
		/// ノードのチェック状態を反転する
		/// （検索中の場合、検索元のノードの状態も併せて変更）
		/// </summary>
		/// <param name="node"></param>
		protected virtual void ChangeNodeChecked(TreeNode node)
		{
			// Example: a CheckedTag in CheckBoth makes GetCheck false, so Checked becomes true and
			// the tag becomes CheckOn. During a search the same state is copied to the source
			// node, so it survives the next rebuild of the clones.
			node.Checked = !GetCheck(node);
			SetSelectedImage(node, node.Checked?SelectedImages.CheckOn: SelectedImages.CheckOff);
			if (IsSearching)
			{
				TreeNode nodeData;
				if (DictionaryResultToSource != null && DictionaryResultToSource.TryGetValue(node, out nodeData))
				{
					nodeData.Checked = node.Checked;
					SetSelectedImage(nodeData, node.Checked ? SelectedImages.CheckOn : SelectedImages.CheckOff);
				}
				return;
			}
		}

		/// <summary>
		/// Virtual so a subclass can report more nodes, such as a selection group, to
		/// ClickCheckBoxIcon.
		/// </summary>
		protected virtual List<TreeNode> GetClickNodes(TreeNode clickNode)
		{
			return new List<TreeNode> { clickNode };
		}

		/// <summary>
		/// An empty label is rejected; a null label, which the control gives when the text was not
		/// changed, goes to the else branch. For FolderTag nodes the new label becomes Name and
		/// Text, and with counters on the counter is re-added and the edit cancelled so the control
		/// does not overwrite Text with the bare label.
		/// </summary>
		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			LabelEditing = false;
			if (e.Label == "")
			{
				e.CancelEdit = true;
				base.OnAfterLabelEdit(e);
			}
			else
			{
				base.OnAfterLabelEdit(e);
				if (IsLabelEdit && IsMouseDoubleClickLabelEdit)
				{
					LabelEdit = false;
				}
				var node = e.Node;
				if (node.Tag is FolderTag)
				{
					if (!e.CancelEdit && !string.IsNullOrEmpty(e.Label))
					{
						node.Name = node.Text = e.Label;
					}
					if (isAppendChildCounter)
					{
						// 表示をもとに戻す
						AppendChildCounter(node);
						e.CancelEdit = true;
					}
				}

			}
		}

		/// <summary>
		/// Edits right after a check icon click are cancelled. With counters on, a FolderTag edit
		/// is cancelled and restarted through BeginEditAsync, which shows Name without the counter
		/// and sets isFolderLabelEdit so the second pass reaches the base handler.
		/// </summary>
		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			LabelEditing = true;

			BeforeLabelEditInit?.Invoke(this, e);

			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.CancelEdit = true;
			}

			if (e.CancelEdit)
			{
				return;
			}

			if (!isFolderLabelEdit && isAppendChildCounter)
			{
				var node = e.Node;
				if (node != null && node.Tag is FolderTag)
				{
					e.CancelEdit = true;
					BeginEditAsync(node);
					return;
				}
			}
			isFolderLabelEdit = false;
			base.OnBeforeLabelEdit(e);
		}

		/// <summary>
		/// Task.Run defers the new edit until the cancelled one has returned; BeginEdit then
		/// marshals back to the UI thread through Invoke.
		/// </summary>
		private async void BeginEditAsync(TreeNode inNode)
		{
			await Task.Run(() =>
			{
				BeginEdit(inNode);
			});
		}

		private void BeginEdit(TreeNode inNode)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() => { BeginEdit(inNode); }));
				return;
			}

			isFolderLabelEdit = true;
			if (!string.IsNullOrEmpty(inNode.Name))
				inNode.Text = inNode.Name;
			inNode.BeginEdit();
		}

		/// <summary>
		/// In double-click label edit mode any collapse not started by this class's Collapse is
		/// cancelled, so the plus/minus glyph and the keyboard do not collapse nodes; ToggleNode
		/// goes through Collapse instead.
		/// </summary>
		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.Cancel = true;
			}
			if (IsMouseDoubleClickLabelEdit && !isBeginExpandCollapse)
			{
				e.Cancel = true;
			}
			base.OnBeforeCollapse(e);
		}

		/// <summary>
		/// Keeps FolderTag.isExpanded in step with the native state, updates the folder icons and
		/// raises AfterExpandedChanged; OnAfterExpand below mirrors this.
		/// </summary>
		protected override void OnAfterCollapse(TreeViewEventArgs e)
		{
			base.OnAfterCollapse(e);
			var node = e.Node;
			var tag = node.Tag as FolderTag;
			if (tag != null && node.IsExpanded != tag.isExpanded)
			{
				tag.isExpanded = node.IsExpanded;
			}
			// フォルダアイコンを表示する場合は開閉によるアイコン変更処理を行う
			UpdateFolderImage(node);
			AfterExpandedChanged?.Invoke(this, e);
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.Cancel = true;
			}
			if (IsMouseDoubleClickLabelEdit && !isBeginExpandCollapse)
			{
				e.Cancel = true;
			}
			base.OnBeforeExpand(e);
		}

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			var node = e.Node;
			var tag = node.Tag as FolderTag;
			if (tag != null && node.IsExpanded != tag.isExpanded)
			{
				tag.isExpanded = node.IsExpanded;
			}
			UpdateFolderImage(node);
			AfterExpandedChanged?.Invoke(this, e);
		}
		/// <summary>
		/// True only while Expand or Collapse below runs the native call, which lets OnBeforeExpand
		/// and OnBeforeCollapse pass in double-click mode.
		/// </summary>
		bool isBeginExpandCollapse = false;
		/// <summary>
		/// Does nothing for a node that is already expanded; the stored FolderTag flag is set after
		/// the native call.
		/// </summary>
		public void Expand(TreeNode inNode)
		{
			if (!inNode.IsExpanded)
			{
				isBeginExpandCollapse = true;
				inNode.Expand();
				isBeginExpandCollapse = false;
				var tag = inNode.Tag as FolderTag;
				if (tag != null)
				{
					tag.isExpanded = true;
				}
			}
		}
		public void Collapse(TreeNode inNode)
		{
			if (inNode.IsExpanded)
			{
				isBeginExpandCollapse = true;
				inNode.Collapse(true);
				isBeginExpandCollapse = false;
				var tag = inNode.Tag as FolderTag;
				if (tag != null)
				{
					tag.isExpanded = false;
				}
			}
		}

		/// <summary>
		/// Null gives false; a node with children reports its native state, and a childless node
		/// reports its FolderTag flag, or false without a FolderTag.
		/// </summary>
		public static bool isExpanded(TreeNode inNode)
		{
			if (inNode == null)
			{
				return false;
			}
			if (inNode.Nodes.Count > 0)
			{
				return inNode.IsExpanded;
			}
			var tag = inNode?.Tag as FolderTag;
			return (tag != null && tag.isExpanded);
		}

		/// <summary>
		/// Each key pair applies only when both of its keys are set; the first pair sets ImageKey
		/// and SelectedImageKey together, and the second then overrides SelectedImageKey. Nodes
		/// without a FolderTag, and null, are left alone.
		/// </summary>
		public static void UpdateFolderImage(TreeNode inNode)
		{
			var tag = inNode?.Tag as FolderTag;
			if (!string.IsNullOrEmpty(tag?.imageKey)){
				if (!string.IsNullOrEmpty(tag?.expandedImageKey))
				{
					inNode.ImageKey = inNode.SelectedImageKey = isExpanded(inNode) ? tag.expandedImageKey : tag.imageKey;
				}
			}
			if (!string.IsNullOrEmpty(tag?.selectedImageKey))
			{
				if (!string.IsNullOrEmpty(tag?.expandedSelectedImageKey))
				{
					inNode.SelectedImageKey = isExpanded(inNode) ? tag.expandedSelectedImageKey : tag.selectedImageKey;
				}
			}
		}

		/// <summary>
		/// Returns the caller's value whether or not the node is wrapped in a FolderTag.
		/// </summary>
		public static object getNodeTag(TreeNode inNode)
		{
			if (inNode == null){
				return null;
			}
			var tag = inNode.Tag as FolderTag;
			if (tag != null){
				return tag.tag;
			}
			return inNode.Tag;
		}

		/// <summary>
		/// An existing FolderTag is kept and only its inner tag is replaced, so folder state and
		/// icons survive.
		/// </summary>
		public static void setNodeTag(TreeNode inNode, object inTag)
		{
			if (inNode == null)
			{
				return;
			}
			var tag = inNode.Tag as FolderTag;
			if (tag == null)
			{
				inNode.Tag = inTag;
				return;
			}
			tag.tag = inTag;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.SBTreeView_DrawNode);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Owner drawing is done only when UseDefaultOwnerDraw is set; otherwise the handler leaves
		/// the node to other DrawNode subscribers.
		/// </summary>
		private void SBTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			if (UseDefaultOwnerDraw)
			{
				DrawNodeDefault(e);
			}
		}

		/// <summary>
		/// Paints a full row: background, check icons, node image, dotted connector lines, text and
		/// the drop marker, then sets DrawDefault to false so the system draws nothing over it.
		/// </summary>
		public void DrawNodeDefault(DrawTreeNodeEventArgs e)
		{
			if (e.Node == null)
			{
				return;
			}

			if (isDetachedNode(e.Node)) return;

			// Zero-size bounds come from rows that are not visible and are skipped.
			if (e.Bounds.Width == 0 || e.Bounds.Height == 0)
			{
				return;
			}

			Color backColor = this.BackColor;
			if (!e.Node.BackColor.IsEmpty)
			{
				backColor = e.Node.BackColor;
			}
			backColor = (e.State & TreeNodeStates.Selected) == 0 ? backColor : HighlightBackColor;
			// A row also counts as selected when its background equals HighlightBackColor, for
			// example a node whose own BackColor was set to that color.
			bool selected = ((e.State & TreeNodeStates.Selected) != 0) || (backColor == HighlightBackColor);
			
			// フォーカスを外した場合
			if (ChangeDrawingWhenNotFocusing && selected && !e.Node.TreeView.Focused)
			{
				selected = false;
				backColor = SystemColors.Control;
			}

			// ノードの色が変更される前に行っておくカラーシフトの調整を開放する
			HsvColor.ResetAdjustColorValueParam();

			using (SolidBrush brush = new SolidBrush(backColor))
			{
				e.Graphics.FillRectangle(brush, FullRowSelect ? e.Bounds : e.Node.Bounds);
			}
			// A square one row high just left of the label: Bounds with Left 40, Top 20, Height 18
			// give (22, 20, 18, 18); with 16-pixel images the inflate below uses (16 - 18) / 2 =
			// -1 and shrinks it to (23, 21, 16, 16).
			Rectangle imgRect = new Rectangle(e.Node.Bounds.Left - e.Node.Bounds.Height, e.Node.Bounds.Top, e.Node.Bounds.Height, e.Node.Bounds.Height);

			// Check icons are drawn first; their width is taken off the text width further down.
			int iconOffset = DrawNodeIcons(e, selected).Width;
			int lineWidth = 0;

			if (DrawMode == TreeViewDrawMode.OwnerDrawAll && ImageList != null)
			{
				// A root node with empty text gets no image.
				if (e.Node.Parent != null || !string.IsNullOrEmpty(e.Node.Text))
				{
					int h = (ImageList.ImageSize.Height - e.Node.Bounds.Height) / 2;
					imgRect.Inflate(h, h);

					Image image = null;

					int index = selected ? e.Node.SelectedImageIndex : e.Node.ImageIndex;
					string key = selected ? e.Node.SelectedImageKey : e.Node.ImageKey;

					// A key wins over an index; an ImageList key not yet in ImageDic is copied in
					// on first draw, and an index is cached under its decimal string.
					if (!string.IsNullOrEmpty(key))
					{
						if (ImageDic.ContainsKey(key))
						{
							image = ImageDic[key];
						}
						else if (ImageList.Images.ContainsKey(key))
						{

							SetImage(key, ImageList.Images[key] as Bitmap);
							image = ImageDic[key];
						}
					}
					else if ((0 <= index) && (index < ImageList.Images.Count))
					{
						key = index.ToString();
						if (!ImageDic.ContainsKey(key))
						{
							SetImage(key, ImageList.Images[index] as Bitmap);
						}
						image = ImageDic[key];
					}

					if (image != null)
					{
						if (selected && ReverseDrawSelectedImage)
						{
							image = getSelectedImage(key, image as Bitmap);
						}
						// DrawImage runs under a lock on the bitmap, and any exception it throws
						// is discarded so the rest of the row is still drawn.
						try
						{
							lock (image)
							{
								e.Graphics.DrawImage(image, imgRect);
							}
						}
						catch (Exception)
						{

						}
					}
				}
			}

			if (e.Node.Parent != null)
			{
				if (ShowLines)
				{
					// The connector column sits half a row left of the image: with imgRect.X 22
					// and row height 18, sx is 13 and sy is the row's middle.
					int sx = imgRect.X - (e.Bounds.Height) / 2 - lineWidth;
					int sy = imgRect.Y + (e.Bounds.Height) / 2 - lineWidth;
					using (Pen pen = new Pen(Color.DarkGray, 1.0f))
					{
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
						//横棒
						e.Graphics.DrawLine(pen, sx, sy, imgRect.X - 1, sy);

						// For the last sibling the vertical line stops at the row's middle;
						// otherwise it runs to the bottom to reach the next sibling.
						if (e.Node.NextNode == null)
						{
							//縦棒(親から自分まで)
							e.Graphics.DrawLine(pen, sx, imgRect.Y, sx, sy);
						}
						else
						{
							//縦棒(親から自分以降まで)
							e.Graphics.DrawLine(pen, sx, imgRect.Y, sx, imgRect.Bottom);
						}

						//親の縦線
						for (TreeNode tmp = e.Node.Parent; (tmp != null) && (tmp.Parent != null); tmp = tmp.Parent)
						{
							// Each ancestor below root level that has a next sibling gets a
							// full-height line through this row at its own connector column, one
							// and a half rows left of its label.
							if (tmp.NextNode != null)
							{
								sx = tmp.Bounds.Left - (e.Bounds.Height) - e.Bounds.Height / 2 - lineWidth;
								e.Graphics.DrawLine(pen, sx, e.Bounds.Y, sx, e.Bounds.Bottom);
							}
						}
					}
				}
			}

			// 文字列描画 ここから
			if (!e.Node.IsEditing)
			{
				var foreColor = this.ForeColor;
				if (!e.Node.ForeColor.IsEmpty)
				{
					foreColor = e.Node.ForeColor;
				}
				// Grayed overrides the selection color, and an unfocused control with
				// ChangeDrawingWhenNotFocusing overrides both.
				foreColor = selected ? HighlightForeColor : foreColor;
				// 選択不可項目
				if ((e.State & TreeNodeStates.Grayed) != 0)
				{
					foreColor = Color.Gray;
				}
				// フォーカスを外した場合
				if (ChangeDrawingWhenNotFocusing && !e.Node.TreeView.Focused)
				{
					foreColor = this.ForeColor;
				}

				//スクロールによる塗りつぶし残り(右端)を解消するためnode.Boundsを使って文字サイズを取得しない。
				Rectangle textRect = e.Node.Bounds;
				// The text box runs from the node's left edge to the row end minus the icon width:
				// row width 300, offset 40 and a 24-pixel icon give 236; longer text is cut with
				// an ellipsis.
				int left = Math.Abs(textRect.Left - e.Bounds.Left);
				textRect.Width = e.Bounds.Width - left - iconOffset;
				System.Windows.Forms.TextRenderer.DrawText(e.Graphics, e.Node.Text, this.Font, textRect, foreColor,
					TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
			}
			// ここまで

			DrawDropTargetNode(e);

			e.DrawDefault = false;
		}

		/// <summary>
		/// Same geometry as DrawNodeIcons without drawing: the CheckOn icon rectangle, or a zero
		/// rectangle when CheckBoxes is off.
		/// </summary>
		public Rectangle GetIconBounds(Rectangle nodeBounds)
		{
			int iconOffset = 0;
			Rectangle r = new Rectangle(0, 0, 0, 0);
			if (CheckBoxes)
			{
				Rectangle iconRc = new Rectangle(nodeBounds.X - iconOffset, nodeBounds.Y, nodeBounds.Width, nodeBounds.Height);
				var item = getChecBoxIcon(SelectedImages.CheckOn, iconRc, false);
				iconOffset += item.Item2.Width;
				r = item.Item2;
			}
			r.Width = iconOffset;
			return r;
		}

		/// <summary>
		/// Always measures, whether or not CheckBoxes is set.
		/// </summary>
		public Rectangle GetCheckBoxIconBounds(Rectangle nodeBounds)
		{
			return getChecBoxIcon(SelectedImages.CheckOn, nodeBounds, true).Item2;
		}

		/// <summary>
		/// Places the icon 2 pixels from the right edge and centres it vertically: with bounds (0,
		/// 20, 300, 18) and a 16x16 icon the result is (282, 21, 16, 16).
		/// </summary>
		protected Tuple<Bitmap, Rectangle> getChecBoxIcon(SelectedImages selectedImage, Rectangle nodeBounds, bool selected)
		{
			Bitmap icon;
			switch (selectedImage)
			{
				case SelectedImages.CheckOn:
					icon = Resources._24_check_on;
					break;
				case SelectedImages.CheckOff:
					icon = Resources._24_check_off;
					break;
				default:
					// CheckBox.ThreeStateのアイコンを登録しておくこと
					icon = Resources._24_check_both;
					break;
			}

			Size iconSize = icon.Size;

			Rectangle r = new Rectangle(
				nodeBounds.Left + nodeBounds.Width - iconSize.Width - 2,
				nodeBounds.Top + ((nodeBounds.Height - iconSize.Height) / 2),
				iconSize.Width, iconSize.Height);

			// 描画位置が左端を突破した場合、空の領域を返す
			if (r.Left - iconSize.Width < 0)
			{
				// When the icon would sit closer to the left edge than one icon width, an empty
				// rectangle is returned, so hit tests miss and nothing visible is drawn.
				return new Tuple<Bitmap, Rectangle>(icon, new Rectangle(0, 0, 0, 0));
			}

			if (selected)
			{
				// The selected look is a recolored copy cached per check state.
				icon = getSelectedIconImage(selectedImage, icon);
			}

			return new Tuple<Bitmap, Rectangle>(icon, r);
		}

		/// <summary>
		/// Virtual so a subclass can choose a different icon state for a node.
		/// </summary>
		protected virtual Tuple<Bitmap, Rectangle> getChecBoxIcon(TreeNode node, Rectangle nodeBounds, bool selected)
		{
			return getChecBoxIcon(GetSelectedImage(node), nodeBounds, selected);
		}

		/// <summary>
		/// The recolored copy from HsvColor.ChangeColor is made once per image key and reused for
		/// every later draw of that key.
		/// </summary>
		private Bitmap getSelectedImage(string imageName, Bitmap image)
		{
			if (selectedImages.ContainsKey(imageName))
			{
				return selectedImages[imageName];
			}

			Bitmap selectedImage = HsvColor.ChangeColor(image, Color.White);
			selectedImages.Add(imageName, selectedImage);

			return selectedImage;
		}

		private Bitmap getSelectedIconImage(SelectedImages selectedImage, Bitmap image)
		{
			if (selectedIconImages.ContainsKey(selectedImage))
			{
				return selectedIconImages[selectedImage];
			}

			Bitmap selectedImageBmp = HsvColor.ChangeColor(image, Color.White);
			selectedIconImages.Add(selectedImage, selectedImageBmp);

			return selectedImageBmp;
		}

		/// <summary>
		/// Drops a draw request for a node whose drawing is already in progress, so handlers that
		/// cause a nested redraw of the same node do not recurse.
		/// </summary>
		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			if (drawingNodeList.Contains(e.Node))
			{
				return;
			}

			drawingNodeList.Add(e.Node);
			base.OnDrawNode(e);
			drawingNodeList.Remove(e.Node);
		}

		public enum Visibles
		{
			Open = 0,
			HalfOpen,
			Close,
		}

		/// <summary>
		/// Prev draws a line at the row's top, Next at its bottom, ParentNext at the bottom
		/// starting from the parent's indent, and Child draws a box around a collapsed row or an
		/// indented line under an expanded one. None draws nothing.
		/// </summary>
		public void DrawDropTargetNode(DrawTreeNodeEventArgs e)
		{
			if (e.Node != DropNode || DropNode == null) return;

			using (var pen = new Pen(DropTargetLineColor))
			{
				var rc = e.Node.Bounds;
				int left = rc.Left - rc.Height;
				int bottom = rc.Bottom - 1;
				switch (DropPosition)
				{
					case DropTargetPosition.Prev:
						bottom = rc.Top;
						break;
					case DropTargetPosition.ParentNext:
						if (e.Node.Parent != null)
						{
							left = e.Node.Parent.Bounds.Left - rc.Height;
						}
						break;
					case DropTargetPosition.Child:
						if (!isExpanded(e.Node))
						{
							e.Graphics.DrawRectangle(pen, left, rc.Top, e.Bounds.Width - left - 1, rc.Height - 1);
							return;
						}
						left += rc.Height;
						break;
					case DropTargetPosition.Last:
						// The left edge comes from the first root node, while the line stays at
						// the bottom of DropNode's own row.
						rc = Nodes[0].Bounds;
						left = rc.Left - rc.Height;
						break;
					case DropTargetPosition.Next:
						break;
					default:    // None, etc..
						return;
				}
				e.Graphics.DrawLine(pen, left, bottom, this.Width, bottom);
			}
		}

		/// <summary>
		/// Draws the check icon when CheckBoxes is set and returns its rectangle, whose width the
		/// caller uses as the icon offset; without check boxes it returns an empty rectangle.
		/// </summary>
		public Rectangle DrawNodeIcons(DrawTreeNodeEventArgs e, bool selected)
		{
			int iconOffset = 0;
			Rectangle r = new Rectangle(0, 0, 0, 0);
			if (CheckBoxes)
			{
				Rectangle iconRc = new Rectangle(e.Bounds.X - iconOffset, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

				var item = getChecBoxIcon(e.Node, iconRc, selected);
				e.Graphics.DrawImage(item.Item1, item.Item2);
				iconOffset += item.Item2.Width;
				r = item.Item2;
			}
			r.Width = iconOffset;
			return r;
		}

		/// <summary>
		/// Draws the check icon regardless of CheckBoxes and returns where it was drawn.
		/// </summary>
		public Rectangle DrawNodeCheckBoxIcon(DrawTreeNodeEventArgs e, bool selected)
		{
			// Nodeのパディング部分から描画開始
			Rectangle iconRc = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

			// チェックボックスのサイズから表示位置を取得
			var item = getChecBoxIcon(e.Node, iconRc, selected);

			// ビットマップ画像のチェックボックスを描画する
			e.Graphics.DrawImage(item.Item1, item.Item2);

			return item.Item2;
		}

		/// <summary>
		/// Open BeginUpdate calls; WndProc swallows one message while this is above zero.
		/// </summary>
		private int callBeginEditCount;

		/// <summary>
		/// 再描画を抑止する
		/// </summary>
		public void BeginUpdate()
		{
			// Hides TreeView.BeginUpdate rather than overriding it, so calls through a TreeView
			// reference skip the counter; each call must be matched by this class's EndUpdate.
			callBeginEditCount++;
			base.BeginUpdate();
		}

		/// <summary>
		/// 再描画を行う
		/// </summary>
		public void EndUpdate()
		{
			callBeginEditCount--;
			base.EndUpdate();
		}

		/// <summary>
		/// Overwrites both directions for this node and id.
		/// </summary>
		public void SetNodeId(TreeNode inNode, Guid inId)
		{
			nodeIdDic[inNode] = inId;
			idNodeDic[inId] = inNode;
		}

		/// <summary>
		/// Pre-order flattening: with ignoreCloseFolder false it descends into every node that has
		/// children, with true only into expanded nodes.
		/// </summary>
		public static List<TreeNode> ParseNodes(TreeNodeCollection col, bool ignoreCloseFolder = false)
		{
			var result = new List<TreeNode>();
			foreach (TreeNode node in col)
			{
				result.Add(node);
				if ((!ignoreCloseFolder && node.Nodes.Count > 0) || node.IsExpanded)
				{
					result.AddRange(ParseNodes(node.Nodes, ignoreCloseFolder));
				}
			}
			return result;
		}

		/// <summary>
		/// Uses ParseNodes with its default argument, descending into every node that has children.
		/// </summary>
		public List<TreeNode> AllNodes(bool ignoreCloseFolder = false)
		{
			return ParseNodes(Nodes);
		}

		/// <summary>
		/// 指定したノード行のみを再描画する
		/// </summary>
		/// <param name="inNode"></param>
		public void InvalidateNodeLine(TreeNode inNode)
		{
			if (inNode != null)
			{
				var rect = inNode.Bounds;
				// X位置を再指定
				rect.X = 0;
				// 横幅を再指定
				rect.Width = this.Width;
				Invalidate(rect);
			}
		}

		/// <summary>
		/// ソートして子ノードは親の元で子として並び直され、ソート前の親の元での親子構造は消えます。
		/// </summary>
		/// <param name="inNodeList"></param>
		/// <returns>ソート前の親に対応する子ノードリストの辞書</returns>
		public Dictionary<TreeNode, List<TreeNode>> SortNode(List<TreeNode> inNodeList)
		{
			// Groups the given nodes by parent, using a throwaway rootNode as the key for
			// top-level nodes, so the returned dictionary uses that key for them.
			TreeNode rootNode = new TreeNode();
			rootNode.ForeColor = ForeColor;
			rootNode.BackColor = BackColor;
			var nodePerParentDic = new Dictionary<TreeNode, List<TreeNode>>();
			foreach (TreeNode node in inNodeList)
			{
				TreeNode parent = (node.Parent == null) ? rootNode : node.Parent;
				if (!nodePerParentDic.ContainsKey(parent))
				{
					nodePerParentDic.Add(parent, new List<TreeNode>());
				}
				nodePerParentDic[parent].Add(node);
			}

			BeginUpdate();
			foreach (var item in nodePerParentDic)
			{
				// Each group is sorted by Text and placed in consecutive slots starting at the
				// lowest index any member held. Example: children C, x, A, B with C, A, B given:
				// the start is 0, A moves to 0, B to 1, C stays at 2, and x ends at 3.
				var nodes = (TreeNodeCollection)((item.Key == rootNode) ? Nodes : item.Key.Nodes);
				int firstIndex = nodes.Count;
				foreach (TreeNode node in item.Value)
				{
					if (firstIndex > node.Index)
					{
						firstIndex = node.Index;
						if (firstIndex == 0)
						{
							break;
						}
					}
				}
				// string.Compare uses the current culture.
				item.Value.Sort((a, b) => string.Compare(a.Text, b.Text));
				for (int index = 0; index < item.Value.Count; index++)
				{
					if (item.Value[index].Index != firstIndex + index)
					{
						item.Value[index].Remove();
						nodes.Insert(firstIndex + index, item.Value[index]);
					}
				}
			}
			EndUpdate();

			return nodePerParentDic;
		}

		/// <summary>
		/// ソートして子ノードは親の元で子として並び直され、ソート前の親の元での親子構造は消えます。
		/// </summary>
		/// <param name="inNodes"></param>
		/// <returns>ソート前の親に対応する子ノードリストの辞書</returns>
		public Dictionary<TreeNode, List<TreeNode>> SortNode(TreeNodeCollection inNodes)
		{
			// Copies first so the caller's collection is not enumerated while SortNode moves its
			// nodes.
			List<TreeNode> nodes = new List<TreeNode>(inNodes.Count);
			foreach (TreeNode node in inNodes)
			{
				nodes.Add(node);
			}
			return SortNode(nodes);
		}

		/// <summary>
		/// Marks key presses handled when DisableKeyboardSearch is set, which stops the native
		/// type-to-find.
		/// </summary>
		private void SBTreeView_KeyPress(object sender, KeyPressEventArgs e)
		{
			e.Handled = DisableKeyboardSearch;
		}

		/// <summary>
		/// During a search the same text, and Name when asked, is copied to the source node so the
		/// change survives the next rebuild of the clones.
		/// </summary>
		public void ChangeNodeText(TreeNode inNode, string inText, bool inIsChangeName = false)
		{
			if (inIsChangeName)
			{
				inNode.Name = inText;
			}
			inNode.Text = inText;

			if (IsSearching)
			{
				TreeNode nodeData;
				if (DictionaryResultToSource.TryGetValue(inNode, out nodeData))
				{
					if (inIsChangeName)
					{
						nodeData.Name = inText;
					}
					nodeData.Text = inText;
				}
				return;
			}
		}

		/// <summary>
		/// Compares upper-cased full paths against every node from ParseNodes. An exact match
		/// returns at once; otherwise the longest node path that is a leading part of the search
		/// path wins, unless inIsSamePathOnly demands an exact match.
		/// </summary>
		public TreeNode FindNode(string inPath, bool inIsSamePathOnly = false)
		{
			List<string> searchPathList = new List<string>(2);
			// 大文字小文字を統一して検索を行う。
			searchPathList.Add(inPath.ToUpper());

			// 一階層以降の時に、PathSeparator区切りでの比較１回のみなので、ドライブ文字でも動作するように修正
			var tempPath = searchPathList[0];
			// With PathSeparator "\" the path "C:\DATA" splits into "C" and "DATA"; since "DATA"
			// does not start with a separator, "C:\\DATA" is tried as well, for trees whose drive
			// node's text already ends with the separator.
			var splittedPath = tempPath.Split(new[] { ":" + PathSeparator }, StringSplitOptions.None);
			if (splittedPath.Length == 2)
			{
				// PathSeparatorが２つ目にある場合には２回区切る比較を行わない
				if (splittedPath[1].Length > 0 && splittedPath[1][0].ToString() != PathSeparator)
				{
					searchPathList.Add(splittedPath[0] + ":" + PathSeparator + PathSeparator + splittedPath[1]);
				}
			}

			TreeNode findNode = null;
			foreach (TreeNode node in ParseNodes(Nodes))
			{
				// 大文字小文字を統一して検索を行う。
				foreach (string searchPath in searchPathList)
				{
					var fullPath = node.FullPath.ToUpper();
					if (fullPath == searchPath)
					{
						// 完全一致
						return node;
					}
					// Only paths no longer than the search path can be a leading part of it.
					if (fullPath.Length <= searchPath.Length)
					{
						// パスに１つ満たないものである場合、
						if ((findNode?.FullPath.Length ?? 0) < fullPath.Length && fullPath == searchPath.Substring(0, fullPath.Length))
						{
							// 今まで出てきた同一パスの中で一番パス長が長いものが最も検索文字列に近い
							findNode = node;
						}
					}
				}
			}
			if (inIsSamePathOnly)
			{
				return null;
			}
			return findNode;
		}

		/// <summary>
		/// Draws a box of PlusMinusSize - 1 centred on the point: with size 9 at (50, 30) it spans
		/// (46, 26, 8, 8). The minus bar is always drawn and the vertical bar only while collapsed;
		/// childless nodes get nothing.
		/// </summary>
		public void DrawPlusMinus(System.Drawing.Graphics inGraphics, Color inBackColor, int inX, int inY, TreeNode inNode)
		{
			if (inNode.Nodes.Count == 0)
			{
				return;
			}

			Rectangle rect = new Rectangle(inX - PlusMinusSize / 2, inY - PlusMinusSize / 2, PlusMinusSize - 1, PlusMinusSize - 1);
			using (SolidBrush brush = new SolidBrush(inBackColor))
			{
				inGraphics.FillRectangle(brush, rect);
			}

			using (Pen pen = new Pen(Color.DarkGray, 1.0f))
			{
				inGraphics.DrawRectangle(pen, rect);

				// 水平線
				inGraphics.DrawLine(pen, rect.Left + 2, inY, rect.Right - 2, inY);
				// 垂直線
				if (!isExpanded(inNode))
				{
					inGraphics.DrawLine(pen, inX, rect.Y + 2, inX, rect.Bottom - 2);
				}
			}
		}

		/// <summary>
		/// Owner-drawn rows are repainted in full after wheel scrolling.
		/// </summary>
		private void SBTreeView_MouseWheel(object sender, MouseEventArgs e)
		{
			if (DrawMode != TreeViewDrawMode.Normal)
			{
				Invalidate();
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;
		/// <summary>
		/// Disposes the two recolored bitmap caches once; disposedValue keeps a second call from
		/// touching them again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					foreach (var pair in selectedIconImages)
					{
						pair.Value.Dispose();
					}
					selectedIconImages.Clear();

					foreach (var pair in selectedImages)
					{
						pair.Value.Dispose();
					}
					selectedImages.Clear();
				}
				
				disposedValue = true;
				base.Dispose(disposing);
			}
		}
		#endregion

		/// <summary>
		/// During a search the visible clone of a source node is invalidated; otherwise the given
		/// node's own bounds are used.
		/// </summary>
		public void InvalidateNode(TreeNode node)
		{
			if (IsSearching)
			{
				TreeNode nodeData;
				if (DictionarySourceToResult.TryGetValue(node, out nodeData))
				{
					Invalidate(nodeData.Bounds);
					return;
				}
			}
			Invalidate(node.Bounds);
		}

		/// <summary>
		/// The source node of the last selection, kept across search transitions by the SearchText
		/// setter.
		/// </summary>
		TreeNode SelectedMasterDatum;
		/// <summary>
		/// Clone-to-source and source-to-clone maps, rebuilt by DoSearch and extended by
		/// TryAddSearchClone.
		/// </summary>
		ConditionalWeakTable<TreeNode, TreeNode> DictionaryResultToSource;
		ConditionalWeakTable<TreeNode, TreeNode> DictionarySourceToResult;
		/// <summary>
		/// State saved by BeginEditList for EndEditList.
		/// </summary>
		private string TemporarySearchText;
		private TreeNode TemporarySelectedNode;

		/// <summary>
		/// Returns the visible clone of a source node, or the node itself when it has no clone.
		/// </summary>
		internal TreeNode GetSearchResult(TreeNode node)
		{
			TreeNode searchResult;
			if (DictionarySourceToResult.TryGetValue(node, out searchResult))
			{
				return searchResult;
			}
			return node;
		}

		/// <summary>
		/// Forgets the search state without touching Nodes, so IsSearching becomes false while the
		/// current nodes stay displayed.
		/// </summary>
		internal void ClearMasterData()
		{
			masterData = null;
			DictionarySourceToResult = null;
			DictionaryResultToSource = null;
			SelectedMasterDatum = null;
		}

		/// <summary>
		/// During a search the root nodes live in masterData, so they are scanned by Name there;
		/// otherwise Nodes is looked up by its Name key.
		/// </summary>
		public TreeNode FindSourceRootByName(string name) {
			if (IsSearching) {
				if (masterData == null) return null;
				foreach (var n in masterData) {
					if (n.Name == name) return n;
				}
				return null;
			}
			if (!Nodes.ContainsKey(name)) {
				return null;
			}
			return Nodes[name];
		}

		/// <summary>
		/// During a search the node joins the source roots in masterData, and a clone is shown only
		/// if it matches; otherwise it goes straight into Nodes.
		/// </summary>
		public void AddRootNodeAwareOfSearch(TreeNode node) {
			if (IsSearching) {
				masterData.Add(node);
				TryAddSearchClone(node, null);
			}
			else {
				Nodes.Add(node);
			}
		}

		/// <summary>
		/// The node always joins the source tree; during a search a matching node also gets a
		/// clone.
		/// </summary>
		public void AddChildNodeAwareOfSearch(TreeNode parent, TreeNode node) {
			parent.Nodes.Add(node);
			if (IsSearching) {
				TryAddSearchClone(node, parent);
			}
		}

		/// <summary>
		/// Only the node itself is tested, and its clone is added without children. The clone goes
		/// under its parent's clone when that parent is mapped, else to the root; in the flat
		/// result mode it always goes to the root.
		/// </summary>
		private void TryAddSearchClone(TreeNode node, TreeNode sourceParent) {
			if (DictionarySourceToResult == null || DictionaryResultToSource == null) {
				return;
			}
			if (NodeCheck == null || string.IsNullOrEmpty(mSearchText)) {
				return;
			}
			if (!NodeCheck(node, mSearchText)) {
				return;
			}

			TreeNode clone = node.Clone() as TreeNode;
			clone.Nodes.Clear();
			DictionarySourceToResult.Add(node, clone);
			DictionaryResultToSource.Add(clone, node);

			if (TemporaryRemoveWhenAddSearchResult) {
				Nodes.Add(clone);
				return;
			}

			TreeNode parentClone;
			if (sourceParent != null
					&& DictionarySourceToResult.TryGetValue(sourceParent, out parentClone)) {
				parentClone.Nodes.Add(clone);
			}
			else {
				Nodes.Add(clone);
			}
		}

		/// <summary>
		/// NodeCheck decides a match for a node and the search text, BeforeSearch can veto DoSearch
		/// by returning false, and AfterSearch runs after every non-trivial SearchText change.
		/// </summary>
		public Func<TreeNode, string, bool> NodeCheck;
		public Func<TreeView, string, bool> BeforeSearch;
		public Action<TreeView, string> AfterSearch;
	}
}
