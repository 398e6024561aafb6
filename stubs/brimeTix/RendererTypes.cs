// Renderer stand-in: the SharpBrimeTix types no first-commit file holds, with only what 001 uses.
namespace SharpBrimeTix
{
    public struct Color
    {
        public float r, g, b, a;
    }

    public class Texture
    {
        public unsafe brimeTix.Texture* obj;

        public unsafe Texture(brimeTix.Texture* tex)
        {
            obj = tex;
        }
    }

    public class Primitive
    {
        protected void __Dispose()
        {
        }
    }

    public class InternalCommandList
    {
    }

    public struct nativeRenderTextureRenderer
    {
    }

    public enum BlendFactor
    {
        Zero,
        One,
        SrcAlpha,
        OneMinusSrcAlpha,
    }

    public enum EquationType
    {
        Add,
    }

    public enum FUNCTYPE
    {
        kLEQUAL,
        kALWAYS,
    }

    public enum STENCILOP
    {
        kKEEP,
    }

    public enum CULLTYPE
    {
    }
}
