/*
 * Mirrors a 56-byte native C++ struct; the Size setting reserves the full width past its one long.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 56)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct _cmdBindState
	{
		private long _data;
	}
}
