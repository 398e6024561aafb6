/*
 * Sets the combo box's back and fore colors from the shared theme values at construction whenever
 * the global theme-color switch is on.
 */
using System.Windows.Forms.Design;
namespace ObvoNix {  
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.All)]
    public class SBToolStripComboBox : System.Windows.Forms.ToolStripComboBox {
        
        public SBToolStripComboBox() {
            if (Util.ControlUtils.UseThemeColor) {
                this.BackColor = Util.ControlUtils.DefaultBackColor;
                this.ForeColor = Util.ControlUtils.FORE_COLOR;
            }
        }
    }
}
