// Renderer stand-in: the native records the wrappers point at. They hold nothing; no native object is ever made.
namespace brimeTix
{
    public struct CameraGizmo { }
    public struct Framebuffer
    {
        public static unsafe void releaseTemporaryFramebuffer(Framebuffer* fb) { }
    }
    public struct Font
    {
        public static unsafe void setLeadingOffset(Font* font, float pos, float line) { }
    }
    public struct GameViewDrawCommandBuffer { }
    public struct GeometryInstance { }
    public struct GfxObject { }
    public struct LocalLight { }
    public struct Material { }
    public struct MaterialInstance { }
    public struct ModelData { }
    public struct ModelInstance { }
    public struct ParticleInstance { }
    public struct RenderTexture { }
    public struct Shader { }
    public struct SpriteBatch { }
    public struct Texture { }
    public struct geomInfo { }
    public struct mtlInfo { }

    public static class ReferenceCounter
    {
        public static unsafe void addRef(GfxObject* obj) { }
        public static unsafe void release(GfxObject* obj) { }
    }

    public enum ShaderPass
    {
        PASS_DEFAULT,
    }

    public enum BASEDRAWPASSTYPE
    {
        BASEDRAWPASS_TRANSLUCENT,
        BASEDRAWPASS_SKYBOX,
    }
}

namespace zalvabex
{
    public struct SmartString { }
}

namespace zalvabexBase
{
    public struct Locale
    {
        public enum LANGUAGEID
        {
            LANGUAGEID_JA,
            LANGUAGEID_EN,
        }
    }
}

namespace zalvabexIO
{
    public struct Controller { }
    public struct StreamBase { }
}

namespace ModelExporter
{
    public class ModelDataWrap
    {
        public void SetModel(System.IntPtr model) { }
    }
}
