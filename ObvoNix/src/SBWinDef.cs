/*
 * Exposes user32 window calls for positioning windows and delivering messages to them.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoNixLibrary
{
    public static class SBWinDef
    {
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// PostMessage queues and returns immediately; SendMessage waits for the window procedure's
        /// result.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
    }
}
