/*
 * Managed wrapper around a native font pointer that forwards leading-offset changes to it.
 */
using System;
using SharpZalvabexMath;

namespace SharpBrimeTix
{
	public partial class Font
	{
		public unsafe brimeTix.Font* obj;

		private unsafe zalvabexIO.StreamBase* m_stream;

		private uint m_fileSize;

		private unsafe byte* m_buffer;

		public unsafe Font()
		{
			obj = null;
		}

		public unsafe void setLeadingOffset(float pos, float line)
		{
			// With no native font attached the call does nothing; KeepAlive holds the wrapper
			// until the native call returns.
			brimeTix.Font* ptr = obj;
			if (ptr != null)
			{
				brimeTix.Font.setLeadingOffset(ptr, pos, line);
			}
			GC.KeepAlive(this);
		}
	}
}
