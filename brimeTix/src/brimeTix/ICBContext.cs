/*
 * Mirrors a 1224-byte native C++ struct; only its first eight bytes have a managed field name.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 1224)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct ICBContext
	{
		private long _data;
	}
}
