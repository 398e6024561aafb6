/*
 * Builds one editor window with a toolbar docked at the top and a fill panel holding a sample of
 * each themed control, then runs it as the main window. Each control is set up and filled before
 * it is added to its parent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvoNix;

namespace ObvoNixExample
{
    /// <summary>
    /// An SBEditorForm holding a few of the themed controls.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new SBEditorForm { Text = "ObvoNix example", ShowOKButton = true, ShowCancelButton = true, ClientSize = new Size(560, 400) };

            var toolStrip = new SBToolStrip { Dock = DockStyle.Top };
            toolStrip.Items.Add(new SBToolStripButton { Text = "New" });
            toolStrip.Items.Add(new SBToolStripButton { Text = "Open" });
            toolStrip.Items.Add(new SBToolStripLabel { Text = "Tools" });

            var page = new Panel { Dock = DockStyle.Fill };
            page.Controls.Add(new SBButton { Text = "Button", Location = new Point(8, 8), Size = new Size(120, 28) });
            page.Controls.Add(new SBCheckBox { Text = "Check box", Location = new Point(8, 44), Checked = true });
            var combo = new SBComboBox { Location = new Point(8, 74), Width = 120 };
            combo.Items.AddRange(new object[] { "First", "Second", "Third" });
            // Set only after the items are added, since index 0 is out of range on an empty list.
            combo.SelectedIndex = 0;
            page.Controls.Add(combo);
            page.Controls.Add(new SBTextBox { Text = "Text box", Location = new Point(8, 104), Width = 120 });

            var tree = new SBTreeView { Location = new Point(8, 134), Size = new Size(160, 150) };
            var root = tree.Nodes.Add("Maps");
            root.Nodes.Add("Town");
            root.Nodes.Add("Field");
            tree.Nodes.Add("Events").Nodes.Add("Opening");
            // Only "Maps" starts open; "Events" keeps its child hidden until expanded.
            root.Expand();
            page.Controls.Add(tree);

            var images = new ImageList { ImageSize = new Size(48, 48) };
            var list = new SBThumbnailListView { Location = new Point(180, 8), Size = new Size(360, 276), LargeImageList = images };
            var colors = new[] { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple };
            var items = new SBThumbnailListViewItem[colors.Length];
            // Each colour becomes a solid 48x48 bitmap stored in the image list under the colour's
            // name, and its item gets that same name.
            for (int i = 0; i < colors.Length; i++)
            {
                var bmp = new Bitmap(48, 48);
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(colors[i]);
                images.Images.Add(colors[i].Name, bmp);
                items[i] = new SBThumbnailListViewItem(colors[i].Name, colors[i].Name);
            }
            // All items go in with one call after the loop.
            list.Items.AddRange(items);
            page.Controls.Add(list);

            form.Controls.Add(page);
            form.Controls.Add(toolStrip);
            // The toolbar was added last, so it docks first and takes the top; moving the panel to
            // the front keeps it after the toolbar, filling only what is left.
            page.BringToFront();
            Application.Run(form);
        }
    }
}
