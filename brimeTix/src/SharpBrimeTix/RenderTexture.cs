/*
 * Wraps a native render texture pointer held in obj, handing out managed Texture and Framebuffer
 * wrappers for it and releasing the native side on Dispose. The nested Renderer holds a native
 * renderer pointer the same way and leaves createCommand to subclasses.
 */
using zalvabex;
using System;
using System.Runtime.InteropServices;
using static zalvabex.SmartString;

namespace SharpBrimeTix
{
	public unsafe partial class RenderTexture : IDisposable
	{
		public brimeTix.RenderTexture *obj;

		public Texture getTexture()
		{
            brimeTix.RenderTexture* p1 = obj;
            Texture ret;
            // A null obj yields null instead of a wrapper.
            if (p1 != null) {
                ret = new Texture(getTextureV(p1));
            } else {
                ret = null;
            };
            // Keeps this reachable until the native call that used the pointer has returned.
            GC.KeepAlive(this);
            return ret;
        }

        public Framebuffer getFramebuffer()
        {
            brimeTix.RenderTexture* p1 = obj;
            if (p1 != null)
            {
                // A native framebuffer that is null also yields null.
                if (getFramebufferV(p1) != null) {
                    Framebuffer fb = new Framebuffer();
                    fb._obj = getFramebufferV(obj);
                   
                    GC.KeepAlive(this);
                    return fb;
                };
            }
            GC.KeepAlive(this);
            return null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Native teardown runs only on an explicit Dispose, never when disposing is false.
			if (disposing)
			{
				DestroyNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public abstract partial class Renderer : IDisposable
		{
			public nativeRenderTextureRenderer *obj;

			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				if (disposing)
				{
					DestroyNative();
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			public abstract InternalCommandList createCommand ();
		}
	}
}
