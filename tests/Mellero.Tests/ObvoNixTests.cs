/*
 * Unit tests for the editor-side ObvoNix helpers and Windows Forms controls. They cover HSV color
 * conversion, saved folder expand state, dark-color detection, key labels, grid cell input
 * filtering, theme images on buttons and labels, the thumbnail list view and the editor form. Each
 * test builds its own objects. Where a handle or editing control is needed, the control is shown
 * in a form or created before input is simulated. The thumbnail list tests reach the protected key
 * and drag handlers through the UserList subclass instead of real input.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ObvoNix;
using ObvoNix.Util;
using Xunit;

namespace Mellero.Tests
{
    public class HsvColorTests
    {
        [Fact]
        public void ConvertsToHsvAndBack()
        {
            // Orange (255, 128, 0) has max 255 and min 0, so saturation is 1 and hue is 60 * 128 /
            // 255, about 30.1 degrees.
            var hsv = new HsvColor(Color.FromArgb(255, 128, 0));
            Assert.Equal(30.1f, hsv.H, 1);
            Assert.Equal(1f, hsv.S);
            // Converting back gives exactly the same bytes, with no rounding loss for this color.
            Assert.Equal(Color.FromArgb(255, 128, 0), hsv.ToColor());
        }

        [Fact]
        public void ChangeColorKeepsAlpha()
        {
            var src = new Bitmap(1, 1);
            src.SetPixel(0, 0, Color.FromArgb(100, 10, 20, 30));
            using (var result = HsvColor.ChangeColor(src, Color.Red))
                Assert.Equal(Color.FromArgb(100, 255, 0, 0), result.GetPixel(0, 0));
        }
    }

    public class FolderStatusManagerTests
    {
        [Fact]
        public void SavedExpandStateLoadsBack()
        {
            Guid tree = Guid.NewGuid(), open = Guid.NewGuid(), closed = Guid.NewGuid();
            var path = Path.GetTempFileName();
            var fsm = new FolderStatusManager();
            fsm.SetExpand(tree, open, true);
            // Both a true and a false state are saved, so the loaded manager must tell a stored
            // false apart from a key never set.
            fsm.SetExpand(tree, closed, false);
            fsm.Save(path);

            var loaded = new FolderStatusManager();
            Assert.True(loaded.Load(path));
            // The file is gone before the reads, so they are answered from what Load kept in
            // memory.
            File.Delete(path);
            Assert.True(loaded.GetExpand(tree, open));
            // IsExistValue is true for the folder stored as closed, which sets it apart from a
            // folder with no record.
            Assert.True(loaded.IsExistValue(tree, closed));
            Assert.False(loaded.GetExpand(tree, closed));
        }
    }

    public class ControlUtilsTests
    {
        [Fact]
        public void IsDarkColorWeighsGreenAboveBlue()
        {
            // Pure blue counts as dark and pure lime green does not, though each has one full
            // channel and the others at zero.
            Assert.True(ControlUtils.IsDarkColor(Color.Blue));
            Assert.False(ControlUtils.IsDarkColor(Color.Lime));
        }
    }

    public class SBKeyCodeLabelTests
    {
        [Fact]
        public void ModifiersComeFirstAndNextReadsPageDown()
        {
            // Keys.Next is the same value as Keys.PageDown and is labelled PageDown. The modifiers
            // come first, in the order Shift, Ctrl, Alt, whatever order they were combined in.
            Assert.Equal("Shift + Ctrl + Alt + PageDown", SBKeyCodeLabel.FormattedString(Keys.Alt | Keys.Control | Keys.Shift | Keys.Next));
        }
    }

    public class SBDataGridViewTextBoxCellTests
    {
        [Fact]
        public void EditingDropsCharactersOutsideThePossibleWords()
        {
            using (var form = new Form())
            {
                var grid = new DataGridView();
                // Only digits may be entered in this column.
                grid.Columns.Add(new SBDataGridViewTextBoxColumn { EntryForcePossibleWords = "0123456789" });
                grid.Rows.Add();
                form.Controls.Add(grid);
                // The form is shown so the grid has handles and BeginEdit creates an editing
                // control.
                form.Show();
                grid.CurrentCell = grid.Rows[0].Cells[0];
                grid.BeginEdit(false);

                // a and b are not among the possible words, so only 1 and 2 remain, giving "12".
                grid.EditingControl.Text = "a1b2";

                Assert.Equal("12", grid.EditingControl.Text);
            }
        }
    }

    public class SBButtonTests
    {
        [Fact]
        public void ThemeImageFollowsImageBackAndForth()
        {
            Image a = new Bitmap(1, 1), b = new Bitmap(1, 1), themeA = new Bitmap(1, 1), themeB = new Bitmap(1, 1);
            var button = new SBButton { Image = a };
            button.SetThemeImage(themeA);
            // themeA was set while a was the image, and themeB is set while b is the image.
            button.Image = b;
            button.SetThemeImage(themeB);
            button.Image = a;
            button.Image = b;
            // Switching to a and then back to b brings back themeB, the theme image set alongside
            // b.
            Assert.Same(themeB, button.GetThemeImage());
        }

        [Fact]
        public void AThemeImageCanBeSetBeforeAnyImage()
        {
            var label = new SBToolStripLabel();
            var theme = new Bitmap(1, 1);

            // The label has no Image yet, and the theme image is still kept.
            label.SetThemeImage(theme);

            Assert.Same(theme, label.GetThemeImage());
        }
    }

    public class SBThumbnailListViewTests
    {
        // A list whose arrow keys a test can press and over which it can drag.
        class UserList : SBThumbnailListView
        {
            /// <summary>
            /// Calls the protected handler directly with a PreviewKeyDownEventArgs built from the
            /// key.
            /// </summary>
            public void Press(Keys key) => OnPreviewKeyDown(new PreviewKeyDownEventArgs(key));
            public void DragOver(DragEventArgs e) => OnDragOver(e);
        }

        /// <summary>
        /// Adds count items named item0, item1 and so on in one AddRange and returns them in list
        /// order.
        /// </summary>
        static SBThumbnailListViewItem[] fill(SBThumbnailListView list, int count)
        {
            var items = new SBThumbnailListViewItem[count];
            for (int i = 0; i < count; i++)
                items[i] = new SBThumbnailListViewItem("item" + i);
            list.Items.AddRange(items);
            return items;
        }

        [Fact]
        public void AddRangeLaysOutItems()
        {
            var list = new SBThumbnailListView { Width = 400 };
            var items = new[] { new SBThumbnailListViewItem("one"), new SBThumbnailListViewItem("two") };
            list.Items.AddRange(items);
            Assert.Same(list, items[1].ListView);
            // Laying out happens on AddRange: the second item already lies to the right of the
            // first.
            Assert.True(items[1].Bounds.X > items[0].Bounds.X);
        }

        [Fact]
        public void RemovingASelectedItemKeepsTheLaterSelectedOne()
        {
            var list = new SBThumbnailListView { Width = 400, MultiSelect = true };
            var items = fill(list, 3);
            list.SelectedItems.Add(items[1]);
            list.SelectedItems.Add(items[2]);

            // With items 1 and 2 selected, removing item 1 leaves only item 2 selected, now at
            // index 1.
            list.Items.Remove(items[1]);

            Assert.Equal(new[] { items[2] }, list.SelectedItems);
            Assert.Equal(new[] { 1 }, list.SelectedIndices);
        }

        [Fact]
        public void AnItemSelectedByArrowKeyIsReportedSelected()
        {
            var list = new UserList { Width = 400 };
            var items = fill(list, 2);
            list.FocusedItem = items[0];
            var reported = new System.Collections.Generic.List<bool>();
            // Only events for item 1 are recorded, so a deselect of item 0 is left out of the
            // check.
            list.ItemSelectionChanged += (s, e) => { if (e.Item == items[1]) reported.Add(e.IsSelected); };

            // With item 0 focused, Right moves to item 1, and one event must report it as
            // selected.
            list.Press(Keys.Right);

            Assert.Equal(new[] { true }, reported);
        }

        [Fact]
        public void AnItemFromAnotherListCanBeDraggedOverAnEmptyList()
        {
            var list = new UserList { Width = 400, Height = 300 };
            // A DropItem handler is attached before the drag, and the drag is then expected to be
            // accepted.
            list.DropItem += (s, e) => { };
            // DragEventArgs carry screen coordinates, so the client point (20, 40) is converted
            // first.
            var at = list.PointToScreen(new Point(20, 40));
            var drag = new DragEventArgs(new DataObject(new SBThumbnailListViewItem("other")), 0, at.X, at.Y, DragDropEffects.All, DragDropEffects.None);

            list.DragOver(drag);

            // The effect starts as None; an item from another list over an empty list must be
            // accepted as Move.
            Assert.Equal(DragDropEffects.Move, drag.Effect);
        }

        [Fact]
        public void AnInsertedItemBelongsToTheListAndTheSelectionFollowsItsItem()
        {
            var list = new SBThumbnailListView { Width = 400 };
            var items = fill(list, 2);
            list.SelectedItems.Add(items[0]);
            var inserted = new SBThumbnailListViewItem("new");

            // Inserting at 0 moves the selected item from index 0 to 1, and the selection moves
            // with it.
            list.Items.Insert(0, inserted);

            Assert.Same(list, inserted.ListView);
            Assert.Equal(new[] { 1 }, list.SelectedIndices);
        }

        [Fact]
        public void AKeyFreedByARemovalFindsTheItemAddedUnderItLater()
        {
            var list = new SBThumbnailListView { Width = 400 };
            // The item added under "key" is removed at once, which frees the key for the second
            // Add.
            list.Items.Remove(list.Items.Add("key", "first", 0));
            var second = list.Items.Add("key", "second", 0);

            Assert.Equal(new[] { second }, list.Items.Find("key", false));
        }

        [Fact]
        public void SelectingAnItemReportsItAndRepaints()
        {
            var list = new SBThumbnailListView { Width = 400 };
            var items = fill(list, 3);
            // The handle exists before selecting, and repaints are counted through Invalidated.
            list.CreateControl();
            ListViewItemSelectionChangedEventArgs reported = null;
            int repaints = 0;
            list.ItemSelectionChanged += (s, e) => reported = e;
            list.Invalidated += (s, e) => repaints++;

            items[2].Selected = true;

            // The event names the third item, its index 2 and IsSelected true.
            Assert.Equal((items[2], 2, true), ((SBThumbnailListViewItem)reported.Item, reported.ItemIndex, reported.IsSelected));
            Assert.True(repaints > 0);
        }

        [Fact]
        public void SpaceTogglesTheFocusedCheckBoxOnScreenButNotOnceItsItemIsRemoved()
        {
            var list = new UserList { Width = 400, CheckBoxes = true };
            var items = fill(list, 2);
            list.CreateControl();
            list.FocusedItem = items[0];
            int repaints = 0;
            list.Invalidated += (s, e) => repaints++;

            // Space on the focused item 0 checks it and causes a repaint.
            list.Press(Keys.Space);
            Assert.True(items[0].Checked);
            Assert.True(repaints > 0);

            list.Items.Remove(items[0]);
            list.Press(Keys.Space);
            // After item 0 is removed, a second Space leaves it checked, so the removed item no
            // longer toggles.
            Assert.True(items[0].Checked);
        }
    }

    public class SBEditorFormTests
    {
        [Fact]
        public void CompareBinaryTellsADifferenceAtTheFirstByte()
        {
            // The streams differ only in the first byte and the result is 1; equal streams give 0.
            Assert.Equal(1, SBEditorForm.CompareBinary(new MemoryStream(new byte[] { 1, 2 }), new MemoryStream(new byte[] { 0, 2 })));
            Assert.Equal(0, SBEditorForm.CompareBinary(new MemoryStream(new byte[] { 1, 2 }), new MemoryStream(new byte[] { 1, 2 })));
        }

        [Fact]
        public void EachExtraButtonMovesTheEarlierOnesRight()
        {
            var form = new SBEditorForm();
            Button first = new Button { Width = 50 }, second = new Button { Width = 60 };
            form.AddExtraButton(first);
            form.AddExtraButton(second);

            // The first button's Left equals the second's Left plus 60, the later button's width.
            Assert.Equal(second.Left + 60, first.Left);
        }
    }
}
