using System;
using static XXSharpZalvabexMath.Vector3;
using static XXSharpBrimeTix.Plane;
using static XXSharpBrimeTix.Primitive;

namespace XXSharpBrimeTix
{
    partial class Plane : Primitive, IDisposable
    {
        /// <summary>
        /// Only explicit disposal frees the native side; with no finalizer here, an undisposed
        /// plane keeps its native memory.
        /// </summary>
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
