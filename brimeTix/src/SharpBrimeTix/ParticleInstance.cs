/*
 * Wraps a native particle instance created by ctorCore from a path and display ID. Both
 * constructors go through ctorCore, the shorter one passing false for the transform flag. Dispose
 * reaches dtor, which destroys the native object and clears obj; draw does nothing and setScale
 * only stores the value.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class ParticleInstance : IDisposable
    {
        public unsafe brimeTix.ParticleInstance* obj;
        public bool useEfkTransform;
        /// <summary>
        /// Starts at 1, so the instance is unscaled until setScale is called.
        /// </summary>
        private float mScale = 1.0f;
        public ParticleInstance(string path, uint displayID, bool useEfkTransformSetting)
        {
            ctorCore(path, displayID, useEfkTransformSetting);
        }
        public ParticleInstance(string path, uint displayID)
        {
            ctorCore(path, displayID, false);
        }
        /// <summary>
        /// Clears obj after destroying so a second call does nothing.
        /// </summary>
        private unsafe void dtor()
        {
            brimeTix.ParticleInstance* a = obj;
            if (a != null) {
                Module1.ParticleInstance_dtor_v(a);
                obj = (brimeTix.ParticleInstance*)0;
            }
            GC.KeepAlive(this);
        }
        public void draw(Render tgt)
        {
        }
        public void setScale(float s) { mScale = s; }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dtor();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
