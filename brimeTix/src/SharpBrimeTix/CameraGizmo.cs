/*
 * Holds a native camera gizmo pointer; explicit Dispose runs DisposeNative and then suppresses
 * finalization, while Dispose(false) releases nothing.
 */
using System;
using static SharpBrimeTix.CameraGizmo;

namespace SharpBrimeTix
{
    unsafe partial class CameraGizmo : IDisposable
    {
        private brimeTix.CameraGizmo* obj = null;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
