/*
 * An opaque 648-byte value type: the layout size, not the single long field, fixes its length.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace brimeTix
{
    [StructLayout(LayoutKind.Sequential, Size = 648)]
    [NativeCppClass()]
    [UnsafeValueType()]
    struct DrawVerticesCommand
    {
        long storage;
    };
}
