/*
 * Wraps a native shader pointer, left null by the constructor, and names the draw passes; Release
 * does nothing.
 */
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class Shader
    {
        public unsafe brimeTix.Shader* obj;
        public enum DrawPass
        {
            Opaque,
            Decal,
            Unlit,
            Skybox,
            Translucent,
            Other,
            /// <summary>
            /// Last member, equal to the number of passes before it (6).
            /// </summary>
            Count,
        }
        public unsafe Shader()
        {
            obj = (brimeTix.Shader*)0;
        }
        public void Release()
        {
        }
    }
}
