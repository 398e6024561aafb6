/*
 * Applies the application theme to a combo box once designer initialization ends, and then paints
 * the edit area and list items itself with theme colors. EndInit decides whether theming applies.
 * When it does, EndInit sets the colors, switches to owner drawing and attaches
 * SBComboBox_DrawItem. That handler picks text and background colors from each item's draw state.
 */
using ObvoNix.Util;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix
{
    public class SBComboBox : ComboBox, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// Per-control opt-out. Theming needs both this and the global ControlUtils.UseThemeColor
        /// to be true.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        public SBComboBox() : base()
        {
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Runs after the designer has set properties, so the checks below see the BackColor and
        /// Tag the designer assigned.
        /// </summary>
        public void EndInit()
        {
            if (ControlUtils.UseThemeColor && UseThemeColor && !DesignMode)
            {
                // Only a fully opaque back color is replaced. A color with alpha below 255, such
                // as Transparent at 0, keeps its designer value.
                if (BackColor.A == 255)
                {
                    // A non-empty shared SBTextBox default takes priority over
                    // ControlUtils.DefaultBackColor.
                    BackColor = SBTextBox.sDefaultBackColor.IsEmpty ? ControlUtils.DefaultBackColor : SBTextBox.sDefaultBackColor;
                    // The Tag is marked UnUse only when no Tag exists, so a Tag the designer
                    // assigned is kept.
                    if (!SBTextBox.sDefaultBackColor.IsEmpty && Tag == null)
                    {
                        Tag = ControlUtils.UseThemeColorTag.UnUse;
                    }
                }

                ForeColor = ControlUtils.FORE_COLOR;

                // The DrawItem handler fires only in owner-draw mode, and both are set only when
                // theming applies. Unthemed combo boxes keep system drawing.
                DrawMode = DrawMode.OwnerDrawFixed;
                DrawItem += SBComboBox_DrawItem;
            }
        }

        private void SBComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            var comboBox = sender as SBComboBox;
            // 描画する文字を取得
            var itemText = e.Index == -1 ? comboBox.Text : comboBox.GetItemText(comboBox.Items[e.Index]);
            Color textColor;
            Brush backBrush;
            // Records whether backBrush was created here. Shared SystemBrushes must not be
            // disposed.
            bool disposeBacBrush = false;
            // The edit area is checked first, so its colors follow focus rather than Selected.
            // List items follow Selected.
            if (e.State.HasFlag(DrawItemState.ComboBoxEdit))
            {
                if (e.State.HasFlag(DrawItemState.Focus))
                {
                    textColor = ControlUtils.DefaultHighlightForeColor;
                    backBrush = SystemBrushes.Highlight;
                }
                else
                {
                    textColor = comboBox.ForeColor;
                    backBrush = new SolidBrush(comboBox.BackColor);
                    disposeBacBrush = true;
                }
            }
            else if (e.State.HasFlag(DrawItemState.Selected))
            {
                textColor = ControlUtils.DefaultHighlightForeColor;
                backBrush = SystemBrushes.Highlight;
            }
            else
            {
                textColor = comboBox.ForeColor;
                backBrush = new SolidBrush(comboBox.BackColor);
                disposeBacBrush = true;
            }

            e.Graphics.FillRectangle(backBrush, e.Bounds);
            if (disposeBacBrush)
            {
                backBrush.Dispose();
            }

            // The text is drawn with GDI at the top left of the bounds, since
            // TextFormatFlags.Default sets no alignment.
            TextRenderer.DrawText(e.Graphics, itemText, e.Font, e.Bounds, textColor, TextFormatFlags.Default);

            // Draws the focus cue when the item's state includes Focus.
            e.DrawFocusRectangle();
        }
    }
}
