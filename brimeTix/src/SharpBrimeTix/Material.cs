/*
 * Exposes a native material's settings through getter and setter pairs: UV scrolling, UV step
 * animation, emissive blinking, shadows, sort order, cull type, outlines, distance fade and
 * decals. Each instance method reads obj, calls the native function only when it is non-null, and
 * otherwise returns a fixed default or ignores the value, so a disposed wrapper answers with
 * defaults instead of failing. Outline settings also exist as static values that need no instance.
 * Dispose destroys the native material and leaves obj null.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class Material : IDisposable
    {
        /// <summary>
        /// Native material pointer; null means there is no native object, and every instance
        /// accessor checks it before use.
        /// </summary>
        public  unsafe brimeTix.Material* obj;

        /// <summary>
        /// A constant value, not read from the native side.
        /// </summary>
        public unsafe static int getMaterialTextureNumMax() { return 10; }

        /// <summary>
        /// Scroll speed is 0 when there is no native material.
        /// </summary>
        public unsafe float getUScrollSpeed()
        {
            if (obj == null) return 0.0f;
            float r=Module1.brimeTix_Material_getUScrollSpeed_f_p_brimeTix_Material(obj);
            // KeepAlive after the call keeps this wrapper reachable until the native call has
            // returned, so the collector cannot reclaim it while its pointer is in use.
            GC.KeepAlive(this);
            return r;
        }
        public unsafe float getVScrollSpeed()
        {
            if (obj == null) return 0.0f;
            float r=Module1.brimeTix_Material_getVScrollSpeed_f_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        /// <summary>
        /// Setters copy obj into a local, check it and otherwise drop the value silently.
        /// </summary>
        public unsafe void setUScrollSpeed(float v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setUScrollSpeed_v_p_brimeTix_Material_f(a, v);
            GC.KeepAlive(this);
        }
        public unsafe void setVScrollSpeed(float v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setVScrollSpeed_v_p_brimeTix_Material_f(a, v);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Divisions fall back to 1 when obj is null, so code dividing by this value never gets 0
        /// from an empty wrapper.
        /// </summary>
        public unsafe uint getUDiv()
        {
            if (obj == null) return 1;
            uint r=Module1.brimeTix_Material_getUDiv_u_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe uint getVDiv()
        {
            if (obj == null) return 1;
            uint r=Module1.brimeTix_Material_getVDiv_u_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setUDiv(uint v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setUDiv_v_p_brimeTix_Material_u(a, v);
            GC.KeepAlive(this);
        }
        public unsafe void setVDiv(uint v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setVDiv_v_p_brimeTix_Material_u(a, v);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Interval defaults to 1 when obj is null, matching the division and frame count defaults.
        /// </summary>
        public unsafe float getUVStepInterval()
        {
            if (obj == null) return 1.0f;
            float r=Module1.brimeTix_Material_getUVStepInterval_f_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setUVStepInterval(float v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setUVStepInterval_v_p_brimeTix_Material_f(a, v);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns false when there is no native material.
        /// </summary>
        public unsafe bool getUVStepUseModelUVOrigin()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_getUVStepUseModelUVOrigin_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setUVStepUseModelUVOrigin(bool v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setUVStepUseModelUVOrigin_v_p_brimeTix_Material_b(a, v);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Frame count falls back to 1 with no native material.
        /// </summary>
        public unsafe uint getUVStepFrameCount()
        {
            if (obj == null) return 1;
            uint r=Module1.brimeTix_Material_getUVStepFrameCount_u_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setUVStepFrameCount(uint v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setUVStepFrameCount_v_p_brimeTix_Material_u(a, v);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The three enable methods switch each animation on or off independently; the matching
        /// isEnable getters below report false with no native material.
        /// </summary>
        public unsafe void enableUScrollAnim(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_enableUScrollAnim_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe void enableVScrollAnim(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_enableVScrollAnim_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe void enableUVStepAnim(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_enableUVStepAnim_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }

        public unsafe bool isEnableUScrollAnim()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEnableUScrollAnim_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe bool isEnableVScrollAnim()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEnableVScrollAnim_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe bool isEnableUVStepAnim()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEnableUVStepAnim_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Blink on/off flag; the getter below returns false without a native material.
        /// </summary>
        public unsafe void enableEmissiveBlink(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_enableEmissiveBlink_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe bool isEnableEmissiveBlink()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEnableEmissiveBlink_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setEmissiveBlinkSpeed(float v)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setEmissiveBlinkSpeed_v_p_brimeTix_Material_f(a, v);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Blink speed defaults to 1, unlike the scroll speeds, which default to 0.
        /// </summary>
        public unsafe float getEmissiveBlinkSpeed()
        {
            if (obj == null) return 1.0f;
            float r=Module1.brimeTix_Material_getEmissiveBlinkSpeed_f_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }


        /// <summary>
        /// Forwards the flag to the native material; isEmissiveLinkBuildingLight reads it back and
        /// returns false when obj is null.
        /// </summary>
        public unsafe void enableEmissiveLinkBuildingLight(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_enableEmissiveLinkBuildingLight_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe bool isEmissiveLinkBuildingLight()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEmissiveLinkBuildingLight_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Forwards the flag without consulting isEnableSetCastShadow; callers that need that check
        /// must make it themselves.
        /// </summary>
        public unsafe void setCastShadow(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setCastShadow_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe bool getCastShadow()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_getCastShadow_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Derives the answer from the base draw pass rather than a stored flag: true only for the
        /// translucent or skybox pass, so an opaque material, for example, returns false.
        /// </summary>
        public unsafe bool isEnableSetSortIndex()
        {
            if (obj == null) return false;
            brimeTix.BASEDRAWPASSTYPE t=Module1.brimeTix_Material_getBaseDrawPass_e_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return (t == brimeTix.BASEDRAWPASSTYPE.BASEDRAWPASS_TRANSLUCENT || t == brimeTix.BASEDRAWPASSTYPE.BASEDRAWPASS_SKYBOX);
        }

        /// <summary>
        /// Sort index is 0 when obj is null; setSortIndex forwards any value without checking
        /// isEnableSetSortIndex.
        /// </summary>
        public unsafe int getSortIndex()
        {
            if (obj == null) return 0;
            int r=Module1.brimeTix_Material_getSortIndex_i_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setSortIndex(int val)
        {
            brimeTix.Material* a = obj;
            if (a != null) Module1.brimeTix_Material_setSortIndex_v_p_brimeTix_Material_i(a, val);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native call returns a pointer to the cull type, which is dereferenced to copy the
        /// value out; with no native material the enum's default (zero) value is returned.
        /// </summary>
        public unsafe CULLTYPE getCullType()
        {
            if (obj == null) return default(CULLTYPE);
            CULLTYPE r=*Module1.brimeTix_Material_getCullType_e_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }

        public unsafe void setDrawOutlineEnable(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null)
                Module1.brimeTix_Material_setDrawOutlineEnable_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Calls GC.KeepAlive on both paths and returns false without a native material.
        /// </summary>
        public unsafe bool getDrawOutlineEnable()
        {
            brimeTix.Material* a = obj;
            if (a != null) {
                bool r=Module1.brimeTix_Material_getDrawOutlineEnable_b_p_brimeTix_Material(a);
                GC.KeepAlive(this);
                return r;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Width is passed through unchecked; getOutlineWidth returns 0 when obj is null.
        /// </summary>
        public unsafe void setOutlineWidth(float w)
        {
            brimeTix.Material* a = obj;
            if (a != null)
                Module1.brimeTix_Material_setOutlineWidth_v_p_brimeTix_Material_f(a, w);
            GC.KeepAlive(this);
        }
        public unsafe float getOutlineWidth()
        {
            brimeTix.Material* a = obj;
            if (a != null) {
                float r=Module1.brimeTix_Material_getOutlineWidth_f_p_brimeTix_Material(a);
                GC.KeepAlive(this);
                return r;
            }
            GC.KeepAlive(this);
            return 0.0f;
        }

        /// <summary>
        /// Per-material override flag; the getter below falls back to false.
        /// </summary>
        public unsafe void setOverrideOutlineSetting(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null)
                Module1.brimeTix_Material_setOverrideOutlineSetting_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        public unsafe bool getOverrideOutlineSetting()
        {
            brimeTix.Material* a = obj;
            if (a != null) {
                bool r=Module1.brimeTix_Material_getOverrideOutlineSetting_b_p_brimeTix_Material(a);
                GC.KeepAlive(this);
                return r;
            }
            GC.KeepAlive(this);
            return false;
        }
        public unsafe void setDistanceFadeEnable(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null)
                Module1.brimeTix_Material_setDistanceFadeEnable_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// A conditional expression lets one KeepAlive cover both outcomes; false without a native
        /// material.
        /// </summary>
        public unsafe bool getDistanceFadeEnable()
        {
            bool r=obj != null ? Module1.brimeTix_Material_getDistanceFadeEnable_b_p_brimeTix_Material(obj) : false;
            GC.KeepAlive(this);
            return r;
        }
        public unsafe void setReceiveDecal(bool flg)
        {
            brimeTix.Material* a = obj;
            if (a != null)
                Module1.brimeTix_Material_setReceiveDecal_v_p_brimeTix_Material_b(a, flg);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Same pattern as getDistanceFadeEnable: false when obj is null.
        /// </summary>
        public unsafe bool getReceiveDecal()
        {
            bool r=obj != null ? Module1.brimeTix_Material_getReceiveDecal_b_p_brimeTix_Material(obj) : false;
            GC.KeepAlive(this);
            return r;
        }
        /// <summary>
        /// These four static methods pass no material pointer to the native side, so they touch a
        /// class-wide setting and need no instance or obj check.
        /// </summary>
        public unsafe static bool getCommonDrawOutlineEnable()
        {
            return Module1.brimeTix_Material_getCommonDrawOutlineEnable_b_v();
        }
        public unsafe static void setCommonDrawOutlineEnable(bool flg)
        {
            Module1.brimeTix_Material_setCommonDrawOutlineEnable_v_b(flg);
        }
        public unsafe static float getCommonOutlineWidth()
        {
            return Module1.brimeTix_Material_getCommonOutlineWidth_f_v();
        }
        public unsafe static void setCommonOutlineWidth(float w)
        {
            Module1.brimeTix_Material_setCommonOutlineWidth_v_f(w);
        }
        /// <summary>
        /// Asks the native material directly; false when obj is null.
        /// </summary>
        public unsafe bool isEnableSetCastShadow()
        {
            if (obj == null) return false;
            bool r=Module1.brimeTix_Material_isEnableSetCastShadow_b_p_brimeTix_Material(obj);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Copies obj and clears the field before destroying, so the field never points at a
        /// destroyed material and a repeated Dispose finds null and does nothing; with disposing
        /// false nothing is freed.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                brimeTix.Material* a = obj;
                obj = null;
                if (a != null) Module1.brimeTix_Material_dtor_v(a);
            }
        }
        /// <summary>
        /// Releases the native material and tells the garbage collector no finalization is needed
        /// for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
