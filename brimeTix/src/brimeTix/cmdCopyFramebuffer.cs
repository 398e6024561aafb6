/*
 * Mirrors a 40-byte native C++ struct; only the first eight bytes have a managed name.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 40)]
	[NativeCppClass]
	internal struct cmdCopyFramebuffer
	{
		private long _data;
	}
}
