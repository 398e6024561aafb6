// Renderer stand-in: the native halves of Material, MaterialInstance and Plane. Nothing is drawn; a material keeps
// its shader name, textures and cull type, a plane its material, vertices, posture and display.
using System.Collections.Generic;

namespace SharpBrimeTix
{
    public partial class Material
    {
        public string shaderName;
        public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public CULLTYPE cullType;

        public Material(bool isInstance, string shaderName, System.Guid guid)
        {
            this.shaderName = shaderName;
        }

        public void setTexture(string name, Texture texture)
        {
            textures[name] = texture;
        }

        public void setCullType(CULLTYPE cullType)
        {
            this.cullType = cullType;
        }

        public void setShader(string shaderName)
        {
            this.shaderName = shaderName;
        }
    }

    public partial class MaterialInstance
    {
        // The instance's native object is null (nothing is allocated), so it has no base material.
        public Material getBaseMaterial() => null;
    }

    public partial class Plane
    {
        public Material material;
        public VertexPositionTextureColor[] vertices;
        public SharpZalvabexMath.Matrix4 posture = SharpZalvabexMath.Matrix4.identity();
        public uint displayID;

        public Plane(Material material)
        {
            this.material = material;
        }

        public void setVertices(VertexPositionTextureColor[] vertices)
        {
            this.vertices = vertices;
        }

        public void setPosture(SharpZalvabexMath.Matrix4 posture)
        {
            this.posture = posture;
        }

        public void setDisplayID(uint displayID)
        {
            this.displayID = displayID;
        }
    }
}
