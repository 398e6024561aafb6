/*
 * Owner-draws a tab control whose colors live in static properties shared by every instance.
 * EndInit, reached through ISupportInitialize, switches to multiline tabs and, when the theme is
 * in use or BackgroundColor is set, to user painting. OnPaint then fills the background and draws
 * each tab with DrawTab, the selected tab last so its enlarged rectangle overlaps its neighbors,
 * and each added page gets a Paint handler filling it with SelectedTabBackColor under the same
 * condition.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using ObvoNix.Util;

namespace ObvoNix {
    public class SBTabControl : TabControl, ISupportInitialize {
        [DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        public SBTabControl() { }

        public void BeginInit() { }

        /// <summary>
        /// User painting is switched on only here, so without EndInit the control keeps the stock
        /// look; design mode is left alone.
        /// </summary>
        public void EndInit() {
            if (!DesignMode) {
                Multiline = true;
                if (ControlUtils.UseThemeColor && UseThemeColor || !BackgroundColor.IsEmpty) {
                    SetStyle(ControlStyles.UserPaint, true);
                    DoubleBuffered = true;
                    ResizeRedraw = true;
                }
            }
        }

        //外から呼び出すのは プロパティに値を入れるだけ。
        //OnPaintメッソッドの中で値を取得しているので。
        public static Color BoarderColor { get; set; } = Color.FromArgb(229, 229, 229);
        /// <summary>
        /// Empty by default; while empty, OnPaint falls back to ControlUtils.DefaultBackColor and
        /// custom painting rests on the theme switches alone. SetColor does not touch it.
        /// </summary>
        public static Color BackgroundColor { get; set; }
        public static Color SelectedTabForeColor { get; set; } = Color.Black;
        public static Color SelectedTabBackColor { get; set; } = Color.FromArgb(249, 249, 249);
        public static Color TabForeColor { get; set; } = Color.Black;
        public static Color TabBackColor { get; set; } = Color.FromArgb(243, 243, 243);

        //セットで指定した方がお手軽。
        public static void SetColor(Color inBoarderColor, Color inSelectedTabForeColor, Color inSelectedTabBackColor, Color inTabForeColor, Color inTabBackColor) {
            BoarderColor = inBoarderColor;
            SelectedTabForeColor = inSelectedTabForeColor;
            SelectedTabBackColor = inSelectedTabBackColor;
            TabForeColor = inTabForeColor;
            TabBackColor = inTabBackColor;
        }

        protected override void OnControlAdded(ControlEventArgs e) {
            base.OnControlAdded(e);
            if (!DesignMode) {
                // Every child added outside design mode, normally a TabPage, gets Page_Paint.
                e.Control.Paint += new PaintEventHandler(Page_Paint);
            }
        }

        private void Page_Paint(object sender, PaintEventArgs e) {
            if ( ControlUtils.UseThemeColor && UseThemeColor || !BackgroundColor.IsEmpty) {
                using (SolidBrush brush = new SolidBrush(SelectedTabBackColor)) {
                    e.Graphics.FillRectangle(brush, e.ClipRectangle);
                }
            }
        }

        private void DrawTab(Graphics inGraphics, int inIndex) {
            Graphics gr = inGraphics;

            Rectangle rc = GetTabRect(inIndex);
            TabPage page = TabPages[inIndex];
            bool isSelected = ReferenceEquals(page, SelectedTab);

            using (SolidBrush backBrush = new SolidBrush(isSelected ? SelectedTabBackColor : TabBackColor))
            using (Pen boardPen = new Pen(BoarderColor)) {

                // With nothing selected, tab 0's row is treated as the selected row.
                int selectedIndex = SelectedTab == null ? 0 : TabPages.IndexOf(SelectedTab);
                Rectangle selectedTabRect = GetTabRect(selectedIndex);
                // The selected tab is raised 2 pixels and grown 3 in height so it covers the
                // border below the strip; other tabs in its row grow 1 pixel for the fill, and
                // tabs in other rows keep their rectangle.
                if (isSelected || rc.Y == selectedTabRect.Y) {
                    if (isSelected) {
                        rc.Y -= 2;
                        rc.Height += 2;
                    }
                    rc.Height += 1;
                }


                gr.FillRectangle(backBrush, rc);
                // Selected tabs and tabs in other rows get only top, left and right lines, leaving
                // the bottom open; unselected tabs in the selected row take back the extra pixel
                // and get a full outline.
                if (isSelected || rc.Y != selectedTabRect.Y) {
                    gr.DrawLine(boardPen, rc.X, rc.Y, rc.Right, rc.Y);
                    gr.DrawLine(boardPen, rc.X, rc.Y, rc.X, rc.Bottom - 1);
                    gr.DrawLine(boardPen, rc.Right, rc.Y, rc.Right, rc.Bottom - 1);
                }
                else {
                    rc.Height -= 1;
                    gr.DrawRectangle(boardPen, rc);
                }
            }

            if (ImageList != null) {

                Image img = null;

                // ImageIndex wins over ImageKey when both are valid.
                if (0 <= page.ImageIndex && page.ImageIndex < ImageList.Images.Count) {
                    img = ImageList.Images[page.ImageIndex];
                }
                else if (page.ImageKey != null && ImageList.Images.ContainsKey(page.ImageKey)) {
                    img = ImageList.Images[page.ImageKey];
                }

                if (img != null) {
                    if (ControlUtils.UseThemeColor && UseThemeColor ) {
                        // With the theme on, a grayscale copy from ControlUtils is drawn instead.
                        img = ControlUtils._CreateMultiplyGrayScaleImage( img );
                    }
                    // The image sits 4 pixels from the tab's left edge, vertically centered, and
                    // the text rectangle moves past it: a 16-pixel image in a tab at X 10, width
                    // 80 leaves text at X 30, width 60.
                    int imgLeft = 4;
                    gr.DrawImage(img, new Point(rc.Left + imgLeft, rc.Top + (rc.Height - img.Height) / 2));

                    int imgRight = imgLeft;
                    rc.Width -= img.Width + imgRight;
                    rc.X += img.Width + imgRight;
                }
            }

            // Long captions are cut with an ellipsis on a single line.
            var flags = TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(gr, page.Text, Font, rc, isSelected ? SelectedTabForeColor : TabForeColor, flags);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            base.OnPaint(e);

            if (ControlUtils.UseThemeColor && UseThemeColor || !BackgroundColor.IsEmpty) {
                Graphics gr = e.Graphics;

                // Fills the clip area with BackgroundColor, or ControlUtils.DefaultBackColor when
                // it is empty.
                using (SolidBrush brush = new SolidBrush(BackgroundColor.IsEmpty ? ControlUtils.DefaultBackColor : BackgroundColor)) {
                    e.Graphics.FillRectangle(brush, e.ClipRectangle);
                }

                if (TabPages.Count == 0) {
                    return;
                }

                // Unselected tabs are drawn in index order and the selected one last, so its
                // raised rectangle lies over its neighbors' edges.
                int selectedIndex = 0;
                for (int i = 0; i < TabPages.Count; i++) {
                    if (ReferenceEquals(TabPages[i], SelectedTab)) {
                        selectedIndex = i;
                        continue;
                    }
                    DrawTab(gr, i);
                }

                DrawTab(gr, selectedIndex);
            }
        }
    }
}
