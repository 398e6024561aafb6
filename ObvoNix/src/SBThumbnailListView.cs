/*
 * Displays a scrollable list of items as tiles that flow left to right and wrap to a new row at
 * the control's width. Each tile gets a thumbnail, an optional check box and a text label, and the
 * control handles mouse and arrow-key selection, in-place label editing, tooltips and
 * drag-and-drop reordering. Every change to Items calls back into CalcItemBound, which lays out
 * tiles from a given index on and stores client-coordinate bounds; painting, hit testing and
 * keyboard moves all read those bounds. SelectedItems and SelectedIndices mirror each other: a
 * change to either makes the owner rebuild the other, except while the selectedUpdating counter is
 * nonzero, when the caller must fill both lists itself and repaints wait until EndSelectedUpdate.
 * A separate updating counter from BeginUpdate and EndUpdate holds back per-tile repaints during
 * bulk changes and repaints everything once at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ObvoNix.Util;
using ObvoNixLibrary;

namespace ObvoNix
{
    public class SBThumbnailListView : SBUserControl, ISupportInitialize
    {
        #region Event

        /// <summary>
        /// Raised when a click on the label of the focused, already selected item is about to open
        /// the text box; setting CancelEdit in the handler keeps the editor closed.
        /// </summary>
        public event LabelEditEventHandler BeforeLabelEdit;
        /// <summary>
        /// Raised when the text box closes; the label argument is null if the text was not changed,
        /// and setting CancelEdit keeps the item's text as it was.
        /// </summary>
        public event LabelEditEventHandler AfterLabelEdit;

        /// <summary>
        /// Raised for each visible tile only while OwnerDraw is true; the handler can set
        /// DrawDefault to have the built-in drawing run after it.
        /// </summary>
        public event SBDrawThumbnailListViewItemEventHandler DrawItem;
        /// <summary>
        /// Dragging is offered only while a handler is attached, because MouseMove and DragOver
        /// both test for one; after a successful move drop it is raised once for each selected item
        /// that was moved.
        /// </summary>
        public event SBDropThumbnailListViewItemEventHandler DropItem;
        /// <summary>
        /// Raised on every default draw of a tile; an image the handler puts into the event
        /// arguments is drawn in place of the one from the item's image list.
        /// </summary>
        public event SBThumbnailListViewGetThumbnailImageEventHandler GetThumbnailImage;
        /// <summary>
        /// Raised from ClickItem for the clicked item and for each item a plain click clears, and
        /// from the selection helpers used after item changes and removals.
        /// </summary>
        public event ListViewItemSelectionChangedEventHandler ItemSelectionChanged;
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Raised after a check box click or a Space key press has flipped an item's Checked value.
        /// </summary>
        public event ItemCheckedEventHandler ItemChecked;
       
        #endregion

        #region privateメンバ変数
        /// <summary>
        /// 処置変更中かどうかを表わすカウンタ
        /// </summary>
        private int updating = 0;
        /// <summary>
        /// Nesting counter for batch selection changes. While it is above zero the two
        /// mirror-rebuild methods return at once and Invalidate(Rectangle) queues its rectangles
        /// instead of repainting.
        /// </summary>
        private int selectedUpdating = 0;
        /// <summary>
        /// Size.Empty means no tile size was set, so GetTileSize falls back to the image list sizes
        /// or to per-item text measurement.
        /// </summary>
        private Size tileSize = Size.Empty;
        /// <summary>
        /// Created on first use by the Items property; the two selection fields below are created
        /// the same way.
        /// </summary>
        private SBThumbnailListViewItemCollection items = null;

        /// <summary>
        /// Selected items and their positions in Items, kept as two lists that rebuild each other
        /// after every outside change.
        /// </summary>
        private SBSelectedListViewItemCollection selectedItems = null;
        private SBSelectedIndexCollection selectedIndices = null;

        /// <summary>
        /// Backing field for CheckBoxes, compared so that setting an unchanged value skips the
        /// relayout.
        /// </summary>
        private bool checkBoxes = false;

        /// <summary>規定のサムネイルの余白</summary>
        private static Padding defaultThumbnailPadding = new Padding(defaultThumbnailPaddingLeft, defaultThumbnailPaddingTop, defaultThumbnailPaddingRight, defaultThumbnailPaddingBottom);

        private const int defaultThumbnailPaddingLeft = 32;
        private const int defaultThumbnailPaddingTop = 4;
        private const int defaultThumbnailPaddingRight = 32;
        private const int defaultThumbnailPaddingBottom = 4;

        /// <summary>
        /// Check box geometry in pixels; with check boxes on, each tile gains 2 + 13 + 3 = 18
        /// pixels of width on its left side.
        /// </summary>
        private const int checkBoxSize = 13;
        private const int checkBoxPaddingLeft = 2;
        private const int checkBoxPaddingRight = 3;

        /// <summary>
        /// Vertical scroll offset seen by the last paint. Tile bounds are stored in client
        /// coordinates that include the scroll offset, so Paint lays every tile out again when the
        /// offset has changed since.
        /// </summary>
        private int prevScrollPosition = 0;

        /// <summary>
        /// Anchor of Shift range selection: the item last clicked without extending a range. A
        /// later Shift click selects every item between this one and the clicked one.
        /// </summary>
        private SBThumbnailListViewItem selectStartItem = null;

        /// <summary>
        /// Item the tooltip text was last set for, so moving within the same tile does not reset
        /// the tooltip.
        /// </summary>
        private SBThumbnailListViewItem toolTipItem = null;
        /// <summary>
        /// Color.Empty until read; the DropTargetLineColor getter then fills in the shared default.
        /// </summary>
        private Color dropTargetLineColor = Color.Empty;

        /// <summary>ドラッグ＆ドロップの開始を判定する距離</summary>
        private const int dragStartRange = 4;

        /// <summary>
        /// Client position of the last mouse press. It is used to require that press and release
        /// hit the same item, to measure the drag distance, and to refuse drags started on a check
        /// box.
        /// </summary>
        private Point mouseDownLocation = Point.Empty;

        /// <summary>
        /// Tile next to which the insertion line is drawn, and the side it is on. DragOver sets
        /// both, Paint draws the line from them, and ItemDrag turns them into a destination index.
        /// </summary>
        private SBThumbnailListViewItem dropTargetItem = null;
        private DropTargetPosition dropPosition = DropTargetPosition.None;

        private IContainer components;
        /// <summary>
        /// Hidden text box used for in-place label editing; its Tag holds the item under edit while
        /// it is shown.
        /// </summary>
        private SBTextBox sbTextBox1;
        private ToolTip toolTip1;

        /// <summary>
        /// Rectangles passed to Invalidate(Rectangle) while selectedUpdating is nonzero;
        /// EndSelectedUpdate repaints and empties them once the count returns to zero.
        /// </summary>
        private List<Rectangle> stackInvalidateRectList = new List<Rectangle>();

        #endregion


        /// <summary>選択状態が更新されているときに呼び出して、状態を更新する</summary>
        private void UpdateSelectedIndices()
        {
            // A nonzero count means a batch is already rebuilding one list from the other.
            // Returning here breaks the loop in which each collection's change handler would call
            // the other rebuild.
            if (this.selectedUpdating != 0)
                return;

            // Raising the counter makes the SelectedIndices.Clear and Add calls below skip their
            // own call back into UpdateSelectedItems.
            BeginSelectedUpdate();

            SelectedIndices.Clear();
            foreach(SBThumbnailListViewItem item in SelectedItems)
            {
                // An item no longer in Items yields -1 here; the collection's Add ignores an index
                // it already holds, so equal indices are stored only once.
                SelectedIndices.Add(Items.IndexOf(item));
            }

            EndSelectedUpdate();
        }

        /// <summary>選択状態が更新されているときに呼び出して、状態を更新する</summary>
        private void UpdateSelectedItems()
        {
            // The mirror of UpdateSelectedIndices: SelectedItems is rebuilt from the stored
            // indices, and the counter stops those adds from rebuilding the indices again.
            if (this.selectedUpdating != 0)
                return;

            BeginSelectedUpdate();

            SelectedItems.Clear();
            foreach(int index in SelectedIndices)
            {
                // Each stored index must still be in range for Items, or the indexer throws.
                SelectedItems.Add(Items[index]);
            }

            EndSelectedUpdate();
        }


        /// <summary>Whendesigning this control, specifize whether to display hilighted item when control does not have focus</summary>
        [DefaultValue(false)]
        public bool HideSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Set by ClickItem, which also updates every item's Focused flag. It is the item dragged,
        /// the starting point for arrow keys, and the only item whose label can be edited.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SBThumbnailListViewItem FocusedItem
        {
            get;
            set;
        } = null;

        /// <summary>
        /// Created on first access and bound to this control, so adds, inserts and removals lay
        /// tiles out again and correct the selection through the collection's overrides.
        /// </summary>
        public SBThumbnailListViewItemCollection Items
        {
            get
            {
                if (this.items == null)
                {
                    this.items = new SBThumbnailListViewItemCollection(this);
                }
                return this.items;
            }
        }

        /// <summary>テキスト編集を行えるかどうか</summary>
        [DefaultValue(false)]
        public bool LabelEdit
        {
            get;
            set;
        } = false;

        /// <summary>
        /// When TileSize is empty, the ImageSize of this list, or failing that of SmallImageList,
        /// sets the tile size and the thumbnail target size.
        /// </summary>
        public ImageList LargeImageList
        {
            get;
            set;
        }

        /// <summary>表示形式</summary>
        public View View
        {
            get; set;
        }

        /// <summary>タイル表示の場合のタイルのサイズ</summary>
        [DefaultValue(typeof(Size), "0, 0")]
        public Size TileSize
        {
            get
            {
                return this.tileSize;
            }
            set
            {
                this.tileSize = value;
                // Every tile depends on the tile size, so layout restarts from the first item, and
                // the focused item is then scrolled back into view.
                CalcItemBound(0);

                if(FocusedItem != null)
                {
                    EnsureVisible(Items.IndexOf(FocusedItem));
                }
            }
        }

        [DefaultValue(false)]
        public bool UseCompatibleStateImageBehavior
        {
            get;
            set;
        } = false;

        public ImageList SmallImageList
        {
            get;
            set;
        } = null;

        /// <summary>複数アイテムを選択出来るかどうか</summary>
        [DefaultValue(true)]
        public bool MultiSelect
        {
            // When false, the Ctrl and Shift paths in ClickItem are skipped, so each click
            // replaces the selection with one item.
            get;
            set;
        } = true;


        /// <summary>選択されているアイテム</summary>
        public SBSelectedListViewItemCollection SelectedItems
        {
            // Created on first access; its Add, Remove and Clear rebuild SelectedIndices through
            // the owner.
            get
            {
                if(this.selectedItems == null)
                {
                    this.selectedItems = new SBSelectedListViewItemCollection(this);
                }

                return this.selectedItems;
            }
        }

        /// <summary>選択されているアイテム</summary>
        public SBSelectedIndexCollection SelectedIndices
        {
            // Created on first access; its changes rebuild SelectedItems through the owner. The
            // stored numbers are positions in Items and go stale when Items changes, which is why
            // the item collection calls UpdateSelectedIndices after insertions and removals.
            get
            {
                if(this.selectedIndices == null)
                {
                    this.selectedIndices = new SBSelectedIndexCollection(this);
                }

                return this.selectedIndices;
            }
        }

        /// <summary>Gets or sets a value indicating whether the items in the control are drawn using default drawing or custom drawing.</summary>
        public bool OwnerDraw
        {
            // When true, Paint raises DrawItem for each visible tile and draws the default look
            // only if the handler sets DrawDefault.
            get;
            set;
        } = false;

        /// <summary>アイテムの左にチェックする四角を表示するかどうか</summary>
        [DefaultValue(false)]
        public bool CheckBoxes
        {
            get
            {
                return this.checkBoxes;
            }
            set
            {
                if(this.checkBoxes == value)
                    return;

                this.checkBoxes = value;
                // Turning check boxes on or off changes every tile's width, so layout restarts at
                // the first item before the repaint.
                CalcItemBound(0);
                this.Invalidate();
            }
        }

        public bool ShowItemToolTips
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the scroll bars are shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if the scroll bars are shown; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        public override bool AutoScroll
        {
            // The override only declares a default of true, the value the constructor sets, so the
            // designer writes no value for it.
            get
            {
                return base.AutoScroll;
            }
            set
            {
                base.AutoScroll = value;
            }
        }

        /// <summary>
        /// The override only declares the default of Control, the color the constructor sets;
        /// EndInit may replace it with a theme color at run time.
        /// </summary>
        [DefaultValue(typeof(Color), "Control")]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>サムネイル部分のマージン</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Padding ThumbnailPadding
        {
            // Padding around the thumbnail inside a tile. It is hidden from the designer; the four
            // int properties below expose its sides one at a time, each with its own default.
            get
            {
                return this.thumbnailPadding;
            }
            set
            {
                this.thumbnailPadding = value;
            }
        }

        /// <summary>サムネイル部分の左余白</summary>
        [DefaultValue(defaultThumbnailPaddingLeft)]
        public int ThumbnailPaddingLeft
        {
            // Padding is a struct, so each side is set on the field itself rather than on a copy
            // returned by ThumbnailPadding.
            get{return this.thumbnailPadding.Left;}
            set{this.thumbnailPadding.Left = value;}
        }

        /// <summary>サムネイル部分の上余白</summary>
        [DefaultValue(defaultThumbnailPaddingTop)]
        public int ThumbnailPaddingTop
        {
            get{return this.thumbnailPadding.Top;}
            set{this.thumbnailPadding.Top = value;}
        }

        /// <summary>サムネイル部分の右余白</summary>
        [DefaultValue(defaultThumbnailPaddingRight)]
        public int ThumbnailPaddingRight
        {
            get{return this.thumbnailPadding.Right;}
            set{this.thumbnailPadding.Right = value;}
        }

        /// <summary>サムネイル部分の下余白</summary>
        [DefaultValue(defaultThumbnailPaddingBottom)]
        public int ThumbnailPaddingBottom
        {
            get{return this.thumbnailPadding.Bottom;}
            set{this.thumbnailPadding.Bottom = value;}
        }

        // サムネイルの余白
        private Padding thumbnailPadding = SBThumbnailListView.defaultThumbnailPadding;
        
        /// <summary>DefaultValue of this property is true.</summary>
        [DefaultValue(true)]
        public bool UseThemeColor
        {
            get;
            set;
        } = true;

        /// <summary>
        /// チェックボックス領域の幅
        /// </summary>
        private int CheckBoxAreaWidth
        {
            // 18 pixels with check boxes on and 0 otherwise, so callers can add it without testing
            // CheckBoxes first.
            get
            {
                if (!this.CheckBoxes)
                    return 0;

                return checkBoxPaddingLeft + checkBoxSize + checkBoxPaddingRight;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color DropTargetLineColor
        {
            get
            {
                // The shared default is fetched on the first read and kept from then on.
                if (this.dropTargetLineColor.IsEmpty)
                    this.dropTargetLineColor = ControlUtils.DefaultDropTargetLineColor;
                
                return this.dropTargetLineColor;
            }
            set
            {
                this.dropTargetLineColor = value;
            }
        }

        /// <summary>アイテムの最小幅</summary>
        private int minWidth = 92;
        /// <summary>DefaultValue of this property is 2.</summary>
        [DefaultValue(2)]
        public int MinTextLine
        {
            // Number of text lines kept free at the bottom of a tile by DrawItemDefault; text that
            // needs more lines is trimmed with an ellipsis.
            get;
            set;
        } = 2;

        /// <summary>コンストラクタ</summary>
        public SBThumbnailListView()
        {
            // InitializeComponent runs first so the text box, tooltip and event handlers exist
            // before the properties below are set.
            InitializeComponent();

            // With AutoScroll on, the AutoScrollMinSize height computed by CalcItemBound produces
            // a vertical scroll bar.
            AutoScroll = true;

            // These colors are only starting values; EndInit may replace them with theme colors at
            // run time.
            ForeColor = ControlUtils.DefaultForeColor;
            BackColor = SystemColors.Control;
        }

        /// <summary>
        /// すべてのアイテムと選択状態をクリアする
        /// </summary>
        public void Clear()
        {
            // Items.Clear already empties the key map and the selection inside one BeginUpdate and
            // EndUpdate pair, so the control repaints once.
            Items.Clear();
            SelectedItems.Clear();
        }

        /// <summary>
        /// 一時的に処理を停止させる
        /// </summary>
        public void BeginUpdate()
        {
            // Calls nest: each BeginUpdate needs a matching EndUpdate, and only the call that
            // brings the count back to zero repaints.
            this.updating++;
        }

        /// <summary>
        /// 一時的に処理を停止させたのをもとに戻す
        /// </summary>
        public void EndUpdate()
        {
            this.updating--;
            if (this.updating == 0)
            {
                // CalcItemBound skipped its per-tile invalidation while the count was above zero,
                // so the whole control is repainted here instead.
                Invalidate();
            }
        }

        /// <summary>
        /// Opens a selection batch. Every call must be paired with EndSelectedUpdate, or repaints
        /// stay queued and the mirror rebuilds stay switched off.
        /// </summary>
        private void BeginSelectedUpdate()
        {
            this.selectedUpdating++;
        }

        private void EndSelectedUpdate()
        {
            this.selectedUpdating--;

            if(this.selectedUpdating == 0)
            {
                // Repaints queued during the batch are flushed only by the outermost call, after
                // both selection lists hold their final state.
                foreach(var rc in this.stackInvalidateRectList)
                {
                    Invalidate(rc);
                }
                this.stackInvalidateRectList.Clear();
            }
        }

        /// <summary>指定したアイテムが見えるようにスクロールする</summary>
        public void EnsureVisible(SBThumbnailListViewItem inItem)
        {
            // Bounds are client coordinates that already include the scroll offset, so a tile
            // above the view has a negative Y and one below has a Bottom past Height.
            Rectangle bounds = inItem.Bounds;

            // すでに収まってる場合はスクロールしない
            Rectangle visibleRect = new Rectangle(Point.Empty, this.Size);
            if (visibleRect.Contains(bounds))
                return;

            int y = Height - bounds.Bottom + AutoScrollPosition.Y;
            // AutoScrollPosition reads as a negative offset but is set with a positive one, hence
            // the negated y at the end. Above the view: scrolled 200 (Y -200) with Top -50 gives y
            // -150, scrolling to 150 so the tile's top meets the top edge. Below: Height 300, no
            // scroll and Bottom 420 give y -120, scrolling to 120 so the tile's bottom meets the
            // bottom edge.
            if (bounds.Y < 0)
            {
                // 上に隠れている
                y = AutoScrollPosition.Y - bounds.Top;
            }
            else
            {
                // 下の方に隠れている
                y = Height + AutoScrollPosition.Y - bounds.Bottom;
            }

            // The horizontal scroll position is set to zero as well.
            AutoScrollPosition = new Point(0, -y);
        }

        /// <summary>指定したインデックスのアイテムが見えるようにスクロールする</summary>
        public void EnsureVisible(int index)
        {
            // Indices outside Items are ignored rather than thrown on.
            if (index < 0 || index >= Items.Count)
                return;

            EnsureVisible(Items[index]);
        }

        /// <summary>
        /// Has the same signature as Control.Invalidate(Rectangle), so calls made through this
        /// class reach this method. It drops empty rectangles and queues the rest during a
        /// selection batch.
        /// </summary>
        public void Invalidate(Rectangle rc)
        {
            if(rc.Width == 0 || rc.Height == 0)
            {
                return;
            }

            if(this.selectedUpdating == 0)
            {
                base.Invalidate(rc);
            }
            else
            {
                // 選択状態更新中ならスタックしておく
                this.stackInvalidateRectList.Add(rc);
            }
        }

        private void InvalidateDropTargetItem()
        {
            if (dropTargetItem == null)
                return;

            var rc = dropTargetItem.Bounds;

            // ActiveBorder は右下に領域があるのでこうする
            rc.Width++;
            // The insertion line is drawn at x = Right, one pixel past the tile. Example: X 0 and
            // Width 92 put the line at x 92, and widening the rectangle to 93 brings that column
            // into the repaint.
            rc.Height++;
            Invalidate(rc);
        }

        /// <summary>ユーザー コントロールの指定した位置にあるリスト ビュー項目に関する情報を返します。 </summary>
        /// <returns>指定したポイントにある <see cref="T:System.Windows.Forms.ListViewHitTestInfo"></see> オブジェクト。</returns>
        /// <param name="inX">テストするポイントの x 座標。</param>
        /// <param name="inY">テストするポイントの y 座標。</param>
        public ListViewHitTestInfo HitTest(int inX, int inY)
        {
            // Tiles are tested in Items order and the first whose bounds hold the point wins; a
            // point on no tile returns null.
            foreach (SBThumbnailListViewItem item in Items)
            {
                if (!item.Bounds.Contains(inX, inY))
                    continue;

                // With check boxes on, the first 18 pixels of the tile report StateImage, which
                // MouseClick turns into a toggle and MouseMove uses to refuse a drag.
                if (CheckBoxes)
                {
                    // チェックボックス上
                    if(inX < item.Bounds.Left + CheckBoxAreaWidth)
                    {
                        return new ListViewHitTestInfo(item, null,
                            ListViewHitTestLocations.StateImage);
                    }
                }

                // サムネイルかテキスト上
                int diffY = inY - item.Bounds.Top;
                // The bottom two font heights of a tile count as label and the rest as image.
                // Example: a tile 96 high with a 12-pixel font reports Image for diffY below 72
                // and Label from 72 on.
                if (diffY < item.Bounds.Height - 2 * Font.Height)
                {
                    // サムネイル上
                    return new ListViewHitTestInfo(item, null,
                        ListViewHitTestLocations.Image);
                }
                else
                {
                    // テキスト上
                    return new ListViewHitTestInfo(item, null,
                        ListViewHitTestLocations.Label);
                }
            }
            return null;
        }

        /// <summary>Returns information about the list view item or subitem at a specified point within a control.</summary>
        /// <param name="point">The point to test, in client coordinates.</param>
        /// <returns>A ListViewHitTestInfo object containing information about the list view item or subitem at the specified point.</returns>
        public ListViewHitTestInfo HitTest(Point point)
        {
            return HitTest(point.X, point.Y);
        }

        /// <summary>
        /// テキストでアイテムを探す
        /// </summary>
        /// <param name="text">アイテム</param>
        /// <returns>見つからなかったら null が返される</returns>
        public SBThumbnailListViewItem FindItemWithText(string text)
        {
            return FindItemWithText(text, false, 0);
        }

        /// <summary>デフォルト実装の動作でテキストでアイテムを検索します。</summary>
        /// <returns>
        /// 指定した <paramref name="text"/> と同じテキストのテキストがあるかどうか、またはインデックスが指定した <paramref name="startIndex"/> アイテムのインデックス値を含む最初の <see cref="T:System.Windows.Forms.ListViewItem"/> ，それ以外の場合は null。
        /// </returns>
        /// <param name="text">検索するテキストを表す <see cref="T:System.String"/> </param>
        /// <param name="includeSubItemsInSearch">true 項目のサブ項目が検索に含まれているある場合。それ以外の場合は、false。</param>
        /// <param name="startIndex">検索の開始点として使用する <see cref="T:System.Windows.Forms.ListViewItem"/> 。</param>
        public SBThumbnailListViewItem FindItemWithText(string text, bool includeSubItemsInSearch, int startIndex)
        {
            return FindItemWithText(text, includeSubItemsInSearch, startIndex, false);
        }

        /// <summary>デフォルト実装の動作でテキストでアイテムを検索します。</summary>
        /// <returns>
        /// 指定した <paramref name="inText"/> とまたはテキストが開始する同じテキストのテキストが含まれているかどうか <paramref name="inIsPrefixSearch"/> が true であるインデックスが指定した <paramref name="inStartIndex"/> アイテムのインデックス値を含む最初の <see cref="T:System.Windows.Forms.ListViewItem"/> ，それ以外の場合は null。
        /// </returns>
        public SBThumbnailListViewItem FindItemWithText(string inText, bool inIncludeSubItemsInSearch, int inStartIndex, bool inIsPrefixSearch)
        {
            // Case is folded with ToUpper on both sides, so matching ignores letter case under the
            // current culture.
            var text = inText.ToUpper();

            // Items are scanned from the first in Items order, and the first match is returned.
            foreach (SBThumbnailListViewItem item in Items)
            {
                var itemText = item.Text.ToUpper();
                // A match is exact equality of the folded texts, or, with inIsPrefixSearch true,
                // folded item text that contains the search text anywhere.
                if (itemText == text || (inIsPrefixSearch && itemText.Contains(text)))
                {
                    return item;
                }
            }

            return null;
        }
        
        /// <summary>
        /// 指定したアイテムにアイコンに基づいて、リストを構築する
        /// </summary>
        public void InitializeItems(TreeNode inParentNode, TreeNodeCollection inNodes, Action<SBThumbnailListViewItem, TreeNode> inInitializeItemAction,
            Action inInitializeAction = null, System.Func<TreeNode, bool> inIsValidFunction = null)
        {
            // BeginUpdate holds back per-tile repaints while the list is rebuilt; EndUpdate at the
            // end repaints the control once.
            BeginUpdate();
            Items.Clear();

            // 親があったら追加する
            if (inParentNode != null)
            {
                // With a parent node, an item with the text .. is placed first and passed to the
                // callback together with the parent node.
                var node = Items.Add("..");
                if (inInitializeItemAction != null)
                {
                    if(inInitializeItemAction != null)
                    {
                        inInitializeItemAction(node, inParentNode);
                    }
                }
            }

            // inInitializeAction runs after the .. item and before any child is added.
            if(inInitializeAction != null)
            {
                inInitializeAction();
            }

            foreach (TreeNode node in inNodes)
            {
                // A null inIsValidFunction accepts every node; otherwise only the nodes it accepts
                // become items, in the order of inNodes.
                if(inIsValidFunction == null || inIsValidFunction(node))
                {
                    var addedNode = Items.Add(node.Text);
                    if (inInitializeItemAction != null)
                    {
                        if(inInitializeItemAction != null)
                        {
                            inInitializeItemAction(addedNode, node);
                        }
                    }
                }
            }

            EndUpdate();
        }

        /// <summary>タイルのサイズを取得する</summary>
        /// <returns>設定されたタイルのサイズ。設定されていなかったらイメージのサイズ。設定されていなければ Empty。</returns>
        private Size GetTileSize()
        {
            // An explicit TileSize is returned as set, with neither padding nor text height added.
            var tileSize = this.TileSize;

            if(tileSize != Size.Empty)
            {
                return tileSize;
            }

            // Without one, the large list's image size is used, then the small list's; with
            // neither, Size.Empty is returned and CalcItemBound sizes each tile from its text.
            if(this.LargeImageList != null)
            {
                tileSize = this.LargeImageList.ImageSize;
            }
            else if(this.SmallImageList != null)
            {
                tileSize = this.SmallImageList.ImageSize;
            }

            // Example: a 64 x 64 image with the default padding of 32, 4, 32, 4 gives 128 x 72,
            // and two 12-pixel text lines make the tile 128 x 96.
            if(tileSize != Size.Empty)
            {
                // サムネイルのパディングを足して
                tileSize += this.ThumbnailPadding.Size;

                // テキストの部分のサイズを足す
                tileSize.Height += 2 * this.Font.Height;
            }

            return tileSize;
        }
        
        /// <summary>指定した位置のアイテム以降の表示位置等を再計算する</summary>
        /// <param name="inIndex">計算しなおす位置</param>
        internal void CalcItemBound(int inIndex)
        {
            // Out-of-range start indices do nothing, which also covers an empty list;
            // AutoScrollMinSize is then left as it was.
            if (inIndex < 0 || inIndex >= Items.Count)
                return;

            // Reading Handle below on a disposed control would throw, so layout is skipped during
            // and after disposal.
            if (IsDisposed || Disposing)
                return;

            var tileSize = GetTileSize();
            // With a fixed tile width, the 18-pixel check box strip is added once for all tiles,
            // and the height is raised to at least the 13-pixel box.
            if (this.CheckBoxes && tileSize.Width > 0)
            {
                tileSize.Width += CheckBoxAreaWidth;
                if(tileSize.Height < SBThumbnailListView.checkBoxSize)
                {
                    tileSize.Height = SBThumbnailListView.checkBoxSize;
                }
            }

            // The first tile starts at x 0 and at Margin.Top shifted by the negative scroll
            // offset, so the stored bounds are client coordinates.
            Rectangle bounds = new Rectangle(new Point(0, Margin.Top + this.AutoScrollPosition.Y), tileSize);
            // A later start continues right after the previous tile in its row, so tiles before
            // inIndex keep their positions; callers must start from the first index whose
            // predecessors have not moved.
            if (inIndex > 0)
            {
                bounds.X = this.Items[inIndex - 1].Bounds.Right;
                bounds.Y = this.Items[inIndex - 1].Bounds.Top;
            }

            // The Graphics taken from the window handle is used only to measure text when tiles
            // are sized per item.
            using (Graphics g = Graphics.FromHwnd(Handle))
            {
                for (int i = inIndex; i < Items.Count; i++)
                {
                    SBThumbnailListViewItem item = Items[i];

                    // With no fixed tile size, a tile is its measured text plus the check box
                    // strip, at least 92 wide, and at least 13 high with check boxes. Example:
                    // text 40 wide gives 58 with check boxes, raised to 92.
                    if (tileSize.Width <= 0)
                    {
                        var measureSize = g.MeasureString(item.Text, item.Font);
                        var width = (int)Math.Ceiling(measureSize.Width);
                        var height = (int)Math.Ceiling(measureSize.Height);

                        // チェックボックスのサイズを足す
                        width += CheckBoxAreaWidth;

                        // チェックボックスのサイズを足した時に最小サイズ以下だった場合は、最小サイズにする
                        if(CheckBoxes && height < checkBoxSize)
                        {
                            height = SBThumbnailListView.checkBoxSize;
                        }

                        bounds.Size = new Size((width < this.minWidth) ? this.minWidth : width, height);
                    }

                    // A tile that would cross the right edge moves to the start of the next row,
                    // whose top is the current Y plus this tile's height plus Margin.Bottom. With
                    // per-item sizes the row step uses the height of the tile that wraps.
                    if (bounds.Right > Width)
                    {
                        bounds.X = 0;
                        bounds.Y += bounds.Height + Margin.Bottom;
                    }

                    // Position and Bounds are set together; the old bounds are kept so the area
                    // the tile leaves gets repainted.
                    var oldBounds = item.Bounds;
                    item.Position = bounds.Location;
                    item.Bounds = bounds;

                    // Inside BeginUpdate no per-tile repaint is made, since EndUpdate repaints
                    // everything.
                    if (updating == 0)
                    {
                        // oldBoundsは得られないことがあるので、その場合には再描画しない
                        if(oldBounds.Width != 0 && oldBounds.Height != 0)
                            Invalidate(oldBounds);

                        Invalidate(bounds);
                    }

                    // The next tile starts where this one ends, with no horizontal gap between
                    // tiles.
                    bounds.X += bounds.Width;
                }
            }

            // The scroll height is the last tile's bottom turned back into content coordinates.
            // Example: a Bottom of 250 while scrolled down 100 (AutoScrollPosition.Y -100) gives
            // 350. A width of 0 means no horizontal scrolling.
            AutoScrollMinSize = new System.Drawing.Size(0,
                Items.Count > 0 ? Items[Items.Count - 1].Bounds.Bottom - AutoScrollPosition.Y : 0);
        }

        private void SBThumbnailListView_MouseClick(object sender, MouseEventArgs e)
        {
            // A click while the editor is open only commits the edit; the click does not select
            // anything.
            if(sbTextBox1.Visible)
            {
                // テキスト編集中に他のアイテムをクリックしたら
                sbTextBox1_Leave(this, EventArgs.Empty);
                return;
            }

            ListViewHitTestInfo info = HitTest(e.Location);
            // The item under the release must be the one under the press, so pressing on one tile
            // and releasing on another, or pressing on empty space, selects nothing.
            if (info == null || info.Item != HitTest(this.mouseDownLocation)?.Item)
                return;

            SBThumbnailListViewItem item = info.Item as SBThumbnailListViewItem;

            // A left click in the check box strip selects the item first, then flips its check.
            if (this.CheckBoxes
                && info.Location == ListViewHitTestLocations.StateImage && e.Button == MouseButtons.Left)
            {
                ClickItem(item, true);
                ToggleItemChecked(item);
            }
            else if (item == FocusedItem
                && info.Location == ListViewHitTestLocations.Label
                && this.LabelEdit && Control.ModifierKeys == Keys.None && SelectedItems.Contains(item))
            {
                // アイテムの上テキスト上でクリックした時
                var descriptor = new LabelEditEventArgs(Items.IndexOf(item), item.Text);
                // Editing starts only on a second click on the label of the item that is already
                // focused and selected, with LabelEdit on and no modifier keys; the first click
                // just selects. A handler that sets CancelEdit stops it here.
                if (BeforeLabelEdit != null)
                {
                    BeforeLabelEdit(this, descriptor);
                    if (descriptor.CancelEdit)
                        return;
                }

                Rectangle rect = item.Bounds;
                // The editor keeps its own height and is laid over the bottom of the tile, where
                // the label is drawn, at the tile's full width.
                rect.Y = rect.Bottom - sbTextBox1.Height;
                sbTextBox1.Bounds = rect;
                sbTextBox1.Text = item.Text;
                // Tag records the edited item for the Leave and KeyPress handlers, which write the
                // final text back into it.
                sbTextBox1.Tag = item;
                sbTextBox1.SelectAll();
                sbTextBox1.Visible = true;
                sbTextBox1.Focus();
            }
            else
            {
                // All other clicks, including right clicks and clicks on the image, go through the
                // normal selection logic.
                ClickItem(info.Item as SBThumbnailListViewItem, true);
            }
        }

        /// <summary>
        /// Applies one click or arrow move to the selection, the focus and the Shift anchor,
        /// reading the modifier keys held at that moment. With inIsMouse false, as from the arrow
        /// keys, the first branch is never taken, so a keyboard move always selects its target.
        /// </summary>
        private void ClickItem(SBThumbnailListViewItem inItem, bool inIsMouse)
        {
            var index = Items.IndexOf(inItem);

            bool isMoveingStartItem = false;

            // Ctrlで選択解除の特殊処理
            if (inItem.Selected && inIsMouse && Control.ModifierKeys != Keys.Shift)
            {
                // A mouse click on an already selected item, without Shift alone, lands here. With
                // MultiSelect and Ctrl alone the item is removed from both lists; in every other
                // case the selection stays as it is. The deselect and index events below are
                // raised in this branch either way.
                if(this.MultiSelect)
                {
                    if(Control.ModifierKeys == Keys.Control)
                    {
                        // Both lists are edited by hand inside the batch, since the batch stops
                        // each list from rebuilding the other.
                        BeginSelectedUpdate();
                        SelectedItems.Remove(inItem);
                        SelectedIndices.Remove(index);
                        EndSelectedUpdate();
                        Invalidate(inItem.Bounds);
                    }
                }

                ItemSelectionChanged?.Invoke(this, new ListViewItemSelectionChangedEventArgs(inItem, index, false));
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // The batch defers the repaints of every cleared and newly selected tile until
                // both lists are final, and leaves the mirror updates for the Add and Clear calls
                // below to this code.
                BeginSelectedUpdate();

                // Ctrl or Ctrl+Shift with MultiSelect keeps the current selection; any other
                // combination, or MultiSelect off, clears it first.
                var allClearFlag = true;
                if(this.MultiSelect)
                {
                    if( (Control.ModifierKeys == Keys.Control)
                        || (Control.ModifierKeys == (Keys.Shift | Keys.Control)))
                    {
                        allClearFlag = false;
                    }
                }

                if (allClearFlag)
                {
                    // The selection is copied before clearing so each removed item can still get
                    // its deselect event and repaint.
                    var clearSelectedItemArray = SelectedItems.ToArray();

                    SelectedItems.Clear();
                    SelectedIndices.Clear();

                    foreach (var clearItem in clearSelectedItemArray)
                    {
                        ItemSelectionChanged?.Invoke(this, new ListViewItemSelectionChangedEventArgs(clearItem, Items.IndexOf(clearItem), false));

                        Invalidate(clearItem.Bounds);
                    }
                }

                var selectLastIndex = Items.IndexOf(inItem);
                var selectFirstIndex = selectLastIndex;
                // Shift or Ctrl+Shift with MultiSelect selects the range from the anchor to the
                // clicked item; otherwise the range is the clicked item alone.
                if(this.MultiSelect)
                {
                    if((Control.ModifierKeys == Keys.Shift)
                        || (Control.ModifierKeys == (Keys.Shift | Keys.Control)))
                    {
                        // An anchor no longer in Items gives -1, and then only the clicked item is
                        // selected.
                        selectFirstIndex = Items.IndexOf(this.selectStartItem);
                        if(selectFirstIndex < 0)
                        {
                            // Shiftで選択の起点が消えてたらこのアイテムだけ選択
                            selectFirstIndex = selectLastIndex;
                        }
                        else
                        {
                            // The bounds are swapped into ascending order. Example: an anchor at 5
                            // and a Shift click on 2 select 2 through 5.
                            if(selectLastIndex < selectFirstIndex)
                            {
                                var tmpIndex = selectLastIndex;
                                selectLastIndex = selectFirstIndex;
                                selectFirstIndex = tmpIndex;
                            }

                            // The anchor is kept so further Shift clicks select again from the
                            // same start.
                            isMoveingStartItem = true;
                        }
                    }
                }

                // Items already selected are not stored twice, because the collections' Add skips
                // duplicates.
                for (var i = selectFirstIndex; i <= selectLastIndex; ++i)
                {
                    var item = Items[i];
            
                    SelectedItems.Add(item);
                    SelectedIndices.Add(Items.IndexOf(item));

                    Invalidate(item.Bounds);
                }
                
                EndSelectedUpdate();

                // Only the clicked item gets a selected event; the other items in a range do not.
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                ItemSelectionChanged?.Invoke(this, new ListViewItemSelectionChangedEventArgs(inItem, index, true));
            }

            // Focus follows the clicked item in every branch, including a Ctrl click that
            // deselected it.
            FocusedItem = inItem;

            if(!isMoveingStartItem)
            {
                this.selectStartItem = inItem;
            }

            // すべてのアイテムのフォーカス状態を更新する
            foreach (SBThumbnailListViewItem item in Items)
                item.Focused = (FocusedItem == item);
        }

        /// <summary>
        /// Draws each visible tile, then the drop insertion line. Layout is redone here when
        /// scrolling has moved the view since the last paint, because the stored bounds include the
        /// scroll offset.
        /// </summary>
        private void SBThumbnailListView_Paint(object sender, PaintEventArgs e)
        {
            // The DrawItem handler is taken only while OwnerDraw is true; with no handler, the
            // default drawing runs for every tile.
            var ownerDraw = this.OwnerDraw;
            var drawItemHandler = ownerDraw ? DrawItem : null;

            // i counts every item, drawn or not, so the index passed to DrawItem is the item's
            // position in Items.
            var i = 0;
            if(this.prevScrollPosition != AutoScrollPosition.Y)
            {
                CalcItemBound(0);
                this.prevScrollPosition = AutoScrollPosition.Y;
            }

            foreach (SBThumbnailListViewItem item in Items)
            {
                // Tiles wholly above the view or outside the clip region are skipped.
                if (item.Bounds.Bottom >= 0 && e.Graphics.Clip.IsVisible(item.Bounds))
                {
                    var drawItemState = new SBDrawThumbnailListViewItemEventArgs(e.Graphics, item, item.Bounds, i, ListViewItemStates.Default);
                    if(drawItemHandler == null)
                    {
                        drawItemState.DrawDefault = true;
                    }
                    else
                    {
                        drawItemHandler(this, drawItemState);
                    }

                    // Default drawing runs when there is no owner-draw handler, or when the
                    // handler asked for it by setting DrawDefault.
                    if (drawItemState.DrawDefault || drawItemHandler == null)
                    {
                        DrawItemDefault(drawItemState);
                    }

                    if (item.Bounds.Top > Height)
                        break;
                }
                ++i;
            }

            // ドラッグ＆ドロップのターゲットの挿入位置線
            if (dropPosition != DropTargetPosition.None && dropTargetItem != null)
            {
                var insertLineRect = dropTargetItem.Bounds;

                // Prev draws the line at the tile's left edge and Next at its right edge, over the
                // full tile height.
                var insertLineX = dropPosition == DropTargetPosition.Next
                    ? insertLineRect.Right : insertLineRect.Left;

                using (var pen = new Pen(this.DropTargetLineColor))
                {
                    e.Graphics.DrawLine(pen, insertLineX, insertLineRect.Top, insertLineX, insertLineRect.Bottom);
                }
            }
        }

        /// <summary>
        /// Wrapping depends on the control's width, so every resize lays the tiles out again from
        /// the first item.
        /// </summary>
        private void SBThumbnailListView_Resize(object sender, EventArgs e)
        {
            CalcItemBound(0);
        }

        /// <summary>
        /// Commits the edit. It is called when the editor loses focus, and directly from MouseClick
        /// and KeyPress.
        /// </summary>
        private void sbTextBox1_Leave(object sender, EventArgs e)
        {
            var item = sbTextBox1.Tag as SBThumbnailListViewItem;
            // The event's label is null when the text is unchanged, otherwise the new text.
            var descriptor = new LabelEditEventArgs(Items.IndexOf(item), sbTextBox1.Text == item.Text ? null : sbTextBox1.Text);

            AfterLabelEdit?.Invoke(this, descriptor);
            
            // A cancel in AfterLabelEdit puts the old text back in the box; otherwise the item
            // takes the box text.
            if (descriptor.CancelEdit)
                sbTextBox1.Text = item.Text;
            else
                item.Text = sbTextBox1.Text;
            
            sbTextBox1.Visible = false;
            // Clearing ActiveControl takes focus off the hidden editor.
            ActiveControl = null;
        }

        private void sbTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // キャンセルかリターン
            bool isCancel = (e.KeyChar == (char)Keys.Escape);
            // Escape first restores the item's text, so the commit that follows leaves the item as
            // it was and reports a null label; Return commits the typed text.
            if (isCancel || e.KeyChar == (char)Keys.Return)
            {
                if (isCancel)
                {
                    var item = sbTextBox1.Tag as SBThumbnailListViewItem;
                    sbTextBox1.Text = item.Text;
                }
                sbTextBox1_Leave(this, EventArgs.Empty);
                // Marking the key handled keeps the text box from processing it further.
                e.Handled = true;
            }
        }

        private void SBThumbnailListView_MouseMove(object sender, MouseEventArgs e)
        {
            // The hit test uses the current cursor position turned into client coordinates; when
            // the cursor is over no tile, nothing happens, neither dragging nor a tooltip change.
            var hitTestInfo = HitTest(PointToClient(Control.MousePosition));
            if(hitTestInfo == null)
                return;

            // Drag & drop
            if (this.Capture && this.DropItem != null && this.AllowDrop)
            {
                // Reached only with the mouse held (Capture), a DropItem handler and AllowDrop. A
                // press that began in a check box strip starts no drag.
                if(this.CheckBoxes)
                {
                    // ドラッグ開始位置がチェックボックス
                    if(HitTest(this.mouseDownLocation)?.Location == ListViewHitTestLocations.StateImage)
                        return;
                }

                int distanceX = this.mouseDownLocation.X - e.Location.X;
                int distanceY = this.mouseDownLocation.Y - e.Location.Y;
                // The drag starts once the pointer is more than 4 pixels from the press point,
                // with squared distances compared so no root is needed. Example: a move of 3 and 3
                // gives 18 > 16, so the drag starts; 2 and 3 gives 13, so it does not.
                bool isDragStart = dragStartRange * dragStartRange < (distanceX * distanceX + distanceY * distanceY);
                if (isDragStart)
                {
                    var info = HitTest(this.mouseDownLocation);
                    if (info != null)
                    {
                        // The pressed item is first selected and focused if it is not focused
                        // already, since ItemDrag drags FocusedItem.
                        if (info.Item != FocusedItem)
                        {
                            ClickItem(info.Item as SBThumbnailListViewItem, true);
                        }

                        ItemDrag();
                    }
                }

                // While the button is held, the tooltip is not updated.
                return;
            }

            // The tooltip is rebuilt only when the pointer reaches a different tile.
            if (hitTestInfo.Item == this.toolTipItem)
                return;

            this.toolTip1.SetToolTip(this, "");
            toolTipItem = hitTestInfo.Item as SBThumbnailListViewItem;
            // A tile with no ToolTipText shows its own Text.
            this.toolTip1.SetToolTip(this, string.IsNullOrEmpty(toolTipItem.ToolTipText) ? toolTipItem.Text : toolTipItem.ToolTipText);
        }

        /// <summary>
        /// Runs the drag on FocusedItem and, if the drop reported Move, moves every selected item
        /// to the position DragOver recorded. DoDragDrop returns only after the drop ends, so the
        /// target fields read here are the ones left by the last DragOver.
        /// </summary>
        private void ItemDrag()
        {
            if (!this.DoDragDrop(FocusedItem, DragDropEffects.All).HasFlag(DragDropEffects.Move))
                return;

            // The target is kept locally, its line area repainted and the field cleared, so Paint
            // stops drawing the line.
            SBThumbnailListViewItem prevDropTargetItem = this.dropTargetItem;
            InvalidateDropTargetItem();
            this.dropTargetItem = null;

            // No recorded position means there is nowhere to move to.
            if (dropPosition == DropTargetPosition.None)
            {
                return;
            }

            // With no target the items go to the end. Prev inserts at the target's index and Next
            // one after it.
            int destIndex = prevDropTargetItem == null ? Items.Count : prevDropTargetItem.Index;

            switch (dropPosition)
            {
                case DropTargetPosition.Next: 
                    destIndex++;
                    break;
                case DropTargetPosition.Prev: 
                    break;
                default: return; // ありえない
            }

            // minIndex collects the smallest index touched, whether a moved item's old index or
            // its destination, so one relayout from there covers every tile that shifted.
            int minIndex = int.MaxValue;
            // Selected items are moved in the order they sit in SelectedItems, each right after
            // the one moved before it. Moving changes Items and SelectedIndices but not
            // SelectedItems, so this enumeration stays valid.
            foreach (SBThumbnailListViewItem item in SelectedItems)
            {
                // The drop target itself is never moved; the items after it follow it.
                if (prevDropTargetItem == item)
                {
                    destIndex = item.Index + 1;
                    continue;
                }

                if(item.Index < minIndex)
                {
                    minIndex = item.Index;
                }
                if(destIndex < minIndex)
                {
                    minIndex = destIndex;
                }
                
                // Move removes the item and reinserts it, lays tiles out from the insertion point
                // and rebuilds SelectedIndices.
                Items.Move(destIndex, item);

                // DropItem is raised once per moved item, after that item has moved.
                DropItem?.Invoke(this, new SBThumbnailListViewItemEventArgs(item));

                // 順に詰めて移動させる
                destIndex = item.Index + 1;
            }

            // The position is reset so the next paint draws no line.
            dropPosition = DropTargetPosition.None;
            // The selected items keep their selection at their new positions.
            UpdateSelectedIndices();

            // When the only selected item is the target, minIndex stays int.MaxValue, which is out
            // of range, so CalcItemBound does nothing.
            CalcItemBound(minIndex);
        }

        /// <summary>
        /// Handles Space for check boxes and the four arrow keys for moving focus; setting
        /// IsInputKey makes these keys reach the control instead of being used for dialog
        /// navigation.
        /// </summary>
        private void SBThumbnailListView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Only the key code is compared; ClickItem reads the modifiers later, so Shift or Ctrl
            // with an arrow extends the selection as a click would.
            var keyCode = (e.KeyCode & Keys.KeyCode);

            if (keyCode == Keys.Space)
            {
                // Space toggles the focused item's check only with check boxes on and no edit
                // open; otherwise it is left to normal handling.
                if (CheckBoxes && !sbTextBox1.Visible)
                {
                    if(FocusedItem != null && Items.Contains(FocusedItem))
                    {
                        // チェック状態を変更
                        ToggleItemChecked(FocusedItem);

                        e.IsInputKey = true;
                        return;
                    }
                }
                return;
            }
            else if (!(Keys.Left <= keyCode && keyCode <= Keys.Down))
            {
                return;
            }

            // Only Left, Up, Right and Down, which are consecutive values of Keys, get this far.
            // With no focused item, the first item is chosen whatever the arrow.
            if (Items.Count > 0)
            {
                SBThumbnailListViewItem next = null;
                int index = Items.IndexOf(FocusedItem);
                if (index < 0)
                {
                    next = Items[0];
                }
                else
                {
                    switch (keyCode)
                    {
                        case Keys.Left: 
                            if (0 < index)
                            {
                                SBThumbnailListViewItem prevItem = Items[index - 1];
                                // Left stays in the row: the previous item is taken only if it
                                // shares the focused tile's top.
                                if (prevItem.Bounds.Top == FocusedItem.Bounds.Top)
                                {
                                    next = prevItem;
                                }
                            }
                            break;
                        case Keys.Right:
                            // Right on the last item looks back for the nearest earlier tile with
                            // the same left edge and moves to the tile after it if that tile is on
                            // a higher row. Example with equal widths: rows of four, ten items,
                            // focus on item 9 in column 1; item 5 shares its column, so item 6,
                            // one row up, is chosen.
                            if (index == Items.Count - 1) // 最終項目にいるなら最終行の判定をする
                            {
                                // 最終行から1行上のアイテムの中から、一番近い位置にあるアイテムを探す
                                for (int i = index - 1; 0 <= i; i--)
                                {
                                    if (Items[i].Bounds.Left == FocusedItem.Bounds.Left)
                                    {
                                        if(Items[i + 1].Bounds.Top < FocusedItem.Bounds.Top)
                                        {
                                            next = Items[i + 1];
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise Right moves only within the row.
                                SBThumbnailListViewItem nextItem = Items[index + 1];
                                if (nextItem.Bounds.Top == FocusedItem.Bounds.Top)
                                {
                                    next = nextItem;
                                }
                            }
                            break;
                        case Keys.Up:
                            if(0 < index)
                            {
                                // Up first walks back to the last tile of the row above, then
                                // scans it and every row before it for the smallest distance
                                // between left edges; the strict < keeps the first found, so the
                                // nearest row wins ties. With no row above, nothing moves.
                                int currentY = FocusedItem.Bounds.Y;
                                for (int i = index - 1; 0 <= i; i--)
                                {
                                    if (Items[i].Bounds.Y != currentY)
                                    {
                                        currentY = Items[i].Bounds.Y;
                                        index = i;
                                        break;
                                    }
                                }
                                
                                if(currentY != FocusedItem.Bounds.Y)
                                {
                                    int minDiffLeftX = int.MaxValue;
                                    int minDiffLeftIndex = -1;
                                    for (int i = index; 0 <= i; i--)
                                    {
                                        int diffLeftX = Math.Abs(FocusedItem.Bounds.Left - Items[i].Bounds.Left);
                                        if (diffLeftX < minDiffLeftX)
                                        {
                                            minDiffLeftX = diffLeftX;
                                            minDiffLeftIndex = i;
                                        }
                                    }

                                    if(0 <= minDiffLeftIndex)
                                    {
                                        next = Items[minDiffLeftIndex];
                                    }
                                }
                            }
                            break;
                        case Keys.Down:
                            if (index < Items.Count - 1)
                            {
                                // Down does the same forward: from the first tile of the next row
                                // to the end, the closest left edge wins, with ties going to the
                                // nearer row. Example: from column 3 into a last row of two tiles,
                                // the second tile (column 1) is chosen.
                                int currentY = FocusedItem.Bounds.Y;
                                for (int i = index + 1; i < Items.Count; i++)
                                {
                                    if (Items[i].Bounds.Y != currentY)
                                    {
                                        currentY = Items[i].Bounds.Y;
                                        index = i;
                                        break;
                                    }
                                }
                             
                                if(currentY != FocusedItem.Bounds.Y)
                                {
                                    int minDiffLeftX = int.MaxValue;
                                    int minDiffLeftIndex = -1;
                                    for (int i = index; i < Items.Count; i++)
                                    {
                                        int diffLeftX = Math.Abs(FocusedItem.Bounds.Left - Items[i].Bounds.Left);
                                        if(diffLeftX < minDiffLeftX)
                                        {
                                            minDiffLeftX = diffLeftX;
                                            minDiffLeftIndex = i;
                                        }
                                    }

                                    if (0 <= minDiffLeftIndex)
                                    {
                                        next = Items[minDiffLeftIndex];
                                    }
                                }
                            }
                            break;
                    }
                }

                if (next != null)
                {
                    // ClickItem with inIsMouse false always selects the target, applying Shift or
                    // Ctrl ranges as a click would, and the new focus is scrolled into view.
                    ClickItem(next, false);
                    EnsureVisible(next);
                }
            }

            // The arrow key is claimed even when nothing moved.
            e.IsInputKey = true;
        }

        /// <summary>チェック状態を変更する</summary>
        /// <param name="inItem">変更するアイテム</param>
        private void ToggleItemChecked(SBThumbnailListViewItem inItem)
        {
            // A null item is ignored; otherwise Checked flips, the tile repaints and ItemChecked
            // reports the change.
            if (inItem == null)
                return;

            inItem.Checked = !inItem.Checked;
            Invalidate(inItem.Bounds);

            ItemChecked?.Invoke(this, new ItemCheckedEventArgs(inItem));
        }

        /// <summary>The bounds of "check box" area</summary>
        /// <param name="inBounds">item bounds</param>
        private Rectangle GetCheckBoxBounds(Rectangle inBounds)
        {
            // A 13-pixel square 2 pixels from the left, centred vertically. Example: a tile 96
            // high at Top 0 puts the box at y 41.
            return new Rectangle(inBounds.Left + SBThumbnailListView.checkBoxPaddingLeft, inBounds.Top + (inBounds.Height - SBThumbnailListView.checkBoxSize) / 2,
                SBThumbnailListView.checkBoxSize, SBThumbnailListView.checkBoxSize);
        }

        /// <summary>
        /// Selecting an item replaces the whole selection with that item, and deselecting removes
        /// it. SelectedIndices is rebuilt by the collection, the whole control repaints and both
        /// selection events are raised.
        /// </summary>
        internal void UpdateItemSelected(SBThumbnailListViewItem inItem, bool inIsSelected)
        {
            if(inIsSelected)
            {
                SelectedItems.Clear();
                SelectedItems.Add(inItem);
            }
            else
            {
                SelectedItems.Remove(inItem);
            }

            ItemSelectionChanged?.Invoke(this, new ListViewItemSelectionChangedEventArgs(inItem, Items.IndexOf(inItem), inIsSelected));
            Invalidate();

            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by the item collection after a selected item was removed. If the selection is now
        /// empty and items remain, the first item is selected. The first selected item then gets a
        /// selected event, and SelectedIndexChanged is raised even when nothing remains.
        /// </summary>
        internal void RemoveSelectedItem()
        {
            if (SelectedItems.Count == 0)
            {
                if (Items.Count > 0)
                    SelectedItems.Add(Items[0]);
            }
            
            if (SelectedItems.Count > 0)
            {
                var item = SelectedItems[0];
                ItemSelectionChanged?.Invoke(
                    this,
                    new ListViewItemSelectionChangedEventArgs(
                        item, Items.IndexOf(item), true));
            }

            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Default tile drawing: background, check box, thumbnail centred near the top, label at
        /// the bottom, then the focus rectangle.
        /// </summary>
        private void DrawItemDefault(SBDrawThumbnailListViewItemEventArgs inEventArgs)
        {
            var item = inEventArgs.Item;
            var bounds = inEventArgs.Bounds;
            var g = inEventArgs.Graphics;

            // 背景色
            if (item.Selected)
            {
                // 選択背景色
                using (var brush = new SolidBrush(ControlUtils.DefaultHighlightBackColor))
                {
                    g.FillRectangle(brush, bounds);
                }
            }
            else
            {
                inEventArgs.DrawBackground();
            }

            // The check box is drawn in its strip, and the remaining width, never below zero, is
            // used for the thumbnail and text.
            if (CheckBoxes)
            {
                CheckBoxRenderer.DrawCheckBox(g, GetCheckBoxBounds(bounds).Location, item.Checked ? 
                    System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);

                // チェックボックス領域は引いてからアイコンの描画位置を計算
                bounds = new Rectangle(bounds.Left + CheckBoxAreaWidth, bounds.Top, Math.Max(bounds.Width - CheckBoxAreaWidth, 0), bounds.Height);
            }

            // サムネイル画像を取得する
            var args = new SBThumbnailListViewGetThumbnailEventArgs(item);
            // GetThumbnailImage is asked first; only when it supplies no image is the item's image
            // list searched by ImageKey, and a key that is not found means no image is drawn.
            if(GetThumbnailImage != null)
            {
                GetThumbnailImage(this, args);
            }
            var image = args.ThumbnailImage;

            if(image == null)
            {
                var itemImageList = item.ImageList;
                if(itemImageList != null)
                {
                    var index = itemImageList.Images.IndexOfKey(item.ImageKey);
                    if(0 <= index)
                    {
                        image = itemImageList.Images[index];
                    }
                }
            }

            // アイコンを描画する
            if (image != null)
            {
                // Any exception while drawing the image is swallowed, so the text and focus
                // rectangle are still drawn.
                try
                {
                    // Locking on the image keeps this drawing from overlapping other code that
                    // locks the same image object.
                    lock (image)
                    {
                        // アイコンの縦横比を保持したサムネイルを描画する。
                        var imageSize = TileSize;
                        // The target size is TileSize when set, else the list image size, else the
                        // tile itself.
                        if (imageSize == Size.Empty)
                        {
                            if (LargeImageList != null)
                            {
                                imageSize = LargeImageList.ImageSize;
                            }
                            else if (SmallImageList != null)
                            {
                                imageSize = SmallImageList.ImageSize;
                            }
                            else
                            {
                                imageSize = bounds.Size;
                            }
                        }

                        // 描画できる領域に収める
                        var bokanWidth = bounds.Width - ThumbnailPadding.Horizontal;
                        var bokanHeight = bounds.Height - ThumbnailPadding.Vertical;

                        // The target is then limited to the tile minus the thumbnail padding on
                        // each axis.
                        if (bokanWidth < imageSize.Width)
                        {
                            imageSize.Width = bokanWidth;
                        }
                        if (bokanHeight < imageSize.Height)
                        {
                            imageSize.Height = bokanHeight;
                        }

                        var xRatio = (float)imageSize.Width / (float)(image.Width);
                        var yRatio = (float)imageSize.Height / (float)(image.Height);
                        // The smaller ratio keeps the aspect ratio, and the cap of 1 means images
                        // are never enlarged. Example: a 200 x 100 image in a 64 x 64 target gives
                        // ratios 0.32 and 0.64, so it is drawn at 64 x 32.
                        var drawRatio = Math.Min(Math.Min(xRatio, yRatio), 1.0f);

                        var imageWidth = (int)(image.Width * drawRatio);
                        var imageHeight = (int)(image.Height * drawRatio);

                        // The image is centred across the tile and placed ThumbnailPadding.Top
                        // below the tile's top.
                        var imageRect = new Rectangle(bounds.Left + (bounds.Width - imageWidth) / 2, bounds.Top + ThumbnailPadding.Top, imageWidth, imageHeight);
                        g.DrawImage(image, imageRect, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                    }
                }
                catch(Exception)
                {
                }
            }

            // テキストが指定の行数分入らないなら切れるようにする
            // 最低数の改行分サイズを大きくとる
            string spaceText = " ";
            // The reserved height is measured from a space followed by MinTextLine line breaks.
            for (int i = 0; i < this.MinTextLine; i++)
            {
                spaceText += "\n";
            }
            var height = g.MeasureString(spaceText, item.Font).Height;

            // 内容のあるテキスト部分のサイズを取得する
            var textHeight = g.MeasureString(item.Text, item.Font, bounds.Size, StringFormat.GenericDefault).Height;
            // 1行分のサイズを取得する
            var oneTextSizeHeight = g.MeasureString(item.Text, item.Font);

            // テキストをアイコン領域の下に表示する
            RectangleF textRect = new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            // 一行分ならテキストを中央寄せにしてみる
            if(textHeight == oneTextSizeHeight.Height)
            {
                if (image != null)
                {
                    textRect.X = textRect.Left + (textRect.Width - oneTextSizeHeight.Width) / 2;
                    textRect.Width = oneTextSizeHeight.Width;
                }

                // Single-line text uses its own height, so it sits right at the bottom edge
                // instead of at the top of the reserved lines.
                height = textHeight;
            }

            // The text rectangle is anchored to the bottom of the tile, with a height of either
            // the reserved lines or the single line.
            textRect.Y = textRect.Bottom - height;
            textRect.Height = height;

            // Selected tiles use the highlight text color to match the highlight background drawn
            // above.
            var foreColor = inEventArgs.Item.Selected ? ControlUtils.DefaultHighlightForeColor : item.ForeColor;

            // Wrapped text taller than the reserved lines is drawn with path-style ellipsis
            // trimming; text that fits is just centred.
            if(height < textHeight)
            {
                using (var format = new StringFormat())
                {
                    format.Trimming = StringTrimming.EllipsisPath;
                    format.Alignment = StringAlignment.Center;

                    using (Brush brush = new SolidBrush(foreColor))
                    {
                        g.DrawString(item.Text, item.Font, brush, textRect, format);
                    }
                }
            }
            else
            {
                using (var format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Center;

                    using (Brush brush = new SolidBrush(foreColor))
                    {
                        g.DrawString(item.Text, item.Font, brush, textRect, format);
                    }
                }
            }

            // フォーカス矩形を描画する
            if (inEventArgs.Item.Focused)
            {
                inEventArgs.DrawFocusRectangle();
            }
        }

        private void SBThumbnailListView_MouseDown(object sender, MouseEventArgs e)
        {
            // Recorded for MouseClick and MouseMove, which compare the release and drag positions
            // with it.
            this.mouseDownLocation = e.Location;
        }

        /// <summary>
        /// Picks the tile and side for the insertion line from the pointer, keeps the line away
        /// from the items being dragged, and scrolls when the pointer is near the top or bottom
        /// edge.
        /// </summary>
        private void SBThumbnailListView_DragOver(object sender, DragEventArgs e)
        {
            // ドロップ位置にあるアイテムを探す
            Point point = PointToClient(new Point(e.X, e.Y));

            // The old line's area is repainted before a new target is chosen.
            if (dropTargetItem != null)
            {
                InvalidateDropTargetItem();
            }
            dropTargetItem = null;

            // Only dragged items of this type are accepted, and only with a DropItem handler and
            // the pointer inside the control; anything else gets no effect.
            if (DropItem == null 
                || !new Rectangle(0, 0, Width, Height).Contains(point) 
                || !e.Data.GetDataPresent(typeof(SBThumbnailListViewItem)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;

            foreach (SBThumbnailListViewItem item in Items)
            {
                Rectangle bounds = item.Bounds;
                // Tiles are in row order, so the first one whose right and bottom edges are past
                // the pointer is the tile under it or the next one to its right in that row.
                if(point.X < bounds.Right && point.Y < bounds.Bottom)
                {
                    // The left half means before the tile and the right half after it. Example: a
                    // tile at X 92, 92 wide, with the pointer at x 120: 120 < 138, so Prev.
                    dropPosition = (point.X < bounds.X + bounds.Width / 2) ? DropTargetPosition.Prev : DropTargetPosition.Next;
                    dropTargetItem = item;
                    break;
                }
            }

            // Past every item, the drop goes after the last item. An empty list has no item to mark.
            if (dropTargetItem == null && Items.Count > 0)
            {
                // ドロップ位置が無かったら最末尾に挿入位置を追加
                dropPosition = DropTargetPosition.Next;
                dropTargetItem = Items[Items.Count - 1];
            }

            // ドラッグしているアイテムがターゲットにある場合、その一つ前に変える
            if (SelectedItems.Contains(dropTargetItem))
            {
                // A target that is itself being dragged is replaced by the nearest unselected tile
                // before it, with the line after that tile; if every earlier tile is selected, the
                // line goes before the first item.
                var startIndex = Items.IndexOf(dropTargetItem) - 1;
                dropPosition = DropTargetPosition.Prev;
                dropTargetItem = Items[0];

                for (var i = startIndex; 0 <= i; --i)
                {
                    if (!SelectedItems.Contains(Items[i]))
                    {
                        dropPosition = DropTargetPosition.Next;
                        dropTargetItem = Items[i];
                        break;
                    }
                }
            }

            if (dropTargetItem != null)
            {
                InvalidateDropTargetItem();
            }

            // スクロールさせる
            const uint WM_VSCROLL = 277;
            // Within half a font height of the top edge, the control sends itself WM_VSCROLL with
            // 0 (SB_LINEUP); within that distance of the bottom, with 1 (SB_LINEDOWN). Each
            // DragOver scrolls one line.
            var scrollMode = -1;
            var autoScrollMargin = this.Font.Height / 2;
            if (point.Y <= autoScrollMargin)
                scrollMode = 0;
            else if (this.Height - autoScrollMargin <= point.Y)
                scrollMode = 1;

            if (0 <= scrollMode)
                SBWinDef.SendMessage(this.Handle, WM_VSCROLL, scrollMode, 0);
        }

        #region ISupportInitialize メンバ

        /// <summary>
        /// Nothing is needed at the start of initialization.
        /// </summary>
        public void BeginInit()
        {
        }

        /// <summary>
        /// Theme colors apply only at run time, when both the global and this control's
        /// UseThemeColor are on, and only over an opaque background, so a partly transparent
        /// BackColor is left as set.
        /// </summary>
        public void EndInit()
        {
            if (ControlUtils.UseThemeColor && UseThemeColor)
            {
                if (!this.DesignMode)
                {
                    if (BackColor.A == 255)
                    {
                        // The shared SBListView default wins over the ControlUtils default; using
                        // it marks an untagged control with UseThemeColorTag.UnUse.
                        BackColor = SBListView.sDefaultBackColor.IsEmpty ? ControlUtils.DefaultBackColor : SBListView.sDefaultBackColor;
                        if (!SBListView.sDefaultBackColor.IsEmpty && this.Tag == null)
                            this.Tag = ControlUtils.UseThemeColorTag.UnUse;
                    }
                    ForeColor = ControlUtils.FORE_COLOR;
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the component container, which owns the tooltip, before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the hidden editor text box and the tooltip owned by the component container,
        /// turns on AllowDrop and double buffering, and wires every event handler the control uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.sbTextBox1 = new ObvoNix.SBTextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // sbTextBox1
            // 
            this.sbTextBox1.ClearIcon = null;
            this.sbTextBox1.Location = new System.Drawing.Point(68, 98);
            this.sbTextBox1.Name = "sbTextBox1";
            this.sbTextBox1.PlaceholderIcon = null;
            this.sbTextBox1.PlaceholderText = null;
            this.sbTextBox1.Size = new System.Drawing.Size(100, 19);
            this.sbTextBox1.TabIndex = 0;
            this.sbTextBox1.Visible = false;
            this.sbTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.sbTextBox1_KeyPress);
            this.sbTextBox1.Leave += new System.EventHandler(this.sbTextBox1_Leave);
            // 
            // SBThumbnailListView
            // 
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.sbTextBox1);
            this.DoubleBuffered = true;
            this.Name = "SBThumbnailListView";
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.SBThumbnailListView_DragOver);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SBThumbnailListView_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SBThumbnailListView_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SBThumbnailListView_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SBThumbnailListView_MouseMove);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.SBThumbnailListView_PreviewKeyDown);
            this.Resize += new System.EventHandler(this.SBThumbnailListView_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// List&lt;T&gt; wrapper shared by the item and selection collections. Add and AddRange
        /// skip values already present, so no item or index is held twice, while Insert and the
        /// indexer setter do not check. Owner lets subclasses call back into the control after each
        /// change.
        /// </summary>
        public class SBThumbnailListViewItemCollection<T> : IList<T>
        {
            protected SBThumbnailListView Owner
            {
                get;
                set;
            }

            public SBThumbnailListViewItemCollection(SBThumbnailListView inOwner)
            {
                Owner = inOwner;
            }

            #region IList<SBThumbnailListViewItem> メンバ

            protected List<T> Items
            {
                get;
                private set;
            } = new List<T> ();

            public int IndexOf(T inCheckedItem)
            {
                return Items.IndexOf(inCheckedItem);
            }

            public virtual void Add(T inItem)
            {
                if (!Items.Contains(inItem))
                    Items.Add(inItem);
            }
            /// <summary>
            /// Each new value goes through the virtual Add, so a subclass's per-add work runs for
            /// every value added.
            /// </summary>
            public virtual void AddRange(T[] inItems)
            {
                foreach (T item in inItems)
                {
                    if (!Items.Contains(item))
                        Add(item);
                }
            }

            public virtual void Insert(int inIndex, T inItem)
            {
                Items.Insert(inIndex, inItem);
            }

            public virtual void RemoveAt(int inIndex)
            {
                Items.RemoveAt(inIndex);
            }

            public virtual bool Remove(T inItem)
            {
                return Items.Remove(inItem);
            }

            public T this[int inIndex]
            {
                get
                {
                    return Items[inIndex];
                }
                set
                {
                    Items[inIndex] = value;
                }
            }

            #endregion

            #region ICollection<SBThumbnailListViewItem> メンバ

            public bool Contains(T inCheckedItem)
            {
                return Items.Contains(inCheckedItem);
            }

            public void CopyTo(T[] inArray, int inArrayIndex)
            {
                Items.CopyTo(inArray, inArrayIndex);
            }

            public virtual void Clear()
            {
                Items.Clear();
            }

            public int Count
            {
                get
                {
                    return Items.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            #endregion

            #region IEnumerable<SBThumbnailListViewItem> メンバ

            /// <summary>
            /// The public GetEnumerator is non-generic, so foreach over these collections yields
            /// object and needs an explicit element type, as in the owner's loops; LINQ calls such
            /// as ToArray and FirstOrDefault use the generic one below.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Items of the control. Adding, inserting and removing lay tiles out again from the
        /// affected index and keep the selection lists in step; a string key map supports lookup
        /// and removal by key.
        /// </summary>
        public class SBThumbnailListViewItemCollection : SBThumbnailListViewItemCollection<SBThumbnailListViewItem>
        {
            /// <summary>
            /// Key-to-item map filled by the keyed Add; entries are dropped when their item is
            /// removed.
            /// </summary>
            private Dictionary<string, SBThumbnailListViewItem> itemDic = new Dictionary<string, SBThumbnailListViewItem>();
            
            public SBThumbnailListViewItemCollection(SBThumbnailListView inOwner) : base(inOwner)
            {
            }

            public override void Add(SBThumbnailListViewItem inItem)
            {
                base.Add(inItem);

                // A new item takes the owner as its list view and copies the owner's current font
                // and colors.
                inItem.ListView = Owner;
                inItem.Font = Owner.Font;
                inItem.BackColor = Owner.BackColor;
                inItem.ForeColor = Owner.ForeColor;

                // Only the appended tile is laid out, continuing after the previous one.
                Owner.CalcItemBound(Items.Count - 1);
            }

            /// <summary>
            /// The item joins the owner as an added one does. Items from its position on are laid
            /// out again, and the selected indices follow their items.
            /// </summary>
            public override void Insert(int inIndex, SBThumbnailListViewItem inItem)
            {
                base.Insert(inIndex, inItem);

                inItem.ListView = Owner;

                Owner.CalcItemBound(inIndex);
                Owner.UpdateSelectedIndices();
            }

            public SBThumbnailListViewItem Add(string inKey, string inText, int inImageIndex)
            {
                var item = new SBThumbnailListViewItem(inText, inImageIndex);

                Add(item);

                // A key is recorded only while no item in the list holds it. A later item with a
                // key still held is added to the list but cannot be found by key.
                if (!this.itemDic.ContainsKey(inKey))
                {
                    this.itemDic.Add(inKey, item);
                }

                return item;
            }

            public SBThumbnailListViewItem Add(string inText, string inImageKey)
            {
                var item = new SBThumbnailListViewItem(inText, inImageKey);

                Add(item);

                return item;
            }

            public SBThumbnailListViewItem Add(string inText)
            {
                var item = new SBThumbnailListViewItem(inText);

                Add(item);

                return item;
            }

            public override bool Remove(SBThumbnailListViewItem inItem)
            {
                // The index is taken before removal so the relayout starts where the item was. The
                // item is dropped from the selection, and the other selected indices follow their
                // items' new positions.
                var index = Items.IndexOf(inItem);
                if (base.Remove(inItem))
                {
                    // Layout restarts at the index the item left, so the tiles after it move up.
                    Owner.CalcItemBound(index);
                    // The key is found by scanning the map for the removed item.
                    var key = itemDic.FirstOrDefault(pair => pair.Value == inItem).Key;
                    if (key != null) itemDic.Remove(key);
                    
                    // アイテムが選択リストに入っていたなら選択リストからも削除する
                    if(Owner.SelectedItems.Remove(inItem))
                    {
                        Owner.RemoveSelectedItem();
                    }
                    else
                    {
                        Owner.UpdateSelectedIndices();
                    }

                    // When the last item is removed, CalcItemBound gets an index past the end and
                    // does nothing, so this full repaint clears the space it left.
                    Owner.Invalidate();

                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override void RemoveAt(int inIndex)
            {
                // Reading the item first makes a bad index throw before anything changes.
                var item = Items[inIndex];
                base.RemoveAt(inIndex);
                var key = itemDic.FirstOrDefault(pair => pair.Value == item).Key;
                if (key != null) itemDic.Remove(key);

                // Layout restarts at the emptied index.
                Owner.CalcItemBound(inIndex);

                // アイテムが選択リストに入っていたなら選択リストからも削除する
                if (Owner.SelectedItems.Remove(item))
                {
                    Owner.RemoveSelectedItem();
                }
                else
                {
                    Owner.UpdateSelectedIndices();
                }
            }

            /// <summary>
            /// Unknown keys are ignored; Remove already drops the key entry, so the second removal
            /// finds nothing.
            /// </summary>
            public void RemoveByKey(string inKey)
            {
                if (itemDic.ContainsKey(inKey))
                {
                    Remove(itemDic[inKey]);
                    itemDic.Remove(inKey);
                }
            }

            /// <summary>
            /// Moves or inserts inItem so that it ends up in front of the item that stood at
            /// inIndex before the move. base.Remove is used so the item is not laid out or dropped
            /// from the selection or key map while in transit.
            /// </summary>
            internal void Move(int inIndex, SBThumbnailListViewItem inItem)
            {
                var findIndex = Items.IndexOf(inItem);
                if (0 <= findIndex)
                {
                    // 移動するので、もしリスト上で後ろにあった場合には、移動先のIndexを調整する
                    // 例えば、（あいうえお）を（うあおえい）にするみたいな感じ
                    base.Remove(inItem);

                    // Insertする前にRemoveしているので、
                    // もしRemoveしたIndexより小さいならRemoveした分1つIndexが小さくして挿入しなければいけない
                    if (findIndex < inIndex)
                    {
                        // Example: moving the item at 0 to 3 removes it first, so it is inserted
                        // at 2, in front of the item that was at 3.
                        --inIndex;
                    }
                }

                // The overridden Insert lays tiles out from the new index and rebuilds
                // SelectedIndices; an item not yet in the list is simply inserted.
                Insert(inIndex, inItem);
            }

            public bool ContainsKey(string inKey)
            {
                return itemDic.ContainsKey(inKey);
            }

            /// <summary>
            /// Only an item added with a key can be found; the result holds at most that one item,
            /// and an unknown key gives null rather than an empty array.
            /// </summary>
            public SBThumbnailListViewItem[] Find(string inKey, bool inSearchAllSubItems)
            {
                if (!itemDic.ContainsKey(inKey))
                    return null;

                return new SBThumbnailListViewItem[] { itemDic[inKey] };
            }

            public override void Clear()
            {
                // The update pair turns the clearing into a single repaint at EndUpdate.
                Owner.BeginUpdate();

                base.Clear();

                itemDic.Clear();
                Owner.SelectedItems.Clear();
                
                Owner.EndUpdate();
            }
        }

        /// <summary>
        /// Selected items; each change rebuilds SelectedIndices through the owner unless a
        /// selection batch is running, in which case the caller fills both lists.
        /// </summary>
        public class SBSelectedListViewItemCollection : SBThumbnailListViewItemCollection<SBThumbnailListViewItem>
        {
            public SBSelectedListViewItemCollection(SBThumbnailListView inOwner) : base(inOwner)
            {
            }

            public override void Add(SBThumbnailListViewItem inItem)
            {
                base.Add(inItem);

                Owner.UpdateSelectedIndices();
            }

            public override void AddRange(SBThumbnailListViewItem[] inItems)
            {
                base.AddRange(inItems);

                Owner.UpdateSelectedIndices();
            }

            /// <summary>
            /// The indices are rebuilt only when the item was actually removed.
            /// </summary>
            public override bool Remove(SBThumbnailListViewItem inItem)
            {
                if (base.Remove(inItem))
                {
                    Owner.UpdateSelectedIndices();
                    
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override void RemoveAt(int inIndex)
            {
                base.RemoveAt(inIndex);

                Owner.UpdateSelectedIndices();
            }

            public override void Clear()
            {
                base.Clear();
                Owner.UpdateSelectedIndices();
            }
        }

        /// <summary>
        /// Selected positions in Items; each change rebuilds SelectedItems through the owner unless
        /// a batch is running. Every index must be valid in Items when that rebuild runs.
        /// </summary>
        public class SBSelectedIndexCollection : SBThumbnailListViewItemCollection<int>
        {
            public SBSelectedIndexCollection(SBThumbnailListView inOwner) : base(inOwner)
            {
            }

            public override void Add(int inItem)
            {
                base.Add(inItem);
                Owner.UpdateSelectedItems();
            }

            public override void AddRange(int[] inItems)
            {
                base.AddRange(inItems);

                Owner.UpdateSelectedItems();
            }

            public override bool Remove(int inItem)
            {
                if (base.Remove(inItem))
                {
                    Owner.UpdateSelectedItems();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override void RemoveAt(int inIndex)
            {
                base.RemoveAt(inIndex);

                Owner.UpdateSelectedItems();
            }

            public override void Clear()
            {
                base.Clear();

                Owner.UpdateSelectedItems();
            }
        }

        /// <summary>
        /// Where the insertion line goes relative to the drop target tile.
        /// </summary>
        private enum DropTargetPosition
        {
            /// <summary>
            /// No drop position; ItemDrag moves nothing.
            /// </summary>
            None,
            /// <summary>
            /// Line at the tile's left edge; items go in front of the tile.
            /// </summary>
            Prev,
            /// <summary>
            /// Line at the tile's right edge; items go after the tile.
            /// </summary>
            Next,
        };
    }
}
