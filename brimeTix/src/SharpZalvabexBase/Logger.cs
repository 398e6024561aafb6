/*
 * Pairs a native logger pointer with a GCHandle. output is a virtual hook that ignores messages
 * unless a subclass overrides it.
 */
using System.Runtime.InteropServices;

namespace SharpZalvabexBase
{
#pragma warning disable CS0169
	public partial class Logger {
		unsafe public nativeLogger* ptr;
		public System.Runtime.InteropServices.GCHandle handle;

		virtual public void output(uint type, string msg) { }
	}
#pragma warning restore
}
