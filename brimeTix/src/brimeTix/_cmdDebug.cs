/*
 * Mirrors a 104-byte native C++ struct; only its first eight bytes have a managed field name.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 104)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct _cmdDebug
	{
		private long _data;
	}
}
