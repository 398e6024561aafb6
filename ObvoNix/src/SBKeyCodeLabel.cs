/*
 * Captures a keyboard shortcut from key presses and shows it as text, both as a plain label and as
 * a DataGridView editing control. SBKeyCodeLabel records the pressed key with its modifier flags
 * and writes it to a linked cell. SBDataGridViewKeyCodeCell stores Keys values and, when editing
 * starts, passes itself and its value to the edit control. The cell paints its text through
 * FormattedString and starts editing on click, so one click begins capture.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static System.Windows.Forms.Control;
using ObvoNix.Util;

namespace ObvoNix
{
    public class SBKeyCodeLabel : Label
    {
        /// <summary>
        /// Current value, including the Shift, Control and Alt modifier bits.
        /// </summary>
        private Keys keycode;
        /// <summary>
        /// Set through SetCell. While it is null, SetValue only updates the label text.
        /// </summary>
        private SBDataGridViewKeyCodeCell cell;

        public SBKeyCodeLabel() : base()
        {
            TextAlign = ContentAlignment.MiddleCenter;
            AutoSize = false;
            BackColor = Color.Black;
            ForeColor = Color.White;

            // With theming on, the default fore and back colors are swapped, like the
            // black-on-white inversion set above.
            if (ControlUtils.UseThemeColor)
            {
                BackColor = ControlUtils.DefaultForeColor;
                ForeColor = ControlUtils.DefaultBackColor;
            }

            PreviewKeyDown += KeyCode_PreviewKeyDown;
        }

        /// <summary>
        /// Marking every key as an input key sends arrows, Tab, Enter and similar keys to OnKeyDown
        /// instead of to focus navigation.
        /// </summary>
        private void KeyCode_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keys keyCode;

            Keys key = e.KeyCode & Keys.KeyCode;

            // Escape and Tab finish editing instead of being recorded. This path uses cell, so
            // SetCell must have been called first.
            if (key == Keys.Escape || key == Keys.Tab)
            {
                keyCode = (keycode & Keys.KeyCode);
                // A stored value with no base key, such as Ctrl alone, is reset to None before
                // editing ends.
                if (keyCode == Keys.None)
                {
                    SetValue(keyCode);
                }
                cell.DataGridView.EndEdit();

                base.OnKeyDown(e);
                return;
            }

            // A lone modifier key leaves only the modifier flags, so holding Ctrl shows "Ctrl".
            if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
            {
                key = Keys.None;
            }

            // Example: Ctrl+Shift+A gives Keys.A | Shift | Control, shown as "Shift + Ctrl + A".
            if (e.Shift)
            {
                key |= Keys.Shift;
            }
            if (e.Control)
            {
                key |= Keys.Control;
            }
            if (e.Alt)
            {
                key |= Keys.Alt;
            }

            SetValue(key);

            base.OnKeyDown(e);
        }

        public void SetCell(SBDataGridViewKeyCodeCell cell)
        {
            this.cell = cell;
        }

        /// <summary>
        /// Null becomes Keys.None, and any other value must be a Keys. Writing cell.Value goes
        /// through the cell's SetValue, so Ctrl alone is shown here but stored in the cell as None.
        /// </summary>
        public void SetValue(object value)
        {
            keycode = (value != null) ? (Keys)value : Keys.None;
            if (cell != null)
            {
                cell.Value = keycode;
            }

            Text = FormattedString(keycode);
        }

        /// <summary>
        /// Joins the parts in the fixed order Shift, Ctrl, Alt, then the key, separated by " + ".
        /// Null or Keys.None returns an empty string.
        /// </summary>
        public static string FormattedString(object key)
        {
            string keyString = "";

            if (key != null)
            {
                Keys keyCode = (Keys)key;
                Keys keyValue = keyCode & Keys.KeyCode;

                if ((keyCode & Keys.Shift) != 0)
                {
                    if (!string.IsNullOrEmpty(keyString))
                    {
                        keyString += " + ";
                    }
                    keyString += "Shift";
                }
                if ((keyCode & Keys.Control) != 0)
                {
                    if (!string.IsNullOrEmpty(keyString))
                    {
                        keyString += " + ";
                    }
                    keyString += "Ctrl";
                }
                if ((keyCode & Keys.Alt) != 0)
                {
                    if (!string.IsNullOrEmpty(keyString))
                    {
                        keyString += " + ";
                    }
                    keyString += "Alt";
                }

                if (keyValue != Keys.None)
                {
                    if (!string.IsNullOrEmpty(keyString))
                    {
                        keyString += " + ";
                    }
                    // Keys.Next shares its value with PageDown, so the name is set explicitly
                    // instead of relying on ToString.
                    if (keyValue == Keys.Next)
                    {
                        keyString += "PageDown";
                    }
                    else
                    {
                        keyString += keyValue.ToString();
                    }
                }
            }
            return keyString;
        }
    }

    /// <summary>
    /// Editing control built on the label. The value reaches the cell through SetValue writing
    /// cell.Value, not through the formatted-value members.
    /// </summary>
    public class SBDataGridViewKeyCodeCellEditControl : SBKeyCodeLabel, IDataGridViewEditingControl
    {
        public DataGridView EditingControlDataGridView { get; set; }
        public object EditingControlFormattedValue { get; set; }
        public int EditingControlRowIndex { get; set; }
        public bool EditingControlValueChanged { get; set; }
        public Cursor EditingPanelCursor => Cursor;
        public bool RepositionEditingControlOnValueChange => false;

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Claiming every key keeps arrows and Enter with the label, so the grid does not
            // handle them during capture.
            return true;
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return null;
        }

        void IDataGridViewEditingControl.PrepareEditingControlForEdit(bool selectAll)
        {
        }
    }

    public class SBDataGridViewKeyCodeCell : DataGridViewCell
    {
        /// <summary>
        /// New rows start with no shortcut. EditType tells the grid to create the label-based
        /// control for editing.
        /// </summary>
        public override object DefaultNewRowValue => Keys.None;
        public override Type ValueType => typeof(Keys);
        public override Type EditType => typeof(SBDataGridViewKeyCodeCellEditControl);

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // EditType guarantees this cast. SetCell links the control back to this cell before
            // SetValue shows the stored value.
            SBDataGridViewKeyCodeCellEditControl control = DataGridView.EditingControl as SBDataGridViewKeyCodeCellEditControl;
            control.SetCell(this);
            control.SetValue(Value);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            // Any value with no base key is stored as None. For example, Shift | Control alone
            // becomes None, while Ctrl+S is kept.
            if (((value != null) ? (Keys)value & Keys.KeyCode : Keys.None) == Keys.None)
            {
                value = Keys.None;
            }

            return base.SetValue(rowIndex, value);
        }

        /// <summary>
        /// Paints the background and border itself, then draws the formatted shortcut centered with
        /// an ellipsis. The focus rectangle is drawn only when the background part was painted and
        /// the cell is Selected.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            bool selected = false;
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                using (SolidBrush cellBackground = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                    selected = true;
                }
            }

            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            var alignment = cellStyle.Alignment;
            // Left and top are offset by padding, while width and height lose only the right and
            // bottom padding. Example: a 100x20 cell at (0,0) with padding 2 gives (2,2,98,18).
            int xpos = cellBounds.Left + cellStyle.Padding.Left;
            int ypos = cellBounds.Top + cellStyle.Padding.Top;
            int w = cellBounds.Width - cellStyle.Padding.Right;
            int h = cellBounds.Height - cellStyle.Padding.Bottom;

            var r = new Rectangle(xpos, ypos, w, h);

            var str = SBKeyCodeLabel.FormattedString(value);
            var aa = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis;
            TextRenderer.DrawText(graphics, str, cellStyle.Font, r, cellStyle.ForeColor, aa);

            if (selected && (cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
            {
                ControlPaint.DrawFocusRectangle(graphics, r);
            }
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            // Starts editing on a single click, so capture begins without a double click or a key
            // press.
            DataGridView.BeginEdit(true);

            base.OnClick(e);
        }
    }
}
