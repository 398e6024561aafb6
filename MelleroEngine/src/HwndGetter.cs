/*
 * Exposes an assignable window handle through IWin32Window; it stays IntPtr.Zero until a caller
 * sets it.
 */
using System;
using System.Windows.Forms;

namespace Mellero.Engine
{
    public class HwndGetter : IWin32Window
    {
        public IntPtr Handle { get; set; } = IntPtr.Zero;
    }
}
