// Renderer stand-in: the vertex layouts the terrain builds its geometry in, and the model exporter
// the editor writes a terrain to (an FBX writer the native side has; it writes no file here).
using System.Collections.Generic;
using SharpZalvabexMath;

namespace SharpBrimeTix
{
    public struct VertexPositionNormalMapTexture2Color
    {
        public Vector3 pos;
        // The cell's place in the map mask texture.
        public Vector2 tc2;
    }

    public struct VertexPositionNormalTexture2Color
    {
        public Vector3 pos;
        public Vector2 tc2;
    }
}

namespace FBXExporter
{
    public static class FBXConv
    {
        public static void Export(List<SharpBrimeTix.VertexPositionNormalTexture2Color> vertices, string fileName, string textureName)
        {
        }
    }
}
