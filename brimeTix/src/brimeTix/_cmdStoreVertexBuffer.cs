/*
 * Mirrors a 48-byte native C++ struct; only the first eight bytes have a managed name.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 48)]
	[NativeCppClass]
	internal struct _cmdStoreVertexBuffer
	{
		private long _data;
	}
}
