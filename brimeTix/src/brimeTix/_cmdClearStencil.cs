/*
 * Mirrors a 24-byte native C++ struct; the Size setting pads beyond its single long field.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct _cmdClearStencil
	{
		private long _data;
	}
}
