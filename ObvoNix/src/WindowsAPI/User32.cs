/*
 * Reports whether a control's native window currently has its horizontal or vertical scroll bar,
 * by reading the window style bits.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObvoNix.WindowsAPI
{
    public static class User32
    {
        const int GWL_STYLE = -16;
        const int WS_HSCROLL = 0x00100000;
        const int WS_VSCROLL = 0x00200000;

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public static bool IsVScrollBarVisible(Control inControl)
        {
            // Control.Handle creates the window if needed; a set WS_VSCROLL bit means visible.
            return (GetWindowLong(inControl.Handle, GWL_STYLE) & WS_VSCROLL) != 0;
        }

        public static bool IsHScrollBarVisible(Control inControl)
        {
            return (GetWindowLong(inControl.Handle, GWL_STYLE) & WS_HSCROLL) != 0;
        }
    }
}
