using System;
using System.IO;

namespace Mellero.Common
{
    public static class BinaryReaderWrapper
    {
        // The folder of the running program, ending with a separator when withSeparator is set.
        public static string getExecDir(bool withSeparator)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return withSeparator ? dir + Path.DirectorySeparatorChar : dir;
        }
    }
}
