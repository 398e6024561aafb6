/*
 * Wraps a native geometry instance built from a cluster's mesh and a material, lets callers
 * invalidate its boundary, and destroys it on Dispose. The constructor leaves obj null when either
 * argument is null or native allocation fails, and boundaryInvalidate then does nothing, so a null
 * obj is the wrapper's empty state.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class GeometryInstance : IDisposable
    {
        public unsafe brimeTix.GeometryInstance* obj;
        bool ownptr;
        /// <summary>
        /// obj becomes non-null only when both arguments are non-null and the native allocator
        /// returns memory; ownptr is set to true as soon as both arguments pass the check.
        /// </summary>
        public unsafe GeometryInstance(GeomCluster gc, MaterialInstance m)
        {
            obj = (brimeTix.GeometryInstance*)0;
            ownptr = false;
            if (gc != null && m != null)
            {
                ownptr = true;
                brimeTix.GeometryInstance* ptr = (brimeTix.GeometryInstance*)Module1.brimeTix_GeometryInstance_malloc_v();
                obj = ptr != null ? Module1.brimeTix_GeometryInstance_ctor_p_brimeTix_GeomCluster_brimeTix_Material(ptr, gc.mesh, 0, null, m.obj) : (brimeTix.GeometryInstance*)null;
            }
            GC.KeepAlive(this);
        }
        public unsafe void boundaryInvalidate()
        {
            brimeTix.GeometryInstance* ptr = obj;
            if (ptr != null) Module1.brimeTix_GeometryInstance_boundaryInvalidate_v(ptr);
            GC.KeepAlive(this);
        }
        protected virtual unsafe void Dispose(bool disposing)
        {
            // Clearing obj after the destructor makes a second Dispose do nothing.
            if (disposing && obj != null)
            {
                Module1.brimeTix_GeometryInstance_dtor_v(obj);
                obj = (brimeTix.GeometryInstance*)null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
