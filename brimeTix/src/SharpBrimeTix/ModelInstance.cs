/*
 * Holds a native model instance pointer, its model data and bounding extents, forwards the
 * two-argument playMotion to the three-argument overload with false, and destroys the native
 * instance on Dispose.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class ModelInstance : IDisposable
    {
        public unsafe brimeTix.ModelInstance* NativeInstance;
        public ModelData Model;
        /// <summary>
        /// Bounds kept as separate min and max components per axis.
        /// </summary>
        public float minX, minY, minZ, maxX, maxY, maxZ;
        public unsafe brimeTix.ModelInstance* getNativeModelInstance()
        {
            return NativeInstance;
        }

        public void playMotion(string name, float blendTime)
        {
            playMotion(name, blendTime, false);
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            // Nulling the pointer makes repeated Dispose calls do nothing.
            if (disposing && NativeInstance != null)
            {
                Module1.brimeTix_ModelInstance_dtor_v(NativeInstance);
                NativeInstance = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
