/*
 * Mirrors a 32-byte native C++ struct; the Size setting reserves the full width past its one long.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[NativeCppClass]
	[UnsafeValueType]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct _cmdClearColor
	{
		private long _data;
	}
}
