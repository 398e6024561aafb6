// Renderer stand-in: the SharpBrimeTix types brimeTix itself does not define, with only what is called.
namespace SharpBrimeTix
{
    public enum WRAPTYPE
    {
        CLAMP,
        REPEAT,
        WRAP_MIRROR_REPEAT,
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color Gray => new Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1 };
        public static Color White => new Color(1, 1, 1, 1);
    }

    public class Texture : System.IDisposable
    {
        public unsafe brimeTix.Texture* obj;

        int width, height, refCount;
        WRAPTYPE wrap;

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

        public void create(int width, int height, TEXTUREFFORMAT format, int flags)
        {
            create(width, height);
        }

        public void create(int width, int height, bool mipmap, TEXTUREFFORMAT format)
        {
            create(width, height);
        }

        // Whether pixels may be stored into it, the count of stores made since the last apply, and
        // where the last delayed store went: x, y, width, height and the source's x, y.
        public bool writable;
        public int pendingStores;
        public int[] lastStore;

        public void enableWrite() => writable = true;

        public void storeSubPixel2DDelay(int x, int y, int width, int height, uint[] pixels, TEXTUREFFORMAT format, int srcX, int srcY, int srcStride, int flags)
        {
            pendingStores++;
            lastStore = new[] { x, y, width, height, srcX, srcY };
        }

        public void apply() => pendingStores = 0;

        // The image file's pixels (red in the low byte, alpha in the high one) and its size.
        public static void getColor(string path, ref uint[] pixels, ref int width, ref int height)
        {
            using (var image = new System.Drawing.Bitmap(path))
            {
                width = image.Width;
                height = image.Height;
                pixels = new uint[width * height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    var c = image.GetPixel(i % width, i / width);
                    pixels[i] = (uint)(c.A << 24 | c.B << 16 | c.G << 8 | c.R);
                }
            }
        }

        // Pixels are not kept.
        public void storeSubPixel2D(int x, int y, int width, int height, uint[] pixels, TEXTUREFFORMAT format, int srcX, int srcY, int srcStride, int flags)
        {
        }

        public void setWrap(WRAPTYPE type)
        {
            wrap = type;
        }

        public int getWidth() => width;
        public int getHeight() => height;

        public bool srgb;

        public void setSrgb(bool srgb)
        {
            this.srgb = srgb;
        }

        public void addRef()
        {
            refCount++;
        }

        // Returns the references left.
        public int removeRef() => --refCount;

        // Gives back a reference taken for the caller (as getCaptureColorTexture does).
        public void Dispose()
        {
            removeRef();
        }

        public void Release()
        {
            removeRef();
        }
    }

    public enum TEXTUREFFORMAT
    {
        TEXTUREFORMAT_A8R8G8B8_32,
    }

    // A vertex with position, texture coordinate and colour.
    public struct VertexPositionTextureColor
    {
        public SharpZalvabexMath.Vector3 pos;
        public SharpZalvabexMath.Vector2 tc;
        public Color color;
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
        NONE,
    }
}
