/*
 * Grid column whose cell template is SBDataGridViewKeyCodeCell, so every cell stores and edits a
 * Keys shortcut.
 */
using System.Windows.Forms;
using static System.Windows.Forms.Control;

namespace ObvoNix
{
    public class SBDataGridViewKeyCodeColumn : DataGridViewColumn
    {
        public SBDataGridViewKeyCodeColumn() : base(new SBDataGridViewKeyCodeCell())
        {
        }
    }
}
