// Renderer stand-in: a plane that faces the camera (a billboard), showing named motions cut from
// textures. It draws nothing; it keeps its motions and the one playing, its textures, colour,
// scale, flags and display, and the physics object that carries its colliders.
using System;
using System.Collections.Generic;
using SharpZalvabexMath;

namespace SharpBrimeTix
{
    public enum BLENDTYPE
    {
    }

    public class BillboardChar : IDisposable
    {
        // A motion: the texture it is cut from (slice, divX by divY cells) and how it plays.
        public class Motion
        {
            public Guid texture;
            public uint slice, divX, divY, speed, type;
            public float angle, offset;
        }

        public readonly Dictionary<string, Motion> motions = new Dictionary<string, Motion>();
        public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly SharpZalvabexPhysics.PhysicsObject physicsObject = new SharpZalvabexPhysics.PhysicsObject();
        readonly GeometryInstance geometryInstance = new GeometryInstance(null, null);
        readonly MaterialInstance materialInstance;

        public uint resolution, billboardMode, displayID;
        public ushort pickupID;
        public string shaderName, playing;
        public int loopCount, cellX, cellY, renderingType;
        public bool visible = true, drawHidden, pickupStopped, topViewMode, flipH, flipV;
        public float scaleX = 1, scaleY = 1, opacity = 1;
        public float[] color = { 1, 1, 1, 1 }, overrideColor = { 0, 0, 0, 0 };

        public BillboardChar(uint resolution, string shaderName, Guid assetID)
        {
            this.resolution = resolution;
            this.shaderName = shaderName;
            materialInstance = new MaterialInstance(new Material(false, shaderName, assetID));
        }

        public BillboardChar(uint resolution, bool useAlpha, bool useLighting, Guid assetID)
            : this(resolution, useLighting ? "2dchar_lit" : "2dchar", assetID)
        {
        }

        public void addMotion(Guid texture, string name, uint slice, uint divX, uint divY, uint speed, uint type, float angle, float offset)
        {
            motions[name] = new Motion { texture = texture, slice = slice, divX = divX, divY = divY, speed = speed, type = type, angle = angle, offset = offset };
        }

        // Starts the motion over unless it is already playing (or force is set).
        public void play(string name, bool force = false)
        {
            if (playing == name && !force)
                return;
            playing = name;
            loopCount = 0;
        }

        public int getLoopCount() => loopCount;

        public int getDivY() => playing != null && motions.TryGetValue(playing, out var m) ? (int)m.divY : 1;

        // The size in world units of the texture set on it, resolution pixels to a unit.
        public void getSize(ref Vector2 size)
        {
            foreach (var t in textures.Values)
            {
                size = new Vector2(t.getWidth() * scaleX / resolution, t.getHeight() * scaleY / resolution);
                return;
            }
            size = new Vector2(0, 0);
        }

        public void setTexture(Texture texture, string name) => textures[name] = texture;
        public void removeTexture(string name) => textures.Remove(name);
        public SharpZalvabexPhysics.PhysicsObject getPhysicsObject() => physicsObject;
        public GeometryInstance getGeometryInstance() => geometryInstance;
        public MaterialInstance getMaterialInstance() => materialInstance;
        public void setResolution(uint resolution) => this.resolution = resolution;
        public void setBillboardMode(uint mode) => billboardMode = mode;
        public void setDisplayID(uint id) => displayID = id;
        public void setPickupID(ushort id) => pickupID = id;
        public void setVisibility(bool visible) => this.visible = visible;
        public void setDrawHidden(bool hidden) => drawHidden = hidden;
        public void stopPickup(bool stop) => pickupStopped = stop;
        public void setTopViewMode(bool topView) => topViewMode = topView;
        public void setRenderingType(int type) => renderingType = type;
        public void setOpacityMultiplier(float v) => opacity = v;
        public void setColor(float r, float g, float b, float a) => color = new[] { r, g, b, a };
        public void setOverrideColor(float r, float g, float b, float a) => overrideColor = new[] { r, g, b, a };

        public void setFlip(bool flipH, bool flipV)
        {
            this.flipH = flipH;
            this.flipV = flipV;
        }

        public void setScale(float scaleX, float scaleY)
        {
            this.scaleX = scaleX;
            this.scaleY = scaleY;
        }

        public void setScale(float scale) => setScale(scale, scale);

        // The cell of the playing motion's texture to show.
        public void setXY(int x, int y)
        {
            cellX = x;
            cellY = y;
        }

        public void Dispose()
        {
            physicsObject.Dispose();
            materialInstance.Dispose();
            textures.Clear();
        }
    }
}
