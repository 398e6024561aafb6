/*
 * Builds a native material instance for a given material and runs DisposeNative on explicit
 * disposal. The constructor gets memory from the engine, constructs the instance in that memory,
 * and frees the memory again if construction throws.
 */
using System;
using static SharpBrimeTix.MaterialInstance;
using static SharpBrimeTix.Material;
using static SharpZalvabexMath.Vector3;

namespace SharpBrimeTix
{
    public partial class MaterialInstance : IDisposable
    {
        public bool ownptr = false;
        unsafe public brimeTix.MaterialInstance* obj = null;

        unsafe public MaterialInstance(Material mtl)
        {
            ownptr = true;
            obj = null;

            // Memory comes from EngineGetFunc(96); a null result skips construction and leaves obj
            // null, while ownptr is still true.
            brimeTix.MaterialInstance* memory = (brimeTix.MaterialInstance*)OnBeGCollectedEvent.EngineGetFunc(96);
            brimeTix.MaterialInstance* created;
            bool constructed = false;
            try
            {
                if (memory != null)
                {
                    created = OnBeGCollectedEvent.ConstructMaterialInstance(memory, mtl.obj);
                }
                else
                {
                    created = null;
                }
                constructed = true;
            }
            finally
            {
                // constructed stays false only if an exception escaped, for example from a null
                // mtl once memory was obtained, so the memory is freed before the exception
                // propagates.
                if (!constructed)
                {
                    OnBeGCollectedEvent.EngineFreeFunc(memory);
                }
            }

            obj = created;

            GC.KeepAlive(this);
        }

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
