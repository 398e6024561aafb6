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
        /// Borrowed pointer: ownsNative stays false, so ReleaseForToolWithSync does nothing to it.
        /// </summary>
        unsafe public ModelData(brimeTix.ModelData* o)
        {
            ownsNative = false;
            obj = o;
        }

        unsafe public void ReleaseForToolWithSync()
        {
            // Only an owning wrapper releases the native model and signals the task as done; a
            // borrowed one is left untouched.
            if (ownsNative)
            {
                brimeTix.ModelData* tmp_below18 = obj;
                if (tmp_below18 != null)
                {
                    OnBeGCollectedEvent.GfxObjectReleaseForTool((brimeTix.GfxObject*)tmp_below18);
                }

                // Cleared so a later call cannot release the same object twice.
                obj = null;
                OnBeGCollectedEvent.LynxDispatchTaskDone();
            }

            GC.KeepAlive(this);

            return;
        }

        /// <summary>
        /// With no native model, this returns true rather than reporting a failure.
        /// </summary>
        unsafe public bool evalMaterialCount()
        {
            bool tmp_belowa;
            brimeTix.ModelData* tmp_below2 = obj;
            if (tmp_below2 != null)
            {
                tmp_belowa = OnBeGCollectedEvent.ModelDataEvalMaterialCount(tmp_below2);
            }
            else
                tmp_belowa = true;
            GC.KeepAlive(this);

            return tmp_belowa;
        }

        unsafe public void validateVertexDesc()
        {
            brimeTix.ModelData* tmp_belowd = obj;
            if (tmp_belowd != null)
            {
                OnBeGCollectedEvent.ModelDataValidateVertexDesc(tmp_belowd);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public void clearMaterialGUID()
        {
            brimeTix.ModelData* tmp_belowf = obj;
            if (tmp_belowf != null)
            {
                OnBeGCollectedEvent.ModelDataClearMaterialGUID(tmp_belowf);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public void setSkinnedBoundSphereRadiusScale(float v)
        {
            brimeTix.ModelData* tmp_below11 = obj;
            if (tmp_below11 != null)
            {
                OnBeGCollectedEvent.ModelDataSetSkinnedBoundSphereRadiusScale(tmp_below11, v);
            }
            GC.KeepAlive(this);

            return;
        }

        unsafe public float getSkinnedBoundSphereRadiusScale()
        {
            float tmp_below13;
            brimeTix.ModelData* tmp_below14 = obj;
            if (tmp_below14 != null)
            {
                tmp_below13 = OnBeGCollectedEvent.ModelDataGetSkinnedBoundSphereRadiusScale(tmp_below14);
            }
            else
                tmp_below13 = 1.0F;
            GC.KeepAlive(this);

            return tmp_below13;
        }

        unsafe public ModelExporter.ModelDataWrap GetModelData()
        {
            ModelExporter.ModelDataWrap wrap = new ModelExporter.ModelDataWrap();
            // The raw pointer is passed on as is, even when it is null; the wrap does not take
            // ownership.
            nint x = new IntPtr(obj);
            wrap.SetModel(x);
            return wrap;
        }

        unsafe public int vrmGetTextureNum()
        {
            // Non-VRM models report zero textures without calling into native code.
            if (isVrm() == true)
            {
                int tmp_below1a = OnBeGCollectedEvent.ModelDataVrmGetTextureNum(obj);
                GC.KeepAlive(this);
                return tmp_below1a;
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
        /// None (-1) is below the valid range, which starts at Bone = 0.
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
