/*
 * An opaque 832-byte value type: the layout size, not the single long field, fixes its length.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace brimeTix
{
    [StructLayout(LayoutKind.Sequential, Size = 832)]
    [NativeCppClass()]
    [UnsafeValueType()]
    struct StoreParameterCommand
    {
        long storage;
    };
}
