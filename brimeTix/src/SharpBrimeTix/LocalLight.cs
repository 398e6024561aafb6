/*
 * Wraps a native local light pointer; Dispose calls Dispose(true), which runs __Dispose, then
 * suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpBrimeTix
{

	public partial class LocalLight : IDisposable
	{
		public unsafe brimeTix.LocalLight* obj;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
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
