/*
 * Wraps a native model data pointer and forwards queries and edits to engine functions. Most
 * methods copy obj into a local, call the engine only when it is non-null, fall back to a fixed
 * result otherwise, and end with GC.KeepAlive so the wrapper stays reachable until the native call
 * returns. Release and disposal are separate paths: ReleaseForToolWithSync acts only when
 * ownsNative is set, and Dispose runs DisposeNative.
 */
using ModelExporter;
using System;
using static SharpBrimeTix.MaterialInstance;
using static SharpBrimeTix.Material;
using static SharpZalvabexMath.Vector3;
using static SharpBrimeTix.ModelData;

namespace SharpBrimeTix
{
    public partial class ModelData : IDisposable
    {
        unsafe public brimeTix.ModelData* obj = null;
        public bool ownsNative = false;

        /// <summary>
        /// Adopts the pointer without ownership; ownsNative stays false, so ReleaseForToolWithSync
        /// leaves it alone unless ownsNative is set afterwards.
        /// </summary>
        unsafe public ModelData(brimeTix.ModelData* o)
        {
            ownsNative = false;
            obj = o;
        }

        unsafe public void ReleaseForToolWithSync()
        {
            // When owned, releases the pointer as a GfxObject, clears obj so later calls take
            // their null fallbacks, and signals task completion even if obj was already null.
            if (ownsNative)
            {
                brimeTix.ModelData* ptr = obj;
                if (ptr != null)
                {
                    OnBeGCollectedEvent.GfxObjectReleaseForTool((brimeTix.GfxObject*)ptr);
                }

                obj = null;
                OnBeGCollectedEvent.LynxDispatchTaskDone();
            }

            GC.KeepAlive(this);

            return;
        }

        unsafe public bool evalMaterialCount()
        {
            // Without a native object the result defaults to true.
            bool result;
            brimeTix.ModelData* ptr = obj;
            if (ptr != null)
            {
                result = OnBeGCollectedEvent.ModelDataEvalMaterialCount(ptr);
            }
            else
                result = true;
            GC.KeepAlive(this);

            return result;
        }

        unsafe public void validateVertexDesc()
        {
            brimeTix.ModelData* ptr = obj;
            if (ptr != null)
            {
                OnBeGCollectedEvent.ModelDataValidateVertexDesc(ptr);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public void clearMaterialGUID()
        {
            brimeTix.ModelData* ptr = obj;
            if (ptr != null)
            {
                OnBeGCollectedEvent.ModelDataClearMaterialGUID(ptr);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public void setSkinnedBoundSphereRadiusScale(float v)
        {
            brimeTix.ModelData* ptr = obj;
            if (ptr != null)
            {
                OnBeGCollectedEvent.ModelDataSetSkinnedBoundSphereRadiusScale(ptr, v);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public float getSkinnedBoundSphereRadiusScale()
        {
            // Without a native object the scale reads as 1.0, and setting it is skipped.
            float result;
            brimeTix.ModelData* ptr = obj;
            if (ptr != null)
            {
                result = OnBeGCollectedEvent.ModelDataGetSkinnedBoundSphereRadiusScale(ptr);
            }
            else
                result = 1.0F;
            GC.KeepAlive(this);

            return result;
        }

        unsafe public ModelExporter.ModelDataWrap GetModelData()
        {
            ModelExporter.ModelDataWrap wrap = new ModelExporter.ModelDataWrap();
            // obj is handed over as a raw address as it stands, so a null pointer becomes a zero
            // address in the wrap.
            nint x = new IntPtr(obj);
            wrap.SetModel(x);
            return wrap;
        }

        unsafe public int vrmGetTextureNum()
        {
            // Only models that isVrm reports as VRM query the engine; all others report 0
            // textures.
            if (isVrm() == true)
            {
                int result = OnBeGCollectedEvent.ModelDataVrmGetTextureNum(obj);
                GC.KeepAlive(this);
                return result;
            }

            GC.KeepAlive(this);
            
            return 0;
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

        /// <summary>
        /// None is -1, below the zero-based kinds Bone, BlendShape and Texture.
        /// </summary>
        public enum VrmLookAtType
        {
            None = -1,
            Bone = 0,
            BlendShape = 1,
            Texture = 2,
        };
    }
}
