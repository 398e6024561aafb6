/*
 * Wraps a reference-counted native framebuffer: construction adds a reference, Dispose releases it
 * once and clears the pointer, and temporary framebuffers go through the native temporary release
 * before the wrapper is disposed.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpBrimeTix
{

	public partial class Framebuffer : IDisposable
	{
		public unsafe brimeTix.Framebuffer* _obj;

		public unsafe Framebuffer(brimeTix.Framebuffer* fb)
		{
			_obj = null;
			_obj = fb;
			brimeTix.ReferenceCounter.addRef((brimeTix.GfxObject*)(void*)fb);
			GC.KeepAlive(this);
		}

		private unsafe void __Dispose()
		{
			brimeTix.Framebuffer* ptr = _obj;
			if (ptr != null)
			{
				brimeTix.ReferenceCounter.release((brimeTix.GfxObject*)(void*)ptr);
			}
			// Clearing the pointer makes a second Dispose a no-op, so the reference drops at most
			// once.
			_obj = null;
			GC.KeepAlive(this);
		}

		public unsafe static void releaseTemporaryFramebuffer(Framebuffer fb)
		{
			if (fb != null)
			{
				// This runs while _obj is still set; Dispose then drops the wrapper's own
				// reference.
				brimeTix.Framebuffer.releaseTemporaryFramebuffer(fb._obj);
				fb.Dispose();
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// With disposing false nothing is released here.
			if (disposing)
			{
				__Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
