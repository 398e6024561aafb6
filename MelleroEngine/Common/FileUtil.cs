/*
 * Checks through File.Exists whether a file is at a path.
 */
using System.IO;

namespace Mellero.Common
{
    public static class FileUtil
    {
        public static bool Exists(string path)
        {
            // A path naming a folder gives false.
            return File.Exists(path);
        }
    }
}
