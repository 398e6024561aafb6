using System.Windows.Forms;
using ObvoNix.Util;

namespace ObvoNix
{
    public class SBDataGridView : DataGridView
    {
        /// <summary>
        /// Puts the grid and its default cell style back on the current theme colours.
        /// </summary>
        public void ResetColor()
        {
            BackgroundColor = ControlUtils.DefaultBackColor;
            DefaultCellStyle.BackColor = ControlUtils.DefaultBackColor;
            DefaultCellStyle.ForeColor = ControlUtils.DefaultForeColor;
            DefaultCellStyle.SelectionBackColor = ControlUtils.DefaultHighlightBackColor;
            DefaultCellStyle.SelectionForeColor = ControlUtils.DefaultHighlightForeColor;
        }
    }
}
