/*
 * Lets native code drive a managed Task through static entry points. Each entry point takes a
 * pointer made from a GCHandle, turns it back into the Task and calls the matching instance
 * method. These are initialize, finalize, update and the frame hooks that receive the step's
 * delta. obj holds the native subTask pointer.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace SharpZalvabexBase
{
#pragma warning disable CS0169
    internal partial class Task  //管理外の参照に基づく管理オブジェクト
    {
        public unsafe subTask* obj;
        public GCHandle handle;

		public static unsafe void onInitialize(void* managed) {
			// Unlike Job.InvokeFromNative, none of these entry points catch exceptions. A throw
			// from a hook, or a stale handle, propagates to the caller.
			var target = GCHandle.FromIntPtr(new IntPtr(managed));
			var item = (Task)target.Target;
			item.initialize();
		}
		public static unsafe void onFinalize(void* managed)
		{
			var target = GCHandle.FromIntPtr(new IntPtr(managed));
			var item = ((Task)target.Target);
			item.finalize();
		}

		/// <summary>
		/// The three delta hooks are empty by default, so a subclass overrides only the stages it
		/// needs.
		/// </summary>
		public virtual void startFixedUpdate(float delta) { }
		public static unsafe void onStartFixedUpdate(void* manged, float delta)
		{
			var target = GCHandle.FromIntPtr(new IntPtr(manged));
			var item = (Task)target.Target;
			item.startFixedUpdate(delta);
		}
		public virtual void afterAnimate(float delta) { }
		public static unsafe void onAfterAnimate(void* manged, float delta)
		{
			var target = GCHandle.FromIntPtr(new IntPtr(manged));
			var item = ((Task)target.Target);
			item.afterAnimate(delta);
		}
        public virtual void afterSimulate(float delta) { }
		public static unsafe void onAfterSimulate(void* manged, float delta)
		{
			var target = GCHandle.FromIntPtr(new IntPtr(manged));
			var item = ((Task)target.Target);
			item.afterSimulate(delta);
		}
		public static unsafe void onUpdate(void* managed, float elapsed) {
            var target = GCHandle.FromIntPtr(new IntPtr(managed));
            var item = ((Task)target.Target);
            item.update(elapsed);
        }
    }
#pragma warning restore
}
