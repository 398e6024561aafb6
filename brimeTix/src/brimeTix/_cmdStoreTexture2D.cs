/*
 * Mirrors a 64-byte native C++ struct; the Size setting pads beyond its single long field.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[NativeCppClass]
	internal struct _cmdStoreTexture2D
	{
		private long _data;
	}
}
