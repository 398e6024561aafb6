/*
 * Grid text cell that strips disallowed characters while it is edited. InitializeEditingControl
 * subscribes the editing TextBox's TextChanged, and DetachEditingControl unsubscribes it. The grid
 * reuses one editing control across cells, so the unsubscribe stops the filter from following
 * later edits.
 */
using System;
using System.Windows.Forms;

namespace ObvoNix
{
    public class SBDataGridViewTextBoxCell : DataGridViewTextBoxCell
    {
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            DataGridView.EditingControl.TextChanged += EditingControl_TextChanged;
        }

        public override void DetachEditingControl()
        {
            base.DetachEditingControl();

            DataGridView.EditingControl.TextChanged -= EditingControl_TextChanged;
        }

        /// <summary>
        /// Rebuilds the text from allowed characters and moves the caret back once for each
        /// character removed before it. Example: text "a1b", allowed "ab", caret at 2. The '1' at
        /// index 1 is before the caret, so the caret becomes 1 and the text becomes "ab".
        /// </summary>
        private void EditingControl_TextChanged(object sender, EventArgs e)
        {
            var possibleWords = (OwningColumn as SBDataGridViewTextBoxColumn)?.EntryForcePossibleWords;
            // A null or empty list turns filtering off.
            if (string.IsNullOrEmpty(possibleWords))
            {
                return;
            }

            var tb = sender as TextBox;
            int selectionStart = tb.SelectionStart;
            string newText = "";
            int text_index = 0;
            var source = tb.Text;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (possibleWords.IndexOf(c) >= 0)
                {
                    newText += c.ToString();
                }
                else
                {
                    if (text_index < tb.SelectionStart)
                    {
                        selectionStart--;
                    }
                }
                text_index++;
            }
            // Text is reassigned only when a character was dropped. That assignment raises
            // TextChanged again, but the text then passes unchanged.
            if (tb.TextLength != newText.Length)
            {
                tb.Text = newText;
                tb.SelectionLength = 0;
                tb.SelectionStart = selectionStart;
            }
        }
    }
}
