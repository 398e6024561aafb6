/*
 * Column of SBDataGridViewTextBoxCell. EntryForcePossibleWords holds the characters its cells
 * accept while editing, and null or empty allows all characters.
 */
using System.Windows.Forms;

namespace ObvoNix
{
    public class SBDataGridViewTextBoxColumn : DataGridViewColumn
    {
        public string EntryForcePossibleWords { get; set; }

        public SBDataGridViewTextBoxColumn() : base(new SBDataGridViewTextBoxCell())
        {
        }
    }
}
