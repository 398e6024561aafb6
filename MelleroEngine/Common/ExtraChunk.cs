using System;
using System.IO;
using Mellero.Common.Rom;

namespace Mellero.Common
{
    /// <summary>
    /// Data a plugin keeps in the catalog: the bytes an IChunk's save wrote, under the plugin's chunk id.
    /// </summary>
    public class ExtraChunk : RomItem
    {
        public Guid chunkId;
        public byte[] data = new byte[0];

        public ExtraChunk(Guid chunkId)
        {
            this.chunkId = chunkId;
        }

        public void writeChunk(IChunk chunk)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                chunk.save(writer);
                writer.Flush();
                data = ms.ToArray();
            }
        }

        public void readChunk(IChunk chunk)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
                chunk.load(reader);
        }
    }
}
