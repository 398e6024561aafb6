/*
 * Mirrors a 16-byte native C++ value; the Size setting pads past the single named long field.
 */
namespace brimeTix
{
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct GameViewTime
	{
		private long _data;
	}
}
