/*
 * Times named periods through native calls. AutoPeriod's constructor passes the name and red to
 * begin and keeps the returned pointer. Disposing it hands that pointer to end, which forwards it
 * to Module1.fnc.
 */
using System;
using System.Runtime.InteropServices;
using zalvabexBase;

namespace SharpZalvabexBase
{
    public partial class PerformanceMeter
    {
        static private unsafe void end(IntPtr p)
        {
            Module1.fnc((void*)p);
        }

        static public void showCpu([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool flg)
        {

        }

        public class AutoPeriod : IDisposable
        {
            public IntPtr ptr = IntPtr.Zero;

            /// <summary>
            /// Wrap it in a using block so that end runs when the scope exits, even on an
            /// exception.
            /// </summary>
            public AutoPeriod(string name)
            {
                ptr = begin(name, System.Drawing.Color.Red);
            }

            private void destruct()
            {
                end(ptr);
            }

            protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    // ptr is not cleared, so a second Dispose calls end again with the same
                    // pointer.
                    end(ptr);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
