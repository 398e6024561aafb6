/*
 * A list item for SBThumbnailListView that asks its owning view for selection, index and image
 * list instead of relying on the base ListViewItem. The event argument types here carry such an
 * item, and one of them lets a handler supply a thumbnail image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix {
    public class SBThumbnailListViewItem : ListViewItem {
        private SBThumbnailListView listView;
        public Rectangle Bounds { get; set; }
        /// <summary>
        /// The value must not be null, since its colors are copied to the item when it is assigned.
        /// </summary>
        public SBThumbnailListView ListView {
            get { return listView; }
            set {
                listView = value;
                ForeColor = listView.ForeColor;
                BackColor = listView.BackColor;
            }
        }
        public bool Focused { get; set; }
        /// <summary>
        /// This is declared with new, as are Selected, Index and Text, so code holding the item as
        /// a ListViewItem reaches the base members instead. The large list is preferred, and the
        /// result is null when there is no owner.
        /// </summary>
        public new ImageList ImageList {
            get {
                if (ListView?.LargeImageList != null) return ListView?.LargeImageList;
                else return ListView?.SmallImageList;
            }
        }
        public new bool Selected {
            // Selection is read from the owner's SelectedItems, and the setter reports changes to
            // the owner through UpdateItemSelected.
            get { return ListView.SelectedItems.Contains(this); }
            set {
                base.Selected = value;
                ListView.UpdateItemSelected(this, value);
            }
        }
        public new int Index {
            get {
                // Returns -1 when the item has no owner.
                if (ListView != null) return ListView.Items.IndexOf(this);
                else return -1;
            }
        }
        public new string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
                // Changing the text asks the owner to recompute this item's bounds at its current
                // index.
                ListView?.CalcItemBound(Index);
            }
        }

        public SBThumbnailListViewItem() {

        }

        public SBThumbnailListViewItem(string[] items)
            : base(items) {
        }
        public SBThumbnailListViewItem(string text)
            : base(text) {
        }

        public SBThumbnailListViewItem(string text, int imageIndex)
            : base(text, imageIndex) {
        }

        public SBThumbnailListViewItem(string text, string imageKey)
            : base(text, imageKey) {
        }


        public void EnsureVisible() {
            ListView?.EnsureVisible(this);
        }

        public override void Remove() {
            // The item is taken out of the owner's own Items collection before the base removal
            // runs.
            ListView.Items.Remove(this);
            base.Remove();
        }
    }

    public class SBDrawThumbnailListViewItemEventArgs : DrawListViewItemEventArgs {
        public SBThumbnailListViewItem Item { get; private set; }

        public SBDrawThumbnailListViewItemEventArgs(
            Graphics graphics, SBThumbnailListViewItem item,
            Rectangle bounds, int itemIndex, ListViewItemStates state)
            : base(graphics, item, bounds, itemIndex, state) {
            Item = item;
        }
    }

    public class SBThumbnailListViewItemEventArgs : EventArgs {
        public SBThumbnailListViewItem Item { get; private set; }
        public SBThumbnailListViewItemEventArgs(SBThumbnailListViewItem inItem) {
            Item = inItem;
        }
    }

    public class SBThumbnailListViewGetThumbnailEventArgs : SBThumbnailListViewItemEventArgs {
        /// <summary>
        /// Stays null until a handler of the thumbnail request sets it.
        /// </summary>
        public System.Drawing.Image ThumbnailImage { set; get; }
        public SBThumbnailListViewGetThumbnailEventArgs(SBThumbnailListViewItem inItem) : base(inItem) { }
    }
}
