// Renderer stand-in: the SharpBrimeTix types no first-commit file holds, with only what is called.
namespace SharpBrimeTix
{
    public struct Color
    {
        public float r, g, b, a;
    }

    public class Texture
    {
        public unsafe brimeTix.Texture* obj;

        int width, height, refCount;

        public unsafe Texture(brimeTix.Texture* tex)
        {
            obj = tex;
        }

        public Texture()
        {
        }

        // Keeps the size only: there are no pixels.
        public void create(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int getWidth() => width;
        public int getHeight() => height;

        public void addRef()
        {
            refCount++;
        }

        // Returns the references left.
        public int removeRef() => --refCount;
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
