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

        public uint displayID;

        public void setDisplayID(uint id) => displayID = id;
    }

    // What a terrain block or a billboard is drawn with: its view, pick id and command makers.
    partial class GeometryInstance
    {
        public uint displayID, pickupID;
        public bool vao;
        public readonly System.Collections.Generic.List<System.IntPtr> live2DCommandBufferMakers = new System.Collections.Generic.List<System.IntPtr>();

        public void setDisplayID(uint id) => displayID = id;
        public void setPickupID(uint id) => pickupID = id;
        public void useVAO(bool use) => vao = use;
        public void addLive2DCommandBufferMaker(System.IntPtr maker) => live2DCommandBufferMakers.Add(maker);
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

        public bool loaded;

        public void load() => loaded = true;
        public void unload() => loaded = false;

        // The motions in the model file by name, with their length in frames: no file is read, so none.
        public System.Collections.Generic.Dictionary<string, int> getMotion()
        {
            return new System.Collections.Generic.Dictionary<string, int>();
        }
    }

    partial class ModelInstance
    {
        public void playMotion(string name, float blendTime, bool loop)
        {
        }

        public float[] lodThresholds = new float[0];

        public void setLODThreshold(float[] thresholds) => lodThresholds = thresholds;

        public uint displayID;

        // motionModel lends its motions; guid names the instance.
        public ModelInstance(ModelData model, ModelData motionModel = null, System.Guid guid = default(System.Guid))
        {
            Model = model;
        }

        public void setDisplayID(uint id) => displayID = id;

        // The colliders the model carries; shown or not, its opacity, its building lights on or off.
        readonly SharpZalvabexPhysics.PhysicsObject physicsObject = new SharpZalvabexPhysics.PhysicsObject();
        public bool visible = true, buildingLight;
        public float opacity = 1;

        public SharpZalvabexPhysics.PhysicsObject getPhysicsObject() => physicsObject;
        public void setVisibility(bool visible) => this.visible = visible;
        public void setOpacityMultiplier(float v) => opacity = v;
        public void buildingLightOn(bool on) => buildingLight = on;
    }

    partial class ParticleInstance
    {
        private void ctorCore(string path, uint displayID, bool useEfkTransformSetting)
        {
            useEfkTransform = useEfkTransformSetting;
            this.displayID = displayID;
        }

        // Where it plays and in which view; nothing is drawn.
        public uint displayID, pickupID;
        public SharpZalvabexMath.Matrix4 posture = SharpZalvabexMath.Matrix4.identity();
        public bool playing;

        public void setDisplayID(uint id) => displayID = id;
        public void setPickupID(uint id) => pickupID = id;
        public void setPosture(SharpZalvabexMath.Matrix4 m) => posture = m;

        readonly SharpZalvabexPhysics.PhysicsObject physicsObject = new SharpZalvabexPhysics.PhysicsObject();
        public bool visible = true, paused;

        public SharpZalvabexPhysics.PhysicsObject getPhysicsObject() => physicsObject;
        public void setVisibility(bool visible) => this.visible = visible;
        public void pause(bool pause) => paused = pause;

        public void start(SharpZalvabexMath.Matrix4 m, float prewarm)
        {
            posture = m;
            playing = true;
        }

        public void Release()
        {
            playing = false;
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
