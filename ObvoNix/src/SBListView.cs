using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix
{
    public class SBListView : ListView
    {
        /// <summary>
        /// Background shared by the list views; empty leaves them on the theme background.
        /// </summary>
        public static Color sDefaultBackColor;
    }
}
