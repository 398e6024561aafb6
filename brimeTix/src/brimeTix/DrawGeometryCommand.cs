/*
 * An opaque 288-byte value type: the layout size, not the single long field, fixes its length.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace brimeTix
{
    [StructLayout(LayoutKind.Sequential, Size = 288)]
    [NativeCppClass()]
    [UnsafeValueType()]
    struct DrawGeometryCommand
    {
        long storage;
    };
}
