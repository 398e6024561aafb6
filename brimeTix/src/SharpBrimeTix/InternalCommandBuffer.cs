/*
 * Records draw commands into a native draw command buffer taken from the graphics system. A caller
 * runs begin, then any of bindFramebuffer, viewport, drawScreen or copyFramebuffer, then close,
 * which hands the buffer pointer out in a handle. Each recording method checks _obj and does
 * nothing before begin or after close.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    class InternalCommandBuffer
    {
        Matrix4 _proj;
        Matrix4 _view;
        bool owned;
        public unsafe brimeTix.GameViewDrawCommandBuffer* _obj;
        public unsafe InternalCommandBuffer()
        {
            owned = false;
            _obj = (brimeTix.GameViewDrawCommandBuffer*)0;
        }
        /// <summary>
        /// Fetches a buffer only when none is held, so calling begin twice keeps the first buffer.
        /// </summary>
        public unsafe void begin()
        {
            if (_obj == null) {
                _obj = Module1.zalvabexGraphicsGetBeginDrawCommandBuffer_p_zalvabexGraphics_GraphicsSystem_b(Module1.zalvabexGraphicsGetGraphicsSystem_p_v());
                owned = true;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Moves the pointer into the handle and clears _obj, so this object stops writing to that
        /// buffer and a later begin fetches a fresh one; returns null if begin was never called.
        /// </summary>
        public unsafe InternalCommandBufferHandle close()
        {
            if (owned)
            {
                InternalCommandBufferHandle handle = new InternalCommandBufferHandle();
                handle._obj = _obj;
                _obj = (brimeTix.GameViewDrawCommandBuffer*)0;
                return handle;
            }
            else return null;
        }
        /// <summary>
        /// A null fb records an unbind instead of a bind.
        /// </summary>
        public unsafe void bindFramebuffer(Framebuffer fb)
        {
            brimeTix.GameViewDrawCommandBuffer* ptr = _obj;
            if (ptr != null) {
                if (fb != null) {
                    Module1.brimeTix_GameViewDrawCommandBuffer_bindFramebuffer_v_p_brimeTix_Framebuffer(ptr, fb._obj);
                } else {
                    Module1.brimeTix_GameViewDrawCommandBuffer_unbindFramebuffer_v(ptr);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe void viewport(UInt16 x, UInt16 y, UInt16 w, UInt16 h)
        {
            brimeTix.GameViewDrawCommandBuffer* ptr = _obj;
            if (ptr != null)
            {
                Module1.brimeTix_GameViewDrawCommandBuffer_drawCommand_viewPort_v_p_brimeTix_GameViewDrawCommandBuffer_t_u_t_u_t_u_t(ptr, x, y, w, h);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Only stores the matrices in fields; no command is recorded.
        /// </summary>
        public void setMatrix(Matrix4 proj, Matrix4 view)
        {
            _proj = proj;
            _view = view;
        }
        /// <summary>
        /// mtl is read without a null check, so it must not be null once a buffer is open; the
        /// default shader pass is always used.
        /// </summary>
        public unsafe void drawScreen(Material mtl)
        {
            brimeTix.GameViewDrawCommandBuffer* ptr = _obj;
            if (ptr != null)
            {
                Module1.brimeTix_GameViewDrawCommandBuffer_drawCommand_screen_v_p_brimeTix_GameViewDrawCommandBuffer_p_brimeTix_Material_e(ptr, mtl.obj, brimeTix.ShaderPass.PASS_DEFAULT);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// tex is read without a null check, so it must not be null once a buffer is open.
        /// </summary>
        public unsafe void copyFramebuffer(Texture tex, int x, int y, int w, int h)
        {
            brimeTix.GameViewDrawCommandBuffer* ptr = _obj;
            if (ptr != null)
            {
                Module1.brimeTix_GameViewDrawCommandBuffer_framebuffer_p_brimeTix_GameViewDrawCommandBuffer_p_brimeTix_Texture_i_i_i_i(ptr, tex.obj, x, y, w, h);
                GC.KeepAlive(this);
            }
        }
    }
}
