/*
 * Passes text, caption, buttons and icon straight to the standard MessageBox and returns its
 * result unchanged.
 */
using System.Windows.Forms;

namespace ObvoNix
{
    public static class SBMessageBox
    {
        public static DialogResult Show(string inText, string inCaption, MessageBoxButtons inButtons, MessageBoxIcon inIcon)
        {
            return MessageBox.Show(inText, inCaption, inButtons, inIcon);
        }
    }
}
