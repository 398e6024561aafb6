/*
 * An opaque 40-byte value type whose declared layout size exceeds its long field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace brimeTix
{
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass()]
    struct CopyFramebufferCommand
    {
        long storage;
    };
}
