/*
 * Adds disposal to a Primitive-derived plane: explicit Dispose calls DisposeNative and suppresses
 * finalization, while Dispose(false) releases nothing.
 */
using System;
using static SharpZalvabexMath.Vector3;
using static SharpBrimeTix.Plane;
using static SharpBrimeTix.Primitive;

namespace SharpBrimeTix
{
    public partial class Plane : Primitive, IDisposable
    {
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
