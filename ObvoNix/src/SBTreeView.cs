/*
 * A Windows Forms TreeView that draws its own rows and adds several features. Each row can carry
 * right-aligned checkbox, lock and eye icons. Folder nodes keep their expand state in a FolderTag,
 * and a shared static FolderStatusManager stores that state by Guid. A search filter swaps Nodes
 * between the original roots and a cloned result tree, and two weak tables link each original to
 * its clone so selection, checks and renames can cross between them. BeginUpdate/EndUpdate keep a
 * nesting counter that WndProc reads to drop reflected notifications, and each EndUpdate re-runs
 * InitializeNode to assign ids and restore stored expansion. EndInit must run once after
 * properties are set, because it builds the TabControl page map, switches the draw mode and hooks
 * drag scrolling.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using ObvoNix.Util;
using ObvoNix.Properties;
using System.Threading.Tasks;
using ObvoNix.WindowsAPI;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

#pragma warning disable CA1416
#pragma warning disable CS8602

namespace ObvoNix
{
	/// <summary>
	/// Implements ISupportInitialize so the designer's EndInit call finishes setup; several
	/// behaviours read properties that must already be set when EndInit runs.
	/// </summary>
	public class SBTreeView:TreeView ,ISupportInitialize
	{
		private const int TVM_SETEXTENDEDSTYLE = 0x112C;
		private const int TVS_EX_DOUBLEBUFFER = 0x0004;
		private const int checkBoxSize = 14;
		private const int SB_HORZ = 0;
		private const int SB_VERT = 1;
		private const int WM_VSCROLL = 0x0115;

		[DllImport("USER32.DLL", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd,int msg,IntPtr wParam,IntPtr lParam);
		[DllImport("USER32.DLL", EntryPoint = "GetScrollPos", CharSet = CharSet.Auto)]
		private static extern int GetScrollPos(IntPtr hWnd, int nBar);
		[DllImport("USER32.DLL", EntryPoint = "SetScrollPos", CharSet = CharSet.Auto)]
		private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

		/// <summary>
		/// Turns on native double buffering each time a window handle is created, before the base
		/// handler raises HandleCreated, so a recreated handle gets the style again.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			//ダブルバッファ有効
			SendMessage(Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
			base.OnHandleCreated(e);
		}

		/// <summary>
		/// Stored in TreeNode.Tag to mark a node as a folder even when it has no children.
		/// isExpanded is the folder's own open flag, used for empty folders that cannot expand
		/// natively. The four image keys choose the icon for each state in UpdateFolderImage. tag
		/// holds the caller's own value, reached through getNodeTag/setNodeTag.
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
		/// Lock is used when CheckNodeLocked is unset; LockParent and UnLock choose other bitmaps
		/// in getLockIcon.
		/// </summary>
		public enum LockStates { Lock, LockParent, UnLock }
		public enum Visibles { Open, HalfOpen, Close }

		/// <summary>
		/// Invoked after a click lands inside the matching icon rectangle; the list comes from
		/// GetClickNodes, which a subclass can widen beyond the clicked node.
		/// </summary>
		public Action<TreeNodeMouseClickEventArgs, List<TreeNode>> ClickCheckBoxIcon;
		public Action<TreeNodeMouseClickEventArgs, List<TreeNode>> ClickLockIcon;
		public Action<TreeNodeMouseClickEventArgs, List<TreeNode>> ClickVisibleIcon;
		/// <summary>
		/// Queried on every paint and icon hit test; when null, nodes are treated as Lock and Open
		/// respectively.
		/// </summary>
		public Func<TreeNode, LockStates> CheckNodeLocked;
		public Func<TreeNode, Visibles> CheckNodeVisibleState;

		/// <summary>
		/// Applied by the constructor only when not empty, so it affects only views created after
		/// it is set.
		/// </summary>
		public static Color DefaultBackColor { get; set; } = Color.Empty;
		public event EventHandler BeforeEndInit;
		public event EventHandler AfterEndInit;
		public event TreeViewEventHandler AfterExpandedChanged;
		/// <summary>
		/// Raised by InitializeNode for each node that has no id yet; without a handler
		/// InitializeNode returns at once.
		/// </summary>
		public event SBTreeViewInitializeNodeIdEventHandler InitializeNodeId;
		public event EventHandler SourceTabControlSelectedIndexChanged;
		public event NodeLabelEditEventHandler BeforeLabelEditInit;
		/// <summary>
		/// Raised while drawing when an image key is missing from ImageDic, giving a handler the
		/// chance to add the bitmap (for example with SetImage) before the lookup is repeated.
		/// </summary>
		public static event SBTreeViewGetAlternateNodeImageEventHandler GetAlternateNodeImage;
		[Browsable(true), Description("キー入力での検索・移動を無効にする"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(false)]
		public bool DisableKeyboardSearch { get; set; }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Guid FSMId { get; set; }
		[DefaultValue(false)]
		public bool UseDefaultOwnerDraw { get; set; }

		#region Field/Property

		/// <summary>
		/// Set in OnBeforeLabelEdit and cleared in OnAfterLabelEdit, so callers can tell whether an
		/// edit is under way.
		/// </summary>
		public bool LabelEditing;
		/// <summary>
		/// Caches of whitened copies used on selected rows, keyed by icon kind and by image key;
		/// Dispose releases both.
		/// </summary>
		private Dictionary<SelectedImages,Bitmap> selectedIconImages = new Dictionary<SelectedImages, Bitmap>(); 
		private Dictionary<String,Bitmap> selectedImages = new Dictionary<String,Bitmap>();
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<String,Bitmap> ImageDic { get; set; } = new Dictionary<String,Bitmap>();
		private bool isInitializeNode = false;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Guid Id;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<TreeNode,Guid> nodeIdDic { get; set; } = new Dictionary<TreeNode, Guid>();
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		Dictionary<Guid,TreeNode> idNodeDic { get; set; } = new Dictionary<Guid, TreeNode>();
		/// <summary>
		/// True only around the native calls inside Expand and Collapse, which lets those calls
		/// pass OnBeforeExpand/OnBeforeCollapse while IsMouseDoubleClickLabelEdit cancels every
		/// other toggle.
		/// </summary>
		private bool isBeginExpandCollapse = false;
		[DefaultValue(false)]
		public bool IsLabelEdit { get; set; } = false;
		[DefaultValue(false)]
		public bool IsMouseDoubleClickLabelEdit { get; set; } = false;
		/// <summary>
		/// Set by a label double click so that the delayed toggle queued by the first click of that
		/// double click is dropped.
		/// </summary>
		protected bool isCancelToggleNode = false;
		[DefaultValue(9)]
		private int PlusMinusSize { get; set; } = 9;
		[DefaultValue(true)]
		public bool EnableEmptyNodeExpand { get; set; } = true;
		/// <summary>
		/// Separate from the base TreeView.CheckBoxes: checkboxes are drawn as images at the row's
		/// right edge and toggled by the click handlers here.
		/// </summary>
		public bool CheckBoxes { get; set; }
		[DefaultValue(false)]
		public bool DrawLockIcon { get; set; } = false;
		[DefaultValue(false)]
		public bool DrawVisibleIcon { get; set; } = false;
		/// <summary>
		/// When set, the image of a selected row is drawn as a whitened copy cached by image key.
		/// </summary>
		[DefaultValue(false)]
		public bool ReverseDrawSelectedImage { get; set; } = false;

		/// <summary>
		/// Turned on by AppendChildCounter(bool); while on, labels carry count suffixes and a
		/// folder's label is reset to its bare Name before editing.
		/// </summary>
		private bool isAppendChildCounter = false;
		private bool isFolderCount = false;
		/// <summary>
		/// Set by the deferred BeginEdit so the second OnBeforeLabelEdit pass for a counted folder
		/// goes through instead of being cancelled again; OnBeforeLabelEdit resets it.
		/// </summary>
		private bool isFolderLabelEdit = false;
		/// <summary>
		/// Set when a click hits a drawn icon, so the next before-expand, before-collapse or
		/// before-label-edit is cancelled and clears it again.
		/// </summary>
		protected bool iconImageClicked = false;
		/// <summary>
		/// Nodes currently inside OnDrawNode, used to skip a nested draw of the same node.
		/// </summary>
		private List<TreeNode> drawingNodeList = new List<TreeNode>();
		private bool disposedValue;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode DropNode { get; set; }
		/// <summary>
		/// Tells DrawDropTargetNode where to draw the insertion marker relative to DropNode.
		/// </summary>
		public enum DropTargetPosition { None, Prev, Next, ParentNext, Child, Last }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DropTargetPosition DropPosition { get; set; }

		/// <summary>
		/// Each color property returns a ControlUtils default while the field is empty, so
		/// assigning Color.Empty brings the default back on the next read.
		/// </summary>
		private Color highlightBackColor = Color.Empty;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color HighlightBackColor
		{
			get
			{
				if (highlightBackColor.IsEmpty)
				{
					highlightBackColor = ControlUtils.DefaultHighlightBackColor;
				}
				return highlightBackColor;
			}
			set
			{
				highlightBackColor = value;
			}
		}
		private Color highlightForeColor = Color.Empty;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color HighlightForeColor
		{
			get
			{
				if (highlightForeColor.IsEmpty)
				{
					highlightForeColor = ControlUtils.DefaultHighlightForeColor;
				}
				return highlightForeColor;
			}
			set
			{
				highlightForeColor = value;
			}
		}
		private Color nonActiveHighlightBackColor = Color.Empty;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color NonActiveHighlightBackColor
		{
			get
			{
				if (nonActiveHighlightBackColor.IsEmpty)
				{
					nonActiveHighlightBackColor = ControlUtils.DefaultNonActiveHighlightBackColor;
				}
				return nonActiveHighlightBackColor;
			}
			set
			{
				nonActiveHighlightBackColor = value;
			}
		}
		private Color nonActiveHighlightForeColor = Color.Empty;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color NonActiveHighlightForeColor
		{
			get
			{
				if (nonActiveHighlightForeColor.IsEmpty)
				{
					nonActiveHighlightForeColor = ControlUtils.DefaultNonActiveHighlightForeColor;
				}
				return nonActiveHighlightForeColor;
			}
			set
			{
				nonActiveHighlightForeColor = value;
			}
		}
		private Color dropTargetLineColor = Color.Empty;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color DropTargetLineColor
		{
			get
			{
				if (dropTargetLineColor.IsEmpty)
				{
					dropTargetLineColor = ControlUtils.DefaultDropTargetLineColor;
				}
				return dropTargetLineColor;
			}
			set
			{
				dropTargetLineColor = value;
			}
		}

		#region ノード検索関係変数
		/// <summary>
		/// The root nodes as they were before the first search; non-null exactly while a search is
		/// active, which is what IsSearching tests.
		/// </summary>
		protected List<TreeNode> masterData = null;
		[Browsable(false)]
		public List<TreeNode> MasterData { get { return masterData; } }
		[Browsable(false)]
		public bool IsSearching { get { return masterData != null; } }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SyncCheckStateOnSearch { get; set; } = false;

		protected string mSearchText;
		/// <summary>
		/// Weak maps between each original node and its clone in the current result tree; every
		/// DoSearch creates new ones, so a node from an older result finds no entry.
		/// </summary>
		private ConditionalWeakTable<TreeNode, TreeNode> DictionarySourceToResult = null;
		private ConditionalWeakTable<TreeNode, TreeNode> DictionaryResultToSource = null;
		/// <summary>
		/// The original node behind the current selection, captured before Nodes is replaced so the
		/// selection can be mapped into the new tree.
		/// </summary>
		private TreeNode SelectedMasterDatum = null;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public String SearchText
		{
			get { return mSearchText; }
			// Assigning runs a search. Only an empty-to-empty assignment returns early, so
			// assigning the same non-empty text repeats the search, which ReSearch relies on.
			set
			{
				// Falls back to a case-insensitive substring match when no NodeCheck is supplied.
				if (NodeCheck == null) { NodeCheck = DefaultSearchMethod; }
				if (String.IsNullOrEmpty(this.mSearchText) && String.IsNullOrEmpty(value))
				{
					return;
				}

				this.mSearchText = value;

				//Nodesへの変更が入る前に紐づけを確定。
				if (this.SelectedNode != null)
				{
					// The selection may be a clone from the previous result, so it is mapped back
					// to its original; a node from the master tree has no entry and is kept as it
					// is.
					SelectedMasterDatum = SelectedNode;
					TreeNode original = null;
					if (DictionaryResultToSource != null)
					{
						if (DictionaryResultToSource.TryGetValue(SelectedMasterDatum, out original))
						{
							SelectedMasterDatum = original;
						}
					}
				}

				//全体の更新処理中フラグを立てる
				BeginUpdate();
				SuspendLayout();

				// Records which way the selection must travel: from results back to the master
				// tree when clearing, from master to a first result, or from an old result to a
				// new one when the text changes.
				string foundSelectStrategy;
				if (String.IsNullOrEmpty(value))
				{
					if (SyncCheckStateOnSearch)
					{
						SyncCheckedResultToMaster();
					}
					// Clearing the search puts the original roots back with their own expand
					// state; masterData is then dropped so IsSearching turns false.
					Nodes.Clear();
					if (masterData != null)
					{
						Nodes.AddRange(masterData.ToArray());
					}
					this.masterData = null;
					foundSelectStrategy = "ResultToMaster";
				}
				else
				{
					foundSelectStrategy = masterData == null ? "MasterToResult" : "ResultToResult";
					if (SyncCheckStateOnSearch && foundSelectStrategy == "ResultToResult")
					{
						SyncCheckedResultToMaster();
					}
					// BeforeSearch may return false to skip filtering, in which case Nodes is left
					// as it was; the selection handling and AfterSearch below still run.
					if (BeforeSearch == null || BeforeSearch(this, this.SearchText))
					{
						DoSearch();
					}
				}

				// Resets every node in the new tree to the view's colors, clearing any per-node
				// colors set on earlier nodes.
				foreach (TreeNode item in AllNodes())
				{
					item.ForeColor = this.ForeColor;
					item.BackColor = this.BackColor;
				}
				ResumeLayout();
				EndUpdate();

				TreeNode selectNode = null;
				if (SelectedMasterDatum != null)
				{
					List<TreeNode> list = new List<TreeNode>();
					// Aggregate with false only collects copies of the new tree's nodes, so this
					// checks by label whether any node with the remembered text is still shown; if
					// none is, the selection is cleared.
					Aggregate(list, Nodes.Cast<TreeNode>(), false);
					if (list.Where(v => v.Text == SelectedMasterDatum.Text).Count() == 0)
					{
						selectNode = null;
					}
					else if (foundSelectStrategy == "MasterToResult")
					{
						TreeNode selectNew = null;
						// Because the remembered node was mapped back to its original first, it is
						// looked up in the freshly built source-to-result map both for a first
						// search and for a changed search.
						if (DictionarySourceToResult != null && DictionarySourceToResult.TryGetValue(SelectedMasterDatum, out selectNew))
						{
							selectNode = selectNew;
						}
					}
					else if (foundSelectStrategy == "ResultToMaster")
					{
						selectNode = SelectedMasterDatum;
					}
					else if(foundSelectStrategy == "ResultToResult")
					{
						TreeNode selectNew = null;
						if (DictionarySourceToResult != null && DictionarySourceToResult.TryGetValue(SelectedMasterDatum, out selectNew))
						{
							selectNode = selectNew;
						}
					}
					SelectedNode = selectNode;
				}

				//ノードが存在しなければ、選択情報をキャンセル
				if (Nodes.Count == 0)
				{
					// With an empty tree the remembered original is forgotten along with the
					// selection.
					SelectedMasterDatum = SelectedNode = null;
				}
				//何も選択されてなければ、現時点ノードを選択する。
				if (SelectedMasterDatum == null && Nodes.Count > 0)
				{
					Nodes[0].EnsureVisible();
					SelectedNode = Nodes[0];
				}
				else
				{
					selectNode?.EnsureVisible();
				}

				//検索後コールバック
				if (AfterSearch != null)
				{
					// Runs after the selection is restored, even when BeforeSearch vetoed the
					// search.
					AfterSearch(this, SearchText);
				}
			}
		}


		#region マスターデータを対象にしたい場合に使用
		/// <summary>
		/// マスターデータ検索関係
		/// </summary>
		public void BeginEditList()
		{
			// Lets callers edit master nodes during a search: the search text is saved and, when a
			// clone is selected, selection moves to its original, which is remembered. EndEditList
			// must follow to rerun the search and select the clone again.
			if (IsSearching)
			{
				TemporarySearchText = this.SearchText;
			}
			else
			{
				TemporarySearchText = null;
			}
			TemporarySelectedNode = null;
			Action action = () =>
			{
				TreeNode tsource;
				// Only run while a search is active and a node is selected.
				if (DictionaryResultToSource.TryGetValue(this.SelectedNode, out tsource))
				{
					this.SelectedNode = tsource;
					TemporarySelectedNode = tsource;
				}
			};
			if (this.SelectedNode != null && IsSearching)
			{
				if (IgnoreNotifyOnEditListMethods)
				{
					TemporaryEventInactivatedAndProcess.ActionWithoutEvents(action, this);
				}
				else
				{
					action();
				}
			}
		}

		public void EndEditList()
		{
			// Rerunning the search rebuilds both maps, so the remembered original is looked up in
			// the new source-to-result map to select its clone again.
			Action action = () =>
			{
				if (!String.IsNullOrEmpty(this.TemporarySearchText))
				{
					SearchText = this.TemporarySearchText;
				}
				TreeNode tresult;
				if (DictionarySourceToResult.TryGetValue(this.TemporarySelectedNode, out tresult))
				{
					this.SelectedNode = tresult;
					tresult.EnsureVisible();
				}
			};
			// Does nothing unless BeginEditList recorded an original; the saved text is cleared
			// either way, which also lets WndProc pass OCM_NOTIFY again when notifications are
			// ignored.
			if (TemporarySelectedNode != null)
			{
				if (IgnoreNotifyOnEditListMethods)
				{
					TemporaryEventInactivatedAndProcess.ActionWithoutEvents(action, this);
				}
				else
				{
					action();
				}
			}
			TemporarySearchText = null;
		}
		#endregion

		private String TemporarySearchText;
		private TreeNode TemporarySelectedNode;

		/// <summary>
		/// Match predicate applied to each cloned node together with the search text; set to
		/// DefaultSearchMethod on the first search when null.
		/// </summary>
		public Func<TreeNode, String, bool> NodeCheck;
		public Func<TreeView, String, bool> BeforeSearch;
		public Action<TreeView, String> AfterSearch;
		[DefaultValue(true)]
		public bool UseThemeColor { get; set; } = true;
		[Browsable(true), Description("検索結果に子ノードが現れた場合に親ノードを表示するか"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IncludeResultNodesParentToSearchResult { get; set; } = true;

		public void ReSearchWithCacheClear()
		{
			// With masterData dropped, DoSearch captures whatever Nodes holds at that moment as
			// the new master list before filtering again.
			masterData = null;
			this.ReSearch();
		}
		public void ReSearch()
		{
			// Goes through the full setter, because only an empty-to-empty assignment returns
			// early.
			SearchText = SearchText;
		}


		#endregion

		#endregion

		#region 画像

		/// <summary>
		/// Imageを画像辞書に設定する
		/// </summary>
		/// <param name="inImageList"></param>
		public void InitializeImage(ImageList inImageList)
		{
			var check = inImageList.Images.Count;
			// Each keyed image replaces any ImageDic entry with the same key.
			foreach (string key in inImageList.Images.Keys)
			{
				ImageDic[key] = inImageList.Images[key] as Bitmap;
			}
		}

		/// <summary>
		/// 使用しているImageList情報をImageDicに設定する
		/// </summary>
		public void InitializeImage()
		{
			InitializeImage(this.ImageList);
		}

		/// <summary>
		/// ImageDicに画像を追加する。
		/// </summary>
		/// <param name="inAddImageDic"></param>
		public void AddImage(Dictionary<String,Bitmap> inAddImageDic)
		{
			// Dictionary.Add throws ArgumentException for a key already present, leaving the
			// earlier pairs added; SetImage overwrites instead.
			foreach (KeyValuePair<String,Bitmap> pair in inAddImageDic)
			{
				ImageDic.Add(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// ImageDicに登録されたBitmapをDisposeしてClearする
		/// </summary>
		public void ClearImageDic()
		{
			// Disposes every stored bitmap before clearing, so a bitmap handed in through SetImage
			// or AddImage is unusable afterwards.
			foreach (var item in this.ImageDic)
			{
				item.Value?.Dispose();
			}
			this.ImageDic.Clear();
		}

		/// <summary>
		/// 画像辞書に画像を追加する
		/// </summary>
		/// <param name="inKey"></param>
		/// <param name="inImage"></param>
		public void SetImage(string inKey, Bitmap inImage)
		{
			ImageDic[inKey] = inImage;
		}

		/// <summary>
		/// 画像辞書に画像を追加する
		/// </summary>
		/// <param name="inIndex"></param>
		/// <param name="inImage"></param>
		public void SetImage(int inIndex, Bitmap inImage)
		{
			// Stored under the decimal string of the index, the same key DrawNodeDefault uses for
			// nodes drawn by ImageIndex; index 3 goes under "3".
			SetImage(inIndex.ToString(), inImage);
		}
		
		#endregion

		#region 表示

		#region 検索

		/// <summary>検索結果ノードのチェック状態を元ノードに反映する</summary>
		private void SyncCheckedResultToMaster()
		{
			// Does nothing before the first DoSearch has built the maps.
			if (DictionaryResultToSource == null)
			{
				return;
			}
			// Copies each differing check state from a shown result node onto the original found
			// through the result-to-source map.
			foreach (TreeNode node in AllNodes())
			{
				TreeNode original;
				if (DictionaryResultToSource.TryGetValue(node, out original) && original.Checked != node.Checked)
				{
					original.Checked = node.Checked;
				}
			}
		}

		/// <summary>ノードのテキストに検索文字列が含まれるか（大文字小文字を区別しない）</summary>
		public static bool DefaultSearchMethod(TreeNode inNode, String inSearchText)
		{
			// Both strings are upper-cased, so "abc" matches "xABCy"; an empty search text matches
			// every node because IndexOf returns 0.
			return (inNode.Text.ToUpper().IndexOf(inSearchText.ToUpper()) != -1);
		}

		/// <summary> 指定したルートノードから（ルートを以下含める）全ノードのリスト化 </summary>
		private void Aggregate(List<TreeNode> inList, IEnumerable<TreeNode> inNodes, bool inRegister)
		{
			// Visits each root in order, so the list is built in pre-order across all roots.
			foreach (var item in inNodes)
			{
				Aggregate(inList, item, inRegister);
			}
		}
		/// <summary>指定したルートノードから（ルートを以下含める）全ノードのリスト化 </summary>
		private void Aggregate(List<TreeNode> inList, TreeNode inNode, bool inRegister)
		{
			// Clone copies the node with its children. With inRegister the copied children are
			// removed and the clone is attached under its parent's clone, which is already in the
			// map because parents are visited first; root clones stay detached. Without inRegister
			// the clone keeps its copied subtree and only goes into the list.
			TreeNode cloneTreeNode = inNode.Clone() as TreeNode;
			if (inRegister)
			{
				cloneTreeNode.Nodes.Clear();
				TreeNode outResult;
				if (inNode.Parent != null && DictionarySourceToResult.TryGetValue(inNode.Parent, out outResult))
				{
					outResult.Nodes.Add(cloneTreeNode);
				}
			}
			if (inRegister)
			{
				// The tables are new for each DoSearch, so each original is added once per search.
				DictionarySourceToResult.Add(inNode, cloneTreeNode);
				DictionaryResultToSource.Add(cloneTreeNode, inNode);
			}
			// The list ends up in pre-order: every clone comes before its descendants.
			inList.Add(cloneTreeNode);
			foreach (var item in inNode.Nodes)
			{
				Aggregate(inList, (TreeNode)item, inRegister);
			}
		}

		/// <summary>
		/// 検索結果リストを元に、子ノードの親ノードまたは孫ノード以下を表示する
		/// </summary>
		private void DoSearch()
		{
			// The first search captures the current roots as master data; each later search
			// filters that master data again rather than the result on screen.
			if (masterData == null)
			{
				masterData = new List<TreeNode>();
				masterData.AddRange(Nodes.Cast<TreeNode>());
			}
			// The originals stay referenced through masterData while the clones built below take
			// their place.
			Nodes.Clear();

			//総当たりすると効率悪いからノードを保持しておく
			DictionarySourceToResult = new ConditionalWeakTable<TreeNode, TreeNode>();
			DictionaryResultToSource = new ConditionalWeakTable<TreeNode, TreeNode>();
			List<TreeNode> list = new List<TreeNode>();
			Aggregate(list, masterData, true);

			if (IncludeResultNodesParentToSearchResult)
			{
				// Maps each clone to whether it stays in the result, starting from the NodeCheck
				// outcome.
				var AdditionalParameter = new AdditionalParameter<TreeNode, bool>();
				foreach (var item in list)
				{
					AdditionalParameter.Set(item, NodeCheck(item, SearchText));
				}

				//追加時に親検出をすると効率が悪いので、追加を決めたノードの親ノードだけチェックする。
				//追加したノードの親ノードは、新規に追加されるか既に追加されているかのどちらか。

				bool foundParentNode;
				// Each pass marks the parent of every kept clone, repeating until a pass marks
				// nothing new. Parents precede children in the list, so one pass climbs only one
				// level: a match three levels deep marks its parent in pass one, its grandparent
				// in pass two, and pass three finds nothing new.
				do
				{
					foundParentNode = false;
					foreach (var item in list)
					{
						var parent = item.Parent;
						if (parent != null)
						{
							if(AdditionalParameter.Get(item))
							{
								//まだ追加対象でなければ追加対象にして、以下のノードを辿る。
								if (!AdditionalParameter.Get(parent))
								{
									foundParentNode = true;
									AdditionalParameter.Set(parent, true);
								}
							}
						}
					}
				} while (foundParentNode);

				//Nodeに追加する前のListを参照しようとしていたので、一時的にList化
				List<TreeNode> removedNodes = new List<TreeNode>();
				// Unmarked clones are collected first and removed from the list afterwards,
				// because the list is being enumerated.
				foreach (var item in list)
				{
					if (!AdditionalParameter.Get(item))
					{
						// Detaching takes the clone's subtree along, which is safe because a kept
						// descendant would have marked this clone.
						item.Remove();
						removedNodes.Add(item);
					}
				}
				foreach (var item in removedNodes)
				{
					list.Remove(item);
				}

				// Marked clones without a parent are the result's roots; their kept descendants
				// are already attached beneath them.
				TreeNode[] array = list.Where(v => v.Parent == null).ToList().ToArray();
				Nodes.AddRange(array);

				// Expands the whole result so every match is visible without further clicks.
				this.ExpandAll();
			}
			else
			{
				// Without parent retention, matching clones are added as flat roots. Each one
				// still carries its cloned subtree because of the earlier attach, except matching
				// descendants, which are detached to stand as roots themselves.
				TreeNode[] array =  list.Where(v => NodeCheck(v, SearchText)).ToArray();
				foreach (var item in array)
				{
					if (item.Parent != null)
					{
						item.Remove();
					}
				}
				Nodes.AddRange(array);
			}
		}
		#endregion

		#region TabControl

		/// <summary>同期先TabControl</summary>
		[DefaultValue(null)]
		public TabControl SourceTabControl { get; set; } = null;

		[Browsable(false)]
		public Control SelectedPage
		{
			// Returns the page panel registered under the selected node's string Tag, or null when
			// no TabControl is bound.
			get
			{
				return SourceTabControl == null ? null : GetPage(SelectedTag);
			}
		}

		[Browsable(false)]
		public String SelectedTag
		{
			get
			{
				return SelectedNode?.Tag as String;
			}
			// Compares the value with root nodes only; a null value or a value no root carries
			// leaves the selection as it is.
			set
			{
				if (value == null) return;
				int iPage = 0;
				foreach (TreeNode node in this.Nodes)
				{
					if (value.Equals(node.Tag))
					{
						SelectedNode = node;
						return;
					}
					iPage++;
				}
			}
		}

		public Control GetPage(String inTag)
		{
			// Returns null for a null tag or for a tag no page was registered under in EndInit.
			if (inTag == null) return null;
			if (!pageDic.ContainsKey(inTag)) return null;
			return pageDic[inTag];
		}
		private Dictionary<String, Control> pageDic;
		#endregion

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				// OCM_NOTIFY (WM_REFLECT + WM_NOTIFY)
				case 0x204E:
					// While any BeginUpdate call here is still open, reflected notifications are
					// dropped entirely, so the base control raises no node events during bulk
					// changes.
					if (callBeginEditCount > 0)
					{
						return;
					}
					else if (IgnoreNotifyOnEditListMethods && !String.IsNullOrEmpty(TemporarySearchText))
					{
						return;
					}
					else
					{
						// Swallow only the NullReferenceException raised by accessing
						// a node that was detached from the tree; other errors still bubble up.
						try
						{
							base.WndProc(ref m);
						}
						catch (NullReferenceException ex) when (IsDetachedTreeNodeAccess(ex))
						{
							ControlUtils.ReportSwallowedException(ex);
							m.Result = IntPtr.Zero;
						}
						return;
					}
				default:
					break;
			}
			base.WndProc(ref m);
		}

		// True if the exception was thrown from a TreeNode property getter that
		// null-dereferences Parent / TreeView on a node that has been detached
		// from its tree.
		private static bool IsDetachedTreeNodeAccess(NullReferenceException e)
		{
			// TargetSite is the method that threw. Only the listed TreeNode property getters
			// count; for any other method or type the filter fails and the exception keeps
			// propagating.
			var site = e.TargetSite;
			if (site == null) return false;
			if (site.DeclaringType != typeof(TreeNode)) return false;
			switch (site.Name)
			{
				case "get_Handle":
				case "get_Bounds":
				case "get_RowBounds":
				case "get_NextNode":
				case "get_PrevNode":
					return true;
				default:
					return false;
			}
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);

			// Every registered panel is hidden, then the one whose tag equals the new node's
			// string Tag is announced and shown; a node without a matching tag leaves all panels
			// hidden.
			if (SourceTabControl != null)
			{
				foreach (var pair in pageDic)
				{
					pair.Value.Visible = false;
				}

				var tag = SelectedNode?.Tag as String;
				Control page = tag != null && pageDic.ContainsKey(tag) ? pageDic[tag] : null;
				if (page != null)
				{
					// The panel is passed as sender while it is still hidden.
					SourceTabControlSelectedIndexChanged?.Invoke(page, EventArgs.Empty);
					page.Visible = true;
				}
			}

			// Stores the selected node's id as this view's current id, which InitializeNode reads
			// to select that node again.
			if (Id != Guid.Empty && SelectedNode != null)
			{
				if (nodeIdDic.ContainsKey(SelectedNode))
				{
					fsm.SetCurrentId(FSMId, Id, nodeIdDic[SelectedNode]);
				}
			}
		}

		public void SupportDragScroll()
		{
			// Hooks only when AllowDrop is already true; EndInit calls this once, so AllowDrop
			// must be set before EndInit, and each extra call adds another handler.
			if (this.AllowDrop)
			{
				DragOver += new DragEventHandler(_DragOver);
			}
		}

		public void Scroll()
		{
			//マウス位置
			System.Drawing.Point pos = this.PointToClient(Cursor.Position); 
			//スクロールしたい量
			int scrollCount = ItemHeight / 3;

			//下スクロールなら
			if ((pos.Y + scrollCount) > this.Height)
			{
				SendMessage(Handle, WM_VSCROLL, new IntPtr(1), new IntPtr(0));
			}
			else if (pos.Y < scrollCount)
			{ 
				//上スクロールなら
				SendMessage(Handle, WM_VSCROLL, new IntPtr(0), new IntPtr(0));
			}
		}

		private void _DragOver(object sender, DragEventArgs e)
		{
			Scroll();
		}

		public System.Drawing.Point GetScrollPosition()
		{
			// X comes from the horizontal bar and Y from the vertical bar, both in scroll-bar
			// units.
			return new System.Drawing.Point(
				GetScrollPos(this.Handle, SB_HORZ),
				GetScrollPos(this.Handle, SB_VERT));
		}

		public void SetScrollPosition(System.Drawing.Point scrollPos, bool redraw=true)
		{
			SetScrollPos(this.Handle, SB_HORZ, scrollPos.X, redraw);
			SetScrollPos(this.Handle, SB_VERT, scrollPos.Y, redraw);
		}

		#region ノードのオープン・クローズ
		public void AppendChildCounter(bool foldercount = false)
		{
			// Switches counter mode on and labels every node from the roots down; the folder-count
			// flag is kept for later relabelling.
			isAppendChildCounter = true;
			isFolderCount = foldercount;
			AppendChildCounter(null);
		}

		public void AppendChildCounters(List<TreeNode> inNodeList)
		{
			// Does nothing until AppendChildCounter(bool) has switched counter mode on.
			if (!isAppendChildCounter) return;
			foreach (var item in inNodeList)
			{
				AppendChildCounter(item);
			}
		}

		/// <summary>指定したノード以下の全子ノードを対象にカウントを表示する</summary>
		public int AppendChildCounter(TreeNode node)
		{
			// Returns the number of all descendants: the direct children plus each child's own
			// total. A node with two children, one of which has three, gets 2 + 3 = 5, while
			// childFolderCount counts only direct children that have children, here 1; in folder
			// mode the label reads "Name (1:5)   ". Nodes without descendants keep their text.
			int childNodeCount = 0;
			int childFolderCount = 0;
			var nodes = node == null ? Nodes : node.Nodes;

			// 日本語などのマルチバイト文字では日本語入力時のカウンタ更新で文字化けする用。
			// 文字化けてもいいように、通常利用されない特殊な文字列を使う。
			// ※この文字列を変えたら↓↓↓の文字列も変更してください。
			childNodeCount = nodes.Count;
			foreach (TreeNode childnode in nodes)
			{
				if (childnode.Nodes.Count > 0)
				{
					childFolderCount++;
				}
				childNodeCount += AppendChildCounter(childnode);
			}
			if (childNodeCount > 0 && node != null)
			{
				//ノード名にカウントを加える
				//※この文字列を変えたら↑↑↑の文字列も変更してください。
				string endPart = ")   ";
				// The base label is the node's Name, or its Text when Name is empty.
				string nodeName=node.Name;
				//ラベル編集可能ならNameとTextが同じになってる可能性がある
				//リネームを可能にするために、独自のtagで判定してラベル編集可能な場合はtextを使う。
				if (nodeName == "")
				{
					//テキストしかはいってない場合の初期状態ではラベル編集可能という挙動にしとく。
					nodeName=node.Text;
				}
				// An existing suffix is stripped so counts replace rather than stack: "Docs (5)
				// " loses ")   " to give "Docs (5", whose last space is at index 4, leaving
				// "Docs".
				if (node.Text.EndsWith(endPart))
				{
					nodeName =  node.Text.Substring(0, node.Text.Length - endPart.Length);
					int sp = nodeName.LastIndexOf(' ');
					nodeName = node.Text.Substring(0, sp);
				}
				if (isFolderCount == false)
				{
					node.Text = string.Format("{0} ({1}{2}", nodeName, childNodeCount, endPart);
				}
				else
				{
					node.Text = string.Format("{0} ({1}:{2}{3}", nodeName, childFolderCount, childNodeCount, endPart);
				}
			}
			return childNodeCount;
		}

		/// <summary>
		/// Shared by every instance; stores expand flags and current ids per FSMId and Guid. Until
		/// SetNodeOpenCloseFlagData supplies it, InitializeNode does nothing.
		/// </summary>
		static ObvoNix.Util.FolderStatusManager fsm = null;
		public static void SetNodeOpenCloseFlagData(FolderStatusManager inFSM)
		{
			SBTreeView.fsm = inFSM;
		}
		#endregion

		/// <summary>ノードを選択したとき</summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			// In double-click edit mode the base DoubleClick event is not raised; folder toggling
			// then happens through OnNodeMouseClick.
			if (IsMouseDoubleClickLabelEdit) { }
			else { base.OnDoubleClick(e);  }
		}

		/// <summary> ノードをクリックしたとき </summary>
		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);

			TreeNode node = e.Node;
			// Reset on each click so only a click that hits an icon cancels the following expand,
			// collapse or label edit.
			iconImageClicked = false;
			if (node != null)
			{
				var tag = (node.Tag as FolderTag);
				bool isFolder = tag != null || node.Nodes.Count > 0;
				if (isFolder || CheckBoxes || DrawLockIcon || DrawVisibleIcon)
				{
					int positionShift = 0;
					// Icons are laid out from the right edge of a full-width row, each to the left
					// of the last: the row's X is shifted left by the widths used so far. With a
					// 200-pixel client and a 16-pixel image, the checkbox box starts at 182 and
					// the lock box, computed from X = -16, starts at 166.
					Rectangle nodeBounds = new Rectangle(0, e.Node.Bounds.Y, ClientSize.Width, e.Node.Bounds.Height);
					if (CheckBoxes)
					{
						var nShift = nodeBounds;
						nShift.X -= positionShift;
						var ret = getChecBoxIcon(e.Node.Checked, nShift);

						// A rectangle is empty when the icon does not fit, so it adds no width and
						// cannot be hit.
						positionShift += ret.Item2.Width;
						if (ret.Item2.Contains(e.Location))
						{
							{
								// Toggles the check, then flags the click so a following expand or
								// label edit is cancelled.
								ChangeNodeChecked(e.Node);
								iconImageClicked = true;
								ClickCheckBoxIcon?.Invoke(e, GetClickNodes(e.Node));
							}
							return;
						}
					}

					if (DrawLockIcon)
					{
						var nShift = nodeBounds;
						nShift.X -= positionShift;
						LockStates lockState = LockStates.Lock;
						if (CheckNodeLocked != null)
						{
							lockState = CheckNodeLocked(e.Node);
						}
						var ret = getLockIcon(lockState, nShift);

						positionShift += ret.Item2.Width;
						if (ret.Item2.Contains(e.Location))
						{
							{
								iconImageClicked = true;
								ClickLockIcon?.Invoke(e, GetClickNodes(e.Node));
								// Repaints because the handler may have changed the state
								// CheckNodeLocked reports.
								Invalidate();
							}
							return;
						}
					}

					if (DrawVisibleIcon)
					{
						var nShift = nodeBounds;
						nShift.X -= positionShift;
						Visibles visible = Visibles.Open;
						if (CheckNodeVisibleState != null)
						{
							visible = CheckNodeVisibleState(e.Node);
						}
						var ret = getVisibleIcon(visible, nShift);

						positionShift += ret.Item2.Width;
						if (ret.Item2.Contains(e.Location))
						{
							{
								iconImageClicked = true;
								ClickVisibleIcon?.Invoke(e, GetClickNodes(e.Node));
								Invalidate();
							}
							return;
						}
					}

					// In double-click edit mode any click outside the icons toggles a folder after
					// a delay that a label double click can cancel.
					if (IsMouseDoubleClickLabelEdit)
					{
						if (isFolder)
						{
							ToggleNodeAsync(node);
						}
						return;
					}
					if (!isFolder) return;
					var hit = this.HitTest(e.Location);
					// ラベル（文字）クリック
					if ((hit.Location & TreeViewHitTestLocations.Label) == TreeViewHitTestLocations.Label)
					{
						// Clicking the label of the already selected folder in counter mode
						// restores the bare Name and starts editing.
						if (isAppendChildCounter && (object)node == (object)SelectedNode)
						{
							// リネームを可能にするために、独自のtagでフォルダ判定するやり方。
							if (!string.IsNullOrEmpty(node.Name))
								node.Text = node.Name;
							node.BeginEdit();
						}
					}
					// フォルダー（画像）クリック
					else if ((hit.Location & TreeViewHitTestLocations.Image) == TreeViewHitTestLocations.Image)
					{
						if (node.Nodes.Count > 0)
						{
							// Toggles through this class's Expand/Collapse, which keeps the
							// FolderTag and stored state in step, unless a toggle is being
							// cancelled.
							if (!isCancelToggleNode)
							{
								ToggleNode(node);
								isCancelToggleNode = false;
							}

							// ダブルクリックで選択状態にならないので
							SelectedNode = null;
							SelectedNode = node;
						}
						else if (EnableEmptyNodeExpand)
						{
							// tag is non-null here because a childless node only counts as a
							// folder through its FolderTag. The flag is flipped by hand, stored,
							// the icon updated and AfterExpandedChanged raised with the matching
							// action.
							tag.isExpanded = !tag.isExpanded;
							UpdateNodeFSM(node, tag.isExpanded);
							UpdateFolderImage(node);
							if (AfterExpandedChanged != null)
							{
								AfterExpandedChanged(this, new TreeViewEventArgs(node, tag.isExpanded ? TreeViewAction.Expand : TreeViewAction.Collapse));
							}
						}
					}
				}
			}
		}
		private async void ToggleNodeAsync(TreeNode inNode)
		{
			// Waits 300 ms on a pool thread so a double click's label edit can set
			// isCancelToggleNode first; ToggleNode then moves the toggle to the UI thread.
			await Task.Run(() =>
			{
				System.Threading.Thread.Sleep(300);
				if (isCancelToggleNode == true)
				{
					isCancelToggleNode = false;
					return;
				}
				ToggleNode(inNode);
			});
		}
		private void ToggleNode(TreeNode inNode)
		{
			// Invoke blocks the pool thread until the UI thread has run the toggle.
			if (this.InvokeRequired == true /* UIスレッドからの呼び出しでない */)
			{
				this.Invoke(new Action(() => { ToggleNode(inNode); }));
				return;
			}
			if (inNode.IsExpanded == true)
			{
				Collapse(inNode);
			}
			else
			{
				Expand(inNode);
			}
		}

		protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
		{
			var hit = this.HitTest(e.Location);  // e.X, e.Y
			TreeNode node = e.Node;
			iconImageClicked = false;
			// In double-click edit mode a label double click starts editing: BeforeLabelEditInit
			// gets a first chance to cancel (OnBeforeLabelEdit raises it again), the pending
			// delayed toggle is cancelled, LabelEdit is switched on for this edit only, and a
			// counted folder's label is reset to its Name.
			if (IsLabelEdit && IsMouseDoubleClickLabelEdit)
			{
				if ((hit.Location & TreeViewHitTestLocations.Label) == TreeViewHitTestLocations.Label)
				{
					// ラベル編集
					if (node != null)
					{
						NodeLabelEditEventArgs ea = new NodeLabelEditEventArgs(node);
						if (BeforeLabelEditInit != null)
						{
							BeforeLabelEditInit(this, ea);
							if (ea.CancelEdit)
							{
								return;
							}
						}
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
					}
				}
			}
			else
			{
				// Otherwise the same right-edge icon hit testing as for single clicks applies, so
				// double clicking an icon acts on it again.
				int positionShift = 0;
				Rectangle nodeBounds = new Rectangle(0, e.Node.Bounds.Y, ClientSize.Width, e.Node.Bounds.Height);
				if (CheckBoxes)
				{
					var nShift = nodeBounds;
					nShift.X -= positionShift;
					var ret = getChecBoxIcon(e.Node.Checked, nShift);

					positionShift += ret.Item2.Width;
					if (ret.Item2.Contains(e.Location))
					{
						{
							ChangeNodeChecked(e.Node);
							iconImageClicked = true;
							ClickCheckBoxIcon?.Invoke(e, GetClickNodes(e.Node));
						}
						return;
					}
				}

				if (DrawLockIcon)
				{
					var nShift = nodeBounds;
					nShift.X -= positionShift;
					LockStates lockState = LockStates.Lock;
					if (CheckNodeLocked != null)
					{
						lockState = CheckNodeLocked(e.Node);
					}
					var ret = getLockIcon(lockState, nShift);

					positionShift += ret.Item2.Width;
					if (ret.Item2.Contains(e.Location))
					{
						{
							iconImageClicked = true;
							ClickLockIcon?.Invoke(e, GetClickNodes(e.Node));
							Invalidate();
						}
						return;
					}
				}

				if (DrawVisibleIcon)
				{
					var nShift = nodeBounds;
					nShift.X -= positionShift;
					Visibles visible = Visibles.Open;
					if (CheckNodeVisibleState != null)
					{
						visible = CheckNodeVisibleState(e.Node);
					}
					var ret = getVisibleIcon(visible, nShift);

					positionShift += ret.Item2.Width;
					if (ret.Item2.Contains(e.Location))
					{
						{
							iconImageClicked = true;
							ClickVisibleIcon?.Invoke(e, GetClickNodes(e.Node));
							Invalidate();
						}
						return;
					}
				}

				if ((hit.Location & TreeViewHitTestLocations.Label) != TreeViewHitTestLocations.Label)
				{
					if (node != null)
					{
						// フォルダー（画像）クリック
						var tag = (node.Tag as FolderTag);
						if (tag != null && (hit.Location & TreeViewHitTestLocations.Image) == TreeViewHitTestLocations.Image)
						{
							if (node.Nodes.Count > 0)
							{
								// A folder with children has its flag copied from the node's
								// current native state and stored.
								tag.isExpanded = node.IsExpanded;
								UpdateNodeFSM(node, tag.isExpanded);
							}
							else if (EnableEmptyNodeExpand)
							{
								tag.isExpanded = !tag.isExpanded;
								UpdateNodeFSM(node, tag.isExpanded);
								UpdateFolderImage(node);
								if (AfterExpandedChanged != null)
								{
									AfterExpandedChanged(this, new TreeViewEventArgs(node, tag.isExpanded ? TreeViewAction.Expand : TreeViewAction.Collapse));
								}
							}
						}
					}
				}
				// The base handler, which raises NodeMouseDoubleClick, runs only on this path, not
				// when a label edit was started.
				base.OnNodeMouseDoubleClick(e);
			}
		}
		protected virtual void ChangeNodeChecked(TreeNode node)
		{
			// While searching the original is updated as well, so the check survives clearing the
			// search even without SyncCheckStateOnSearch.
			node.Checked = !node.Checked;
			//検索中なら元のノードにもチェック状態を反映する
			TreeNode original = null;
			if (IsSearching && DictionaryResultToSource != null)
			{
				if (DictionaryResultToSource.TryGetValue(node, out original))
				{
					original.Checked = node.Checked;
				}
			}
		}
		protected virtual List<TreeNode> GetClickNodes(TreeNode clickNode)
		{
			// Virtual so a subclass can pass more nodes, such as a multi-selection, to the icon
			// callbacks.
			return new List<TreeNode>() { clickNode};
		}
		/// <summary>ラベルが編集された後に発生するイベントが OnAfterLabelEdit()です。
		/// </summary>
		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			LabelEditing = false;
			// An empty label is cancelled; a null Label, which means the text was left unchanged,
			// passes on.
			if (e.Label == "")
			{
				e.CancelEdit = true;
				base.OnAfterLabelEdit(e);
				return;
			}
			base.OnAfterLabelEdit(e);
			if (IsLabelEdit && IsMouseDoubleClickLabelEdit)
			{
				// Switches LabelEdit back off after an edit started by a double click.
				LabelEdit = false;
			}
			TreeNode node = e.Node;
			// A folder stores the accepted text in both Name and Text; in counter mode the suffix
			// is added again and the edit cancelled, so the control keeps the counted text instead
			// of the raw label.
			if (node.Tag is FolderTag)
			{
				if (!e.CancelEdit && !String.IsNullOrEmpty(e.Label))
				{
					node.Name = node.Text = e.Label;
				}
				if (isAppendChildCounter)
				{
					AppendChildCounter(node);
					e.CancelEdit = true;
				}
			}
			// While searching, the rename is copied to the original: the path parts before the
			// last walk down masterData by text, then the sibling with the same text and Tag is
			// renamed. With "A\B\C" it enters the first root named A, then its child B, and looks
			// for C there.
			if (IsSearching && e.Label != null && e.Node.Text != e.Label)
			{
				string[] eKeys = e.Node.FullPath.Split(new string[] { PathSeparator }, StringSplitOptions.None);

				var list = new List<TreeNode>(masterData);
				// A level whose text is not found leaves the list at the previous level, and the
				// walk continues from there.
				for (int i = 0; i < eKeys.Length - 1; i++)
				{
					string eKey = eKeys[i];
					foreach (TreeNode itemNode in list)
					{
						if(itemNode.Text == eKey)
						{
							list.Clear();
							list.AddRange(itemNode.Nodes.Cast<TreeNode>());
							break;
						}
					}
				}

				foreach (TreeNode itemNode in list)
				{
					//テキストとタグが一致するノードを同一とみなす
					if (itemNode.Text == node.Text && itemNode.Tag == node.Tag)
					{
						itemNode.Text = itemNode.Name = e.Label;
						break;
					}
				}
			}
		}
		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			LabelEditing = true;
			if (BeforeLabelEditInit != null)
			{
				BeforeLabelEditInit(this, e);
			}
			// A click that hit an icon cancels the edit it would otherwise start.
			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.CancelEdit = true;
			}
			if (e.CancelEdit) return;
			// In counter mode a folder edit is cancelled once and started again from a pool thread
			// by BeginEditAsync, which first restores the bare Name; isFolderLabelEdit lets that
			// second pass through.
			if (isFolderLabelEdit == false && isAppendChildCounter)
			{
				var node = e.Node;
				if (node != null && node.Tag is FolderTag)
				{
					e.CancelEdit = true;
					BeginEditAsync(node);
					return;
				}
			}
			// Reset so the next edit of a counted folder takes the same two-step path.
			isFolderLabelEdit = false;
			base.OnBeforeLabelEdit(e);
		}
		private async void BeginEditAsync(TreeNode inNode)
		{
			await Task.Run(() =>
			{
				BeginEdit(inNode);
			});
		}
		private void BeginEdit(TreeNode inNode)
		{
			// Marshals to the UI thread because BeginEditAsync calls this from a pool thread.
			if (this.InvokeRequired == true /* UIスレッドからの呼び出しでない */)
			{
				this.Invoke(new Action(() => { BeginEdit(inNode); }));
				return;
			}
			isFolderLabelEdit = true;
			if (!string.IsNullOrEmpty(inNode.Name))
				inNode.Text = inNode.Name;
			inNode.BeginEdit();
		}
		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			// An icon click cancels the collapse; in double-click edit mode every native collapse
			// not started by Collapse is cancelled too.
			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.Cancel = true;
			}
			if (IsMouseDoubleClickLabelEdit && isBeginExpandCollapse == false)
			{
				e.Cancel = true;
			}
			base.OnBeforeCollapse(e);
		}
		protected override void OnAfterCollapse(TreeViewEventArgs e)
		{
			base.OnAfterCollapse(e);
			// Brings the FolderTag flag in line with the native state, stores it and updates the
			// icon; AfterExpandedChanged is raised for every node, folder or not.
			var tag = e.Node.Tag as FolderTag;
			if (tag != null)
			{
				if (e.Node.IsExpanded != tag.isExpanded) { tag.isExpanded = e.Node.IsExpanded; }
				UpdateNodeFSM(e.Node, tag.isExpanded);
			}
			UpdateFolderImage(e.Node);
			if (AfterExpandedChanged != null)
			{
				AfterExpandedChanged(this, e);
			}
		}
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			// Same cancellation rules as OnBeforeCollapse, for expanding.
			if (iconImageClicked)
			{
				iconImageClicked = false;
				e.Cancel = true;
			}
			if (IsMouseDoubleClickLabelEdit && isBeginExpandCollapse == false)
			{
				e.Cancel = true;
			}
			base.OnBeforeExpand(e);
		}
		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			// Mirrors OnAfterCollapse for the expanded state.
			var tag = e.Node.Tag as FolderTag;
			if (tag != null)
			{
				if (e.Node.IsExpanded != tag.isExpanded) { tag.isExpanded = e.Node.IsExpanded; }
				UpdateNodeFSM(e.Node, tag.isExpanded);
			}
			UpdateFolderImage(e.Node);
			if (AfterExpandedChanged != null)
			{
				AfterExpandedChanged(this, e);
			}
		}


		private void UpdateNodeFSM(TreeNode inNode, bool inIsExpand)
		{
			// Only nodes that InitializeNode or SetNodeId gave an id have their state stored.
			if (fsm != null && inNode != null && nodeIdDic.ContainsKey(inNode))
			{
				fsm.SetExpand(FSMId, nodeIdDic[inNode], inIsExpand);
			}
		}

		public void ClearExpandFSM(Guid inId)
		{
			fsm.ClearExpand(FSMId, inId);
		}

		public void Expand(TreeNode inNode)
		{
			// Acts only on a collapsed node; the flag lets the native call pass OnBeforeExpand in
			// double-click edit mode. State is stored only for nodes with children or a FolderTag.
			if (inNode.IsExpanded == false)
			{
				isBeginExpandCollapse = true;
				inNode.Expand();
				isBeginExpandCollapse = false;

				var tag = inNode.Tag as FolderTag;
				if (tag != null)
				{
					tag.isExpanded = true;
				}

				if (inNode.Nodes.Count > 0 || tag != null)
				{
					UpdateNodeFSM(inNode, true);
				}
			}
		}

		public void Collapse(TreeNode inNode)
		{
			if (inNode.IsExpanded == true)
			{
				isBeginExpandCollapse = true;
				// The true argument is ignoreChildren, so descendants keep their own expand state.
				inNode.Collapse(true);
				isBeginExpandCollapse = false;

				var tag = inNode.Tag as FolderTag;
				if (tag != null)
				{
					tag.isExpanded = false;
				}

				if (inNode.Nodes.Count > 0 || tag != null)
				{
					UpdateNodeFSM(inNode, false);
				}
			}
		}

		public static bool isExpanded(TreeNode inNode)
		{
			// Reads only the FolderTag flag; a node without a FolderTag counts as collapsed even
			// when natively expanded.
			if (inNode == null) return false;
			FolderTag tag = inNode?.Tag as FolderTag;
			return tag != null && tag.isExpanded == true;
		}

		public static void UpdateFolderImage(TreeNode inNode)
		{
			// Icons change only when both keys of a pair are set. The first pair sets ImageKey and
			// SelectedImageKey together, e.g. "folder"/"folderOpen" gives both keys "folderOpen"
			// while expanded; a set selected pair then overrides SelectedImageKey alone.
			FolderTag tag = inNode?.Tag as FolderTag;
			if (!String.IsNullOrEmpty(tag?.imageKey))
			{
				if (!String.IsNullOrEmpty(tag?.expandedImageKey))
				{

					inNode.ImageKey = inNode.SelectedImageKey = isExpanded(inNode) ? tag.expandedImageKey : tag.imageKey;
				}
			}
			if (!String.IsNullOrEmpty(tag?.selectedImageKey))
			{
				if (!String.IsNullOrEmpty(tag?.expandedSelectedImageKey))
				{
					inNode.SelectedImageKey = isExpanded(inNode) ? tag.expandedSelectedImageKey : tag.selectedImageKey;
				}
			}
		}

		public static object getNodeTag(TreeNode inNode)
		{
			if (inNode == null) return null;
			// Returns the caller's value from inside a FolderTag, or the raw Tag for other nodes,
			// so callers need not know which kind a node is.
			var tag = inNode.Tag as FolderTag;
			if (tag != null)
			{
				return tag.tag;
			}
			return inNode.Tag;
		}

		public static void setNodeTag(TreeNode inNode, object inTag)
		{
			if (inNode == null) return;
			// Writes into the FolderTag when present, so the folder marker is kept.
			var tag = inNode.Tag as FolderTag;
			if (tag == null)
			{
				inNode.Tag = inTag;
			}
			else
			{
				tag.tag = inTag;
			}
		}
		#endregion

		#region OwnerDraw

		#region 描画
		/// <summary>
		/// Shared gray copy of the unlock icon, created on the first lock lookup when theme colors
		/// are enabled, so the resource bitmap itself is never altered.
		/// </summary>
		private static Bitmap _iconUnLock = null;
		/// <summary>
		/// Hooks DrawNode; the handler draws only when UseDefaultOwnerDraw is set.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SBTreeView
			// 
			this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.SBTreeView_DrawNode);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// オーナードローを使う場合にイベントをキャンセルする旨を描画してからDefaultのを使うようにするイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SBTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			if (UseDefaultOwnerDraw)
			{
				DrawNodeDefault(e);
			}
		}

		// TreeNodeMouseClickEventArgsのNodeは、削除済みだとParentプロパティの参照に失敗しNullRefとなるため、
		// Indexでの存在確認、および自身がParentのNodesに含まれているかのIndex比較を追加した
		private static bool isDetachedNode(TreeNode node)
		{
			// A removed node has no TreeView. A root must sit at its own Index in the view's
			// Nodes, so an index out of range or a different node there means it was removed;
			// nodes with a parent count as attached.
			TreeView treeView = node.TreeView;
			if (treeView == null)
			{
				return true;
			}

			if (node.Parent != null)
			{
				return false;
			}

			int index = node.Index;

			if (index < 0 || index >= treeView.Nodes.Count)
			{
				return true;
			}

			return !ReferenceEquals(treeView.Nodes[index], node);
		}

		/// <summary>本家DrawNode</summary>
		public void DrawNodeDefault(DrawTreeNodeEventArgs e)
		{
			// Nodes that are null, removed or given an empty rectangle are skipped.
			if (e.Node == null)
			{
				return;
			}

			if (isDetachedNode(e.Node))
			{
				return;
			}
			if (e.Bounds.Width == 0 || e.Bounds.Height == 0)
			{
				return;
			}

			// Selected rows use HighlightBackColor; a row whose own background equals that color
			// is treated as selected too.
			Color backColor = ((e.Node.BackColor.IsEmpty == true) ? this.BackColor : e.Node.BackColor); // 要素の背景色設定
			backColor = (((e.State & TreeNodeStates.Selected) == 0) ? backColor : HighlightBackColor);
			bool isSelected = (((e.State & TreeNodeStates.Selected) != 0) || (backColor == HighlightBackColor));
			// Without focus, HideSelection draws the row as unselected, otherwise
			// NonActiveHighlightBackColor is used.
			if (isSelected && e.Node.TreeView != null && !e.Node.TreeView.Focused)
			{
				if (HideSelection)
				{
					backColor = ((e.Node.BackColor.IsEmpty == true) ? this.BackColor : e.Node.BackColor); // 要素の背景色設定
					isSelected = false;
				}
				else
				{
					backColor = NonActiveHighlightBackColor;
				}
			}
			ObvoNix.Util.HsvColor.ResetAdjustColorValueParam();
			using (SolidBrush backBrush = new SolidBrush(backColor))
			{
				// FullRowSelect fills the whole row; otherwise only the label area is filled.
				e.Graphics.FillRectangle(backBrush, FullRowSelect ? e.Bounds : e.Node.Bounds);
			}

			// The image goes in a square of row height just left of the label.
			Rectangle box = new Rectangle(e.Node.Bounds.Left - e.Node.Bounds.Height, e.Node.Bounds.Top, e.Node.Bounds.Height, e.Node.Bounds.Height);

			// Icons are drawn at the right edge first; their total width is later taken off the
			// text width.
			int iconWidth = DrawNodeIcons(e, isSelected).Width;

			#region フォルダーのイメージ
			if (ImageList != null && DrawMode == TreeViewDrawMode.OwnerDrawAll)
			{
				if (e.Node.Parent != null || !String.IsNullOrEmpty(e.Node.Text))
				{
					// Grows the square to the ImageList size around its center: a 16-pixel row
					// with 20-pixel images gives sp = 2, and Inflate(2, 2) yields a 20×20 box.
					int sp = (ImageList.ImageSize.Height - e.Node.Bounds.Height) / 2;
					box.Inflate(sp, sp);
					Image image = null;
					int index = isSelected ? e.Node.SelectedImageIndex : e.Node.ImageIndex;
					// A key wins over an index. Lookup order is ImageDic, then the
					// GetAlternateNodeImage handler, then ImageList, whose image is copied into
					// ImageDic.
					String key = isSelected ? e.Node.SelectedImageKey : e.Node.ImageKey;
					if (!String.IsNullOrEmpty(key))
					{
						//実行時、ImageDicにキーが存在しなければ代替器にコールしてみる
						if (!ImageDic.ContainsKey(key))
						{
							if (GetAlternateNodeImage != null)
							{
								GetAlternateNodeImage(this, key);
							}
						}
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
					else if (0 <= index && index < ImageList.Images.Count)
					{
						key = index.ToString();
						//キーを使っていないので、
						//画像リストを入れ替えても確実反映されるためにはここでセットする必要がある
						if (!ImageDic.ContainsKey(key))
						{
							SetImage(key, ImageList.Images[index] as Bitmap);
						}
						image = ImageDic[key];
					}
					if (image != null)
					{
						if (isSelected && ReverseDrawSelectedImage)
						{
							// Whitened copies are cached under the key, which for index-drawn
							// images is the index string.
							image = getSelectedImage(key, image as Bitmap);
						}
						try
						{
							// Drawing happens under a lock on the bitmap, and any drawing
							// exception is dropped so painting carries on.
							lock (image) { e.Graphics.DrawImage(image, box); }
						}
						catch (Exception) { }
					}
				}
			}
			#endregion

			#region ノードの横線
			using (Pen pen = new Pen(Color.FromArgb(109, 109, 109), 1))
			{
				pen.DashStyle = DashStyle.Dot;
				if (ShowLines)
				{
					int box_width = ((ImageList == null) ? 0 : this.ImageList.ImageSize.Width);
					// Connector column: 8 pixels plus one and a quarter image widths left of the
					// label; a label at 60 with 16-pixel images puts it at 60 - 8 - 16 - 4 = 32.
					int centerX = e.Node.Bounds.Left - 8 - box_width - box_width / 4;
					int centerY = e.Node.Bounds.Top + e.Node.Bounds.Height / 2;
					if (e.Node.Parent != null || ShowRootLines)
					{
						e.Graphics.DrawLine(pen, centerX, centerY, ImageList == null ? e.Node.Bounds.Left + 1 : centerX + box_width / 2, centerY);    //子で横線
					}
					// The last sibling gets an elbow ending at the row's middle; other rows get a
					// full-height line, except the first root with root lines, whose line starts
					// at the middle.
					if (e.Node.NextNode == null)
					{
						e.Graphics.DrawLine(pen, centerX, e.Node.Bounds.Top, centerX, centerY);                        //孫場合
					}
					else
					{
						int top = e.Node.Bounds.Top;
						int bottom = e.Node.Bounds.Bottom;
						if (e.Node.Parent == null && ShowRootLines)
						{
							if (e.Node.PrevNode == null)
							{
								top = centerY;
							}
						}
						e.Graphics.DrawLine(pen, centerX, top, centerX, bottom);

					}
					// Every ancestor that has a following sibling gets its vertical line continued
					// through this row at the ancestor's column.
					for (TreeNode parentNode = e.Node.Parent; parentNode != null; parentNode = parentNode.Parent)
					{
						if (parentNode.NextNode != null)    //同じ親を持つ兄弟
						{
							int parentX = parentNode.Bounds.Left - 8 - box_width - box_width / 4;
							e.Graphics.DrawLine(pen, parentX, e.Bounds.Y, parentX, e.Bounds.Bottom);
						}
					}

					//もとFolder演出のアイコンを復元
					if (ImageList == null && e.Node.Nodes.Count > 0)
					{


						if (e.Node.Parent != null || ShowRootLines)
						{
							System.Drawing.Bitmap plusMinus = ObvoNix.Properties.Resources.treeExpander;
							Rectangle r = new Rectangle(centerX - plusMinus.Width / 2, centerY - plusMinus.Height / 2, plusMinus.Width, plusMinus.Height);
							e.Graphics.DrawImage(plusMinus, r);
							using (Pen pen2 = new Pen(Color.FromArgb(75, 99, 167), 1))    //+/-を書く用に新発色で上書きしないと新発色で演出が出てしまう
							{
								e.Graphics.DrawLine(pen2, r.Left + 2, centerY, r.Left + 6, centerY);
								if (!e.Node.IsExpanded)
								{
									e.Graphics.DrawLine(pen2, centerX, r.Top + 2, centerX, r.Top + 6);
								}
							}
						}
					}



				}
			}
			#endregion

			#region ノードの文字
			// Text is skipped while editing so it does not show under the edit box.
			if (!e.Node.IsEditing)
			{
				Color foreColor = (e.Node.ForeColor.IsEmpty == true) ? this.ForeColor : e.Node.ForeColor;  // 要素の文字色設定
				foreColor = (isSelected == true) ? HighlightForeColor : foreColor;
				if ((e.State & TreeNodeStates.Grayed) != 0)
				{
					foreColor = Color.Gray;
				}
				if (HideSelection & isSelected && e.Node.TreeView != null && !e.Node.TreeView.Focused)
				{
					foreColor = this.ForeColor;
				}
				Rectangle textRect = e.Node.Bounds;
				// Text width is the row width minus the label's indent minus the icons; a
				// 300-pixel row with the label at 40 and 48 pixels of icons leaves 212, ending in
				// an ellipsis.
				int adjustWidth = Math.Abs(textRect.Left - e.Bounds.Left);
				textRect.Width = e.Bounds.Width - adjustWidth - iconWidth;
				TextRenderer.DrawText(e.Graphics, e.Node.Text, this.Font, textRect, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

			}
			#endregion

			// The drop marker is drawn last so it sits on top of the row.
			DrawDropTargetNode(e);

			// Tells the control not to draw the node itself.
			e.DrawDefault = false;
		}

		public Rectangle GetIconBounds(Rectangle nodeBounds)
		{
			// Lays out the icons as DrawNodeIcons does, with fixed states and no drawing. The
			// result is the leftmost icon's rectangle with Width set to the total; two 16-pixel
			// icons in a 200-pixel row give X = 166 and Width = 32.
			int positionShift = 0;
			Rectangle iconBounds = new Rectangle(0, 0, 0, 0);
			if (CheckBoxes)
			{
				var nShift = nodeBounds;
				nShift.X -= positionShift;
				var ret = getChecBoxIcon(true, nShift);

				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			if (DrawLockIcon)
			{
				var nShift = nodeBounds;
				nShift.X -= positionShift;
				LockStates lockState = LockStates.Lock;
				var ret = getLockIcon(lockState, nShift);

				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			if (DrawVisibleIcon)
			{
				var nShift = nodeBounds;
				nShift.X -= positionShift;
				Visibles visible = Visibles.Open;
				var ret = getVisibleIcon(visible, nShift);

				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			iconBounds.Width = positionShift;
			return iconBounds;
		}

		public Rectangle GetCheckBoxIconBounds(Rectangle nodeBounds)
		{
			// The true selected argument also fills the cache of whitened checkbox copies.
			return getChecBoxIcon(true, nodeBounds, true).Item2;
		}

		private Tuple<Bitmap, Rectangle> getChecBoxIcon(bool check, Rectangle nodeBounds, bool selected = false)
		{
			Bitmap image;
			SelectedImages selectedImage = SelectedImages.CheckOn;
			if (check == true)
			{
				image = Resources._24_check_on;
			}
			else
			{
				image = Resources._24_check_off;
				selectedImage = SelectedImages.CheckOff;
			}
			Size s = image.Size;
			// Placed 2 pixels inside the right edge and centered vertically.
			Rectangle box = new Rectangle(
				nodeBounds.Left + nodeBounds.Width - s.Width - 2,
				nodeBounds.Top + (nodeBounds.Height - s.Height) / 2,
				s.Width, s.Height);

			// When another icon width would not fit to its left, an empty rectangle is returned,
			// so narrow rows show no icon and clicks miss it. A 30-pixel span with a 16-pixel
			// image gives left 12, and 12 - 16 < 0.
			if (box.Left - s.Width < 0)
			{
				return new Tuple<Bitmap, Rectangle>(image, new Rectangle(0, 0, 0, 0));
			}
			if (selected)
			{
				image = getSelectedIconImage(selectedImage, image);
			}
			return new Tuple<Bitmap, Rectangle>(image, box);
		}

		private Tuple<Bitmap, Rectangle> getLockIcon(LockStates lockState, Rectangle nodeBounds, bool selected = false)
		{
			// The gray unlock copy is made only when both the global and the per-view theme
			// switches are on.
			if (ControlUtils.UseThemeColor && UseThemeColor && _iconUnLock == null)
			{
				_iconUnLock = (Bitmap)ControlUtils._CreateMultiplyGrayScaleImage(Resources._24_unlock);
			}
			Bitmap image = Resources._24_lock;
			if (lockState == LockStates.LockParent)
			{
				image = Resources._24_lock_parent;
			}
			if (lockState == LockStates.UnLock)
			{
				//もとのインスタンスに対して操作しない
				image = _iconUnLock != null ? _iconUnLock : Resources._24_unlock;
			}
			Size s = image.Size;
			Rectangle box = new Rectangle(
				nodeBounds.Left + nodeBounds.Width - s.Width - 2,
				nodeBounds.Top + (nodeBounds.Height - s.Height) / 2,
				s.Width, s.Height);

			if (box.Left - s.Width < 0)
			{
				return new Tuple<Bitmap, Rectangle>(image, new Rectangle(0, 0, 0, 0));
			}
			return new Tuple<Bitmap, Rectangle>(image, box);
		}

		private Tuple<Bitmap, Rectangle> getVisibleIcon(Visibles visible, Rectangle nodeBounds, bool selected = false)
		{
			Bitmap image = Resources._24_eyeopen;
			SelectedImages selectedImage = SelectedImages.EyeOpen;
			// Open is the default; HalfOpen and Close choose other bitmaps and their own cache
			// slots.
			if (visible == Visibles.HalfOpen)
			{
				image = Resources._24_eyehalfopen;
				selectedImage = SelectedImages.EyeHalfOpen;
			}
			if (visible == Visibles.Close)
			{
				image = Resources._24_eyeclose;
				selectedImage = SelectedImages.EyeClose;
			}
			Size s = image.Size;
			Rectangle box = new Rectangle(
				nodeBounds.Left + nodeBounds.Width - s.Width - 2,
				nodeBounds.Top + (nodeBounds.Height - s.Height) / 2,
				s.Width, s.Height);

			if (box.Left - s.Width < 0)
			{
				return new Tuple<Bitmap, Rectangle>(image, new Rectangle(0, 0, 0, 0));
			}
			if (selected)
			{
				image = getSelectedIconImage(selectedImage, image);
			}
			return new Tuple<Bitmap, Rectangle>(image, box);
		}

		private Bitmap getSelectedImage(String imageName, Bitmap image)
		{
			// Cached by image name, so the first bitmap drawn under a name fixes its whitened
			// copy.
			if (selectedImages.ContainsKey(imageName))
			{
				return selectedImages[imageName];
			}
			Bitmap selectedImage = HsvColor.ChangeColor(image, Color.White);
			selectedImages.Add(imageName, selectedImage);
			return selectedImage;
		}

		private enum SelectedImages { CheckOn, CheckOff, EyeOpen, EyeHalfOpen, EyeClose }
		private Bitmap getSelectedIconImage(SelectedImages selectedImage, Bitmap image)
		{
			// One whitened copy per icon kind, shared by every row.
			if (selectedIconImages.ContainsKey(selectedImage))
			{
				return selectedIconImages[selectedImage];
			}
			Bitmap selectedImagewhite = HsvColor.ChangeColor(image, Color.White);
			selectedIconImages.Add(selectedImage, selectedImagewhite);
			return selectedImagewhite;
		}

		#endregion
		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			// A nested OnDrawNode for a node already being drawn is skipped; the node is released
			// after the base call.
			if (drawingNodeList.Contains(e.Node)) return;
			drawingNodeList.Add(e.Node);
			base.OnDrawNode(e);
			drawingNodeList.Remove(e.Node);
		}
		private class Boolean { public bool value; public Boolean(bool v) { value = v; } }

		public void DrawDropTargetNode(DrawTreeNodeEventArgs e)
		{
			// Draws only on DropNode. Prev marks the top edge, Next the bottom, ParentNext the
			// bottom from the parent's indent, Last the bottom from the first root's indent; Child
			// boxes a collapsed row or draws at the child indent when expanded.
			if (!ReferenceEquals(e.Node, DropNode) || DropNode == null)
			{
				return;
			}
			using (Pen pen = new Pen(DropTargetLineColor))
			{
				Rectangle nodeBounds = e.Node.Bounds;
				int left = nodeBounds.Left - nodeBounds.Height, height = nodeBounds.Bottom - 1;
				switch (DropPosition)
				{
					case DropTargetPosition.Prev:
						height = nodeBounds.Top;
						left = nodeBounds.Left - nodeBounds.Height;
						break;
					case DropTargetPosition.ParentNext:
						if (e.Node.Parent != null)
						{
							height = nodeBounds.Bottom - 1;
							left = e.Node.Parent.Bounds.Left - nodeBounds.Height;
						}
						else
						{
							height = nodeBounds.Bottom - 1;
							left = nodeBounds.Left - nodeBounds.Height;
						}
						break;
					case DropTargetPosition.Child:
						// Uses the FolderTag flag, so a node without a FolderTag is always boxed.
						if (isExpanded(e.Node) == false)
						{
							//Indent的なやつ
							e.Graphics.DrawRectangle(pen, left, nodeBounds.Top, e.Bounds.Width - left - 1, nodeBounds.Height - 1);
							return;
						}
						else
						{
							height = nodeBounds.Bottom - 1;
							left = nodeBounds.Left - nodeBounds.Height + nodeBounds.Height;
						}
						break;
					case DropTargetPosition.Last:
						height = nodeBounds.Bottom - 1;
						nodeBounds = Nodes[0].Bounds;
						left = nodeBounds.Left - nodeBounds.Height;
						break;
					case DropTargetPosition.Next:
						height = nodeBounds.Bottom - 1;
						left = nodeBounds.Left - nodeBounds.Height;
						break;
					default:
						return;
				}
				e.Graphics.DrawLine(pen, left, height, this.Width, height);
			}
		}

		/// <summary>
		/// Same layout as GetIconBounds but from the event rectangle, with each node's real states,
		/// and each icon is drawn.
		/// </summary>
		public Rectangle DrawNodeIcons(DrawTreeNodeEventArgs e, bool selected)
		{
			int positionShift = 0;
			Rectangle iconBounds = new Rectangle(0, 0, 0, 0);
			if (CheckBoxes)
			{
				var nShift = e.Bounds;
				nShift.X -= positionShift;
				var ret = getChecBoxIcon(e.Node.Checked, nShift, selected);

				e.Graphics.DrawImage(ret.Item1, ret.Item2);
				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			if (DrawLockIcon)
			{
				var nShift = e.Bounds;
				nShift.X -= positionShift;
				LockStates lockState = LockStates.Lock;
				if (CheckNodeLocked != null)
				{
					lockState = CheckNodeLocked(e.Node);
				}
				var ret = getLockIcon(lockState, nShift, selected);

				e.Graphics.DrawImage(ret.Item1, ret.Item2);
				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			if (DrawVisibleIcon)
			{
				var nShift = e.Bounds;
				nShift.X -= positionShift;
				Visibles visible = Visibles.Open;
				if (CheckNodeVisibleState != null)
				{
					visible = CheckNodeVisibleState(e.Node);
				}
				var ret = getVisibleIcon(visible, nShift, selected);

				e.Graphics.DrawImage(ret.Item1, ret.Item2);
				positionShift += ret.Item2.Width;
				iconBounds = ret.Item2;
			}

			iconBounds.Width = positionShift;
			return iconBounds;
		}

		public Rectangle DrawNodeCheckBoxIcon(DrawTreeNodeEventArgs e, bool selected)
		{
			// Draws only the checkbox, at the position it has in the full layout.
			Rectangle nShift = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
			var ret = getChecBoxIcon(e.Node.Checked, nShift, selected);

			e.Graphics.DrawImage(ret.Item1, ret.Item2);

			return ret.Item2;
		}
		public Rectangle DrawNodeLockIcon(DrawTreeNodeEventArgs e, bool selected)
		{
			Rectangle nShift = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
			int positionShift = 0;

			if (CheckBoxes)
			{
				var checkRet = getChecBoxIcon(e.Node.Checked, nShift);
				positionShift += checkRet.Item2.Width;
			}
			// Shifted left by the checkbox width so the lock lands where the full layout puts it.
			nShift = new Rectangle(e.Bounds.X - positionShift, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

			LockStates lockState = LockStates.Lock;
			if (CheckNodeLocked != null)
			{
				lockState = CheckNodeLocked(e.Node);
			}
			var ret = getLockIcon(lockState, nShift, selected);

			e.Graphics.DrawImage(ret.Item1, ret.Item2);

			return ret.Item2;
		}
		public Rectangle DrawNodeVisibleIcon(DrawTreeNodeEventArgs e, bool selected)
		{
			Rectangle nShift = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
			int positionShift = 0;

			if (CheckBoxes)
			{
				var ret = getChecBoxIcon(e.Node.Checked, nShift);
				positionShift += ret.Item2.Width;
			}

			if (DrawLockIcon)
			{
				nShift = new Rectangle(e.Bounds.X - positionShift, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

				LockStates lockState = LockStates.Lock;
				if (CheckNodeLocked != null)
				{
					lockState = CheckNodeLocked(e.Node);
				}
				var ret = getLockIcon(lockState, nShift);

				positionShift += ret.Item2.Width;
			}
			// Shifted left by the checkbox and lock widths so the eye lands where the full layout
			// puts it.
			nShift = new Rectangle(e.Bounds.X - positionShift, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

			Visibles visible = Visibles.Open;
			if (CheckNodeVisibleState != null)
			{
				visible = CheckNodeVisibleState(e.Node);
			}
			var ret2 = getVisibleIcon(visible, nShift, selected);

			e.Graphics.DrawImage(ret2.Item1, ret2.Item2);

			return ret2.Item2;
		}
		#endregion
		#region ノードの索引処理

		/// <summary>
		/// Counts nested BeginUpdate calls made through this class; WndProc drops reflected
		/// notifications while it is above zero. Calls through a TreeView-typed reference reach the
		/// base method and skip the counter.
		/// </summary>
		int callBeginEditCount = 0;
		public void BeginUpdate()
		{
			callBeginEditCount++;
			base.BeginUpdate();
		}

		public void EndUpdate()
		{
			// Every EndUpdate, nested or not, runs InitializeNode so that new nodes get ids and
			// stored state.
			callBeginEditCount--;
			base.EndUpdate();
			InitializeNode();
		}

		public void SetNodeId(TreeNode inNode, Guid inId)
		{
			nodeIdDic[inNode] = inId;
			idNodeDic[inId] = inNode;
		}

		public void InitializeNode()
		{
			// Needs both the shared manager and an InitializeNodeId handler.
			if (fsm == null) return;
			if (InitializeNodeId == null) return;
			isInitializeNode = true;
			foreach (var node in AllNodes())
			{
				if (nodeIdDic.ContainsKey(node) == false)
				{
					SBTreeViewInitializeNodeEventArgs ea = new SBTreeViewInitializeNodeEventArgs(node);
					InitializeNodeId(this, ea);

					// An empty id leaves the node untracked; it will be offered to the handler
					// again on the next EndUpdate.
					if (ea.Id != Guid.Empty)
					{
						if (idNodeDic.ContainsKey(ea.Id))
						{
							nodeIdDic.Remove(idNodeDic[ea.Id]);
						}
						SetNodeId(node, ea.Id);
						if (ea.IsLeaf == false)
						{
							// A non-leaf node seen for the first time stores its initial expand
							// flag; then the stored flag is applied through Expand/Collapse, which
							// write the state back.
							if (fsm.IsExistValue(FSMId, ea.Id) == false)
							{
								UpdateNodeFSM(node, ea.IsInitializeExpand);
							}
							if (fsm.GetExpand(FSMId, ea.Id) == true)
							{
								Expand(node);
							}
							else
							{
								Collapse(node);
							}
						}
					}
				}
			}

			// カレントIdが記憶されていたら選択する
			if (Id != Guid.Empty)
			{
				// Selects the node whose id was stored as current by OnAfterSelect.
				Guid CurrendId = fsm.GetCurrentId(FSMId, Id);
				if (CurrendId != Guid.Empty)
				{
					foreach (var pair in nodeIdDic)
					{
						if (pair.Value == CurrendId)
						{
							SelectedNode = pair.Key;
							break;
						}
					}
				}
			}
			isInitializeNode = false;
		}


		/// <summary>
		/// Pre-order list. With ignoreCloseFolder false it descends into every node with children;
		/// with true it descends only into expanded ones.
		/// </summary>
		static public List<TreeNode> ParseNodes(TreeNodeCollection col, bool ignoreCloseFolder = false)
		{
			List<TreeNode> list = new List<TreeNode>();
			foreach (TreeNode node in col)
			{
				list.Add(node);
				if ((ignoreCloseFolder == false && node.Nodes.Count > 0) || node.IsExpanded)
				{
					list.AddRange(ParseNodes(node.Nodes, ignoreCloseFolder));
				}
			}
			return list;
		}

		public List<TreeNode> AllNodes(bool ignoreCloseFolder = false)
		{
			return ParseNodes(Nodes, false);
		}
		public void SetupFolderStatusManager(Guid inId, Guid inFSMId)
		{
			Id = inId;
			FSMId = inFSMId;
		}
		public void SetupFolderStatusManager(Guid inId)
		{
			SetupFolderStatusManager(inId, Guid.Empty);
		}

		#endregion
		/// <summary>
		/// Repaints the node's full-width row, icons included.
		/// </summary>
		public void InvalidateNodeLine(TreeNode inNode)
		{
			if (inNode == null) return;
			var bounds = inNode.Bounds;  // ツリーのBunds
			bounds.X = 0; // 左
			bounds.Width = this.Width; // 横幅
			this.Invalidate(bounds);
		}

		/// <summary>
		/// Groups nodes by parent (roots under a placeholder node), sorts each group and moves it
		/// into a block starting at the group's smallest index. Siblings C, A, B at 1, 3, 4 become
		/// A, B, C at 1, 2, 3, and an unlisted node at 2 moves to 4.
		/// </summary>
		public Dictionary<TreeNode, List<TreeNode>> SortNode(List<TreeNode> inNodeList)
		{
			//親ノードを格納するダミーノードを作成
			TreeNode parentNull = new TreeNode();
			parentNull.ForeColor = this.ForeColor;
			parentNull.BackColor = this.BackColor;

			//親ごとに振り分け
			Dictionary<TreeNode, List<TreeNode>> sortedNodeDictionary = new Dictionary<TreeNode, List<TreeNode>>();
			foreach (TreeNode node in inNodeList)
			{
				var parent = node.Parent == null ? parentNull : node.Parent;
				if (!sortedNodeDictionary.ContainsKey(parent))
				{
					sortedNodeDictionary.Add(parent, new List<TreeNode>());
				}
				sortedNodeDictionary[parent].Add(node);
			}

			BeginUpdate();
			// 振り分けられた辞書を使ってそれぞれの階層でソート
			foreach (var nodeList in sortedNodeDictionary)
			{

			
				var nodeCollection = nodeList.Key == parentNull ? Nodes : nodeList.Key.Nodes;
				//とりあえずノードリストの位置で一番上位になる時の番号
				int minIndex = nodeCollection.Count;
				foreach (var listNode in nodeList.Value)
				{
					if(minIndex >listNode.Index)
					{
						minIndex = listNode.Index;
						if(minIndex==0)
						{
							break;
						}
					}
				}
				// Culture-sensitive text order unless SortUserComparison is set.
				Comparison<TreeNode> comparison = (a,b)=>
					{
						return string.Compare(a.Text, b.Text);
					};
				if (SortUserComparison != null)
				{
					comparison = this.SortUserComparison;
				}
				nodeList.Value.Sort(comparison);

				for (int i = 0; i < nodeList.Value.Count; i++)
				{
					var node = nodeList.Value[i];
					if (node.Index != minIndex + i)
					{
						node.Remove();
						nodeCollection.Insert(minIndex + i, node);
					}
				}
			}
			// Also runs InitializeNode; moved nodes keep their ids because they are the same node
			// objects.
			EndUpdate();

			// The returned lists are sorted, keyed by parent or by the placeholder for roots.
			return sortedNodeDictionary;
		}
		public Dictionary<TreeNode, List<TreeNode>> SortNode(TreeNodeCollection inNodes)
		{
			List<TreeNode> list = new List<TreeNode>(inNodes.Count);
			foreach (TreeNode node in inNodes)
			{
				list.Add(node);
			}
			return SortNode(list);
		}

		public Comparison<TreeNode> SortUserComparison;
		private void SBTreeView_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Marking KeyPress handled stops the native type-ahead search when
			// DisableKeyboardSearch is set.
			e.Handled = DisableKeyboardSearch;
		}

		public void ChangeNodeText(TreeNode inNode, string inText, bool inIsChangeName = false)
		{
			if (inIsChangeName)
				inNode.Name = inText;
			inNode.Text = inText;
			TreeNode node;
			//実行中の検索結果ノードを変更した場合に起こる。
			if (IsSearching && DictionaryResultToSource.TryGetValue(inNode, out node))
			{
				if (inIsChangeName)
					node.Name = inText;
				node.Text = inText;
			}
		}

		public TreeNode FindNode(string inPath, bool inIsSamePathOnly = false)
		{
			List<string> pathList = new List<string>(2);
			pathList.Add(inPath.ToUpper());
			// Matching ignores case. For a path like "C:\dir" the form "C:\\dir" is also tried.
			string[] keys = pathList[0].Split(new string[] { ":" + PathSeparator }, StringSplitOptions.None);
			if (keys.Length==2 && keys[1].Length > 0)
			{
				if (keys[1][0].ToString() != PathSeparator)
				{
					pathList.Add(keys[0] + ":" + PathSeparator + PathSeparator + keys[1]);
				}
			}

			TreeNode rootNode = null;
			foreach (var node in ParseNodes(Nodes))
			{
				foreach (String path in pathList)
				{
					string paths = node.FullPath.ToUpper();
					// An exact FullPath match is returned at once; otherwise the deepest node
					// whose path is a prefix of a candidate is kept. Searching "c:\data\x" with
					// nodes "C:" and "C:\DATA" returns "C:\DATA", or null when inIsSamePathOnly is
					// set.
					if (paths == path)
					{
						return node; // path検索。
					}
					else if (paths.Length <= path.Length)
					{
						if ((rootNode == null ? 0 : rootNode.FullPath.Length) < paths.Length && paths == path.Substring(0, paths.Length))
						{
							//検索対象のフルパス文字列開始文字がノードのパスと一致してて
							//ルートノードとしてセットされている文字列よりも長い場合は置換対象
							rootNode = node;
						}
					}
				}
			}
			if (inIsSamePathOnly)
			{
				return null;
			}
			return rootNode;
		}

		/// <summary>ノードにPlusMinusを描く</summary>
		public void DrawPlusMinus(Graphics inGraphics, Color inBackColor, int inX, int inY, TreeNode inNode)
		{
			// ノードに子供が1つ以上存在するとき
			if (inNode.Nodes.Count == 0)
			{
				return;
			}
			// Box of PlusMinusSize - 1 centered on the point: with size 9, an 8×8 box starting 4
			// pixels left and above.
			Rectangle r = new Rectangle(inX - PlusMinusSize / 2, inY - PlusMinusSize / 2, PlusMinusSize - 1, PlusMinusSize - 1);
			using (SolidBrush b = new SolidBrush(inBackColor))
			{
				// Fills with the background first to erase connector lines under the box.
				inGraphics.FillRectangle(b, r);    //+/-を書く前に背景色で引いた線を上書きして消す
			}
			using (Pen p = new Pen(Color.DarkGray, 1f))
			{
				inGraphics.DrawRectangle(p, r);
				inGraphics.DrawLine(p, r.Left + 2, inY, r.Right - 2, inY);
				// Uses the FolderTag flag, so nodes without one always show a plus.
				if (!isExpanded(inNode))
				{
					inGraphics.DrawLine(p, inX, r.Y + 2, inX, r.Bottom - 2);
				}
			}
		}

		/// <summary>ホイールしたとき</summary>
		private void SBTreeView_MouseWheel(object sender, MouseEventArgs e)
		{
			//横線とかのドットが重なるのが嫌なので
			if (DrawMode != TreeViewDrawMode.Normal &&
				User32.IsHScrollBarVisible(this) && !User32.IsVScrollBarVisible(this))
			{
				Invalidate();
			}
		}

		public bool GetExpanded(TreeNode inNode)
		{
			// Falls back to the native state for a null manager or a node without an id.
			if (inNode == null || fsm == null) return inNode?.IsExpanded ?? false;

			Guid id;
			if (!nodeIdDic.TryGetValue(inNode, out id))
			{
				return inNode.IsExpanded;
			}
			return fsm.GetExpand(id);
		}

		///<summary>ノードの辞書をクリアする</summary>
		public void ClearNodeDic()
		{
			this.nodeIdDic.Clear();
			this.idNodeDic.Clear();
		}

		protected override void Dispose(bool disposing)
		{
			// Releases only the cached whitened copies; ImageDic bitmaps are left to
			// ClearImageDic. The flag makes the base dispose run once.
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

		public SBTreeView() : base()
		{
			// InitializeComponent hooks DrawNode before the other handlers are attached.
			InitializeComponent();
			EnableEmptyNodeExpand = true;

			KeyPress += new KeyPressEventHandler(SBTreeView_KeyPress);

			MouseWheel += new MouseEventHandler(SBTreeView_MouseWheel);

			ForeColor = ControlUtils.DefaultForeColor;

			if (!DefaultBackColor.IsEmpty)
			{
				BackColor = DefaultBackColor;
			}
		}

		/// <summary>
		/// inFSMIdとしてGuid Empty以外を指定すると最後に開いたノードが記憶される
		/// </summary>
		public SBTreeView(Guid inId, Guid inFSMId) : this()
		{
			SetupFolderStatusManager(inId, inFSMId);
		}

		public SBTreeView(Guid inId) : this(inId, Guid.Empty)
		{
		}

		#region ISupportInitialize メンバ

		public void BeginInit()
		{
		}

		private bool endInited = false;
		/// <summary>
		/// The first call raises BeforeEndInit, builds the tab page map, hooks drag scrolling and
		/// raises AfterEndInit. Later calls skip those steps but apply the draw mode and theme
		/// colors again.
		/// </summary>
		public void EndInit()
		{
			if (endInited == false)
			{
				if (BeforeEndInit != null)
				{
					BeforeEndInit(this, EventArgs.Empty);
				}
			}

			if (!DesignMode)
			{
				if (SourceTabControl != null && endInited == false)
				{
					pageDic = new Dictionary<string, Control>();

					foreach (TabPage page in SourceTabControl.TabPages)
					{
						// pagePanelを追加
						// すでに存在しているものを使う
						Control pagePanel = null;
						bool insertedControl = false;
						// A page whose only child is a SplitContainer or Panel reuses it;
						// otherwise a docked Panel is created and the page's controls are moved
						// into it.
						if (page.Controls.Count == 1)
						{
							pagePanel = page.Controls[0] as SplitContainer;
							if (pagePanel == null)
							{
								pagePanel = page.Controls[0] as Panel;
							}
						}
						if (pagePanel == null)
						{
							pagePanel = new Panel();
							pagePanel.Dock = DockStyle.Fill;
							insertedControl = true;
						}
						// Panels go on the TabControl's parent and the TabControl is hidden, so
						// the tree selection decides which panel shows; a page without a string
						// Tag gets a panel that is never shown.
						SourceTabControl.Parent.Controls.Add(pagePanel);
						pagePanel.Visible = false;

						// pageから中身を移動
						if (insertedControl)
						{
							Control[] controls = new Control[page.Controls.Count];
							// ListをArrayに
							page.Controls.CopyTo(controls, 0);
							foreach (Control control in controls)
							{
								pagePanel.Controls.Add(control);
							}
						}

						var tag = page.Tag as String;
						if (tag != null)
						{
							pageDic.Add(tag, pagePanel);
						}
					}
					SourceTabControl.Visible = false;
				}

				if (UseDefaultOwnerDraw)
				{
					//デザインプロパティでオーナードロー指定したときやイベント内でも一応対応
					DrawMode = TreeViewDrawMode.OwnerDrawAll;
				}

				//変数がアクセス可能なタイミング的にここくらいに追加
				if (ControlUtils.UseThemeColor && UseThemeColor)
				{
					// Only opaque back colors are replaced by the theme color, so a transparent
					// one is kept.
					if(BackColor.A==255)
					{
						BackColor = ControlUtils.DefaultBackColor;
					}
					ForeColor = ControlUtils.FORE_COLOR;
				}

			}
			if (endInited == false)
			{
				//ドラッグスクロールのみ初期化時に更新する設計
				SupportDragScroll();
				if (AfterEndInit != null)
				{
					AfterEndInit(this, EventArgs.Empty);
				}
			}
			endInited = true;
		}
		/// <summary>
		/// When true, BeginEditList and EndEditList run their work through ActionWithoutEvents, and
		/// WndProc drops reflected notifications while a saved search text is pending.
		/// </summary>
		[Browsable(true), Description("BeginEditList、EndEditList時に各種通知を行わない場合はtrueを設定します"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IgnoreNotifyOnEditListMethods { get; set; } = false;

		#endregion
	}
}
