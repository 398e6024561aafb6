/*
 * Mirrors a 16-byte native C++ struct; only its first four bytes are named, as an int.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct INSTANCINGINFO
	{
		private int _data;
	}
}
