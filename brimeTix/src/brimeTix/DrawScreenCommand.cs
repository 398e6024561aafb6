/*
 * An opaque 616-byte value type: the layout size, not the single long field, fixes its length.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace brimeTix
{
    [StructLayout(LayoutKind.Sequential, Size = 616)]
    [NativeCppClass()]
    [UnsafeValueType()]
    struct DrawScreenCommand
    {
        long storage;
    };
}
