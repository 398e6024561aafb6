/*
 * Pairs a native geometry pointer with a submesh index; only an explicit Dispose runs __Dispose,
 * then finalization is suppressed.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpBrimeTix
{

	public partial class GeomCluster : IDisposable
	{
		public unsafe brimeTix.geomInfo* mesh;

		public int submesIndex;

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
