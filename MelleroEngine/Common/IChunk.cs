/*
 * Contract for objects saved to and loaded from binary streams.
 */
using System.IO;

namespace Mellero.Common
{
    public interface IChunk
    {
        void save(BinaryWriter writer);
        void load(BinaryReader reader);
    }
}
