/*
 * Primitive subtype with the standard dispose pattern: Dispose calls Dispose(true), which runs
 * __Dispose, then suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpBrimeTix
{

	internal partial class Grid : Primitive, IDisposable
	{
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
