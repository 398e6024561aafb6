using System;

namespace ObvoNix
{
    public static class ExIntPtr
    {
        /// <summary>
        /// ToInt32 without the overflow check of a 64-bit process: the low 32 bits are kept.
        /// </summary>
        public static int SafeToInt32(this IntPtr value)
        {
            return unchecked((int)value.ToInt64());
        }
    }
}
