// Renderer stand-in: the native halves of the partial wrapper classes. With no native objects they release nothing.
namespace SharpBrimeTix
{
    partial class CameraGizmo
    {
        private void DisposeNative()
        {
        }
    }

    partial class GeomCluster
    {
        private void __Dispose()
        {
        }
    }

    partial class LocalLight
    {
        private void __Dispose()
        {
        }
    }

    partial class Plane
    {
        private void DisposeNative()
        {
        }
    }

    partial class MaterialInstance
    {
        private void DisposeNative()
        {
        }
    }

    partial class ModelData
    {
        private void DisposeNative()
        {
        }

        public bool isVrm()
        {
            return false;
        }
    }

    partial class ModelInstance
    {
        public void playMotion(string name, float blendTime, bool loop)
        {
        }
    }

    partial class ParticleInstance
    {
        private void ctorCore(string path, uint displayID, bool useEfkTransformSetting)
        {
            useEfkTransform = useEfkTransformSetting;
        }
    }

    partial class Framebuffer
    {
        public Framebuffer()
        {
        }
    }

    unsafe partial class RenderTexture
    {
        private static brimeTix.Texture* getTextureV(brimeTix.RenderTexture* p) => null;

        private static brimeTix.Framebuffer* getFramebufferV(brimeTix.RenderTexture* p) => null;

        private void DestroyNative()
        {
        }

        partial class Renderer
        {
            private void DestroyNative()
            {
            }
        }
    }
}
