/*
 * Public 104-byte native C++ struct with explicit layout; its one long sits at offset zero.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Explicit, Size = 104)]
	[NativeCppClass]
	[UnsafeValueType]
	public struct InternalCommand
	{
		[FieldOffset(0)]
		private long _data;
	}
}
