/*
 * Lets native code run managed work. InvokeFromNative turns the pointer back into a GCHandle,
 * recovers the Job and calls its virtual Run. Any exception Run throws goes to ManagedCrash.report
 * and does not propagate. Dispose follows the standard disposable pattern.
 */
using System;

namespace SharpZalvabexBase
{
    internal partial class Job : IDisposable
    {
#pragma warning disable CS0649
        private unsafe nativeJob* native;
#pragma warning restore CS0649

        virtual public void Run() { }
        public static unsafe void InvokeFromNative(void* ptr)
        {
            // The pointer must come from a GCHandle. A bad pointer or a non-Job target throws
            // here, outside the try, so ManagedCrash does not see it.
            var target = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(ptr));
            var item = (Job)target.Target;
            try
            {
                item.Run();
            }
            catch (Exception exp)
            {
                ManagedCrash.report(exp);
            }
            // ハンドルの開放は呼出し元で
        }

        public unsafe Job()
        {
            native = null;
        }

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                destruct();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the finalizer, if any, from running after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        private void destruct() { }
    }
}
