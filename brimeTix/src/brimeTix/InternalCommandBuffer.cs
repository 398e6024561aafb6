/*
 * Public 184-byte native C++ struct; the Size setting reserves the full width beyond its single
 * long.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 184)]
	[UnsafeValueType]
	[NativeCppClass]
	public struct InternalCommandBuffer
	{
		private long _data;
	}
}
