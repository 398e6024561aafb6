using System;
using System.Collections.Generic;
using System.Linq;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common.Resource;
using Mellero.Engine;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The engine half of MapData: the terrain and map objects of the map in play, their
    /// collisions, and what each cell's ground allows (collisions, from the map's chips, heights
    /// and stairs).
    /// </summary>
    public partial class MapData
    {
        const float MAP_OBJECT_SEARCH_TOP = 400;

        public Terrain terrain;
        public List<MapObjectInstance> MapObjects = new List<MapObjectInstance>();
        public MapCollisionsDepotWithBit collisions;
        public SkyDrawer skyDrawer;
        internal EnvironmentEffect envEffect;
        Dictionary<Tuple<Guid, int>, List<int>> getPointsResultCache = new Dictionary<Tuple<Guid, int>, List<int>>();

        /// <summary>
        /// Makes the map ready for play: the walkable grid, the terrain drawn under displayID, and
        /// the map objects' and the terrain's collisions in physics (the objects first, as the
        /// terrain's walkable pass looks for them).
        /// </summary>
        public void setRom(Map map, PhysicsBase physics, uint displayID)
        {
            setRomWithoutGraphics(map);
            this.displayID = displayID;

            foreach (var r in map.getMapObjects())
            {
                var item = Catalog.sInstance?.getItemFromGuid(r.guId);
                var inst = new MapObjectInstance
                {
                    info = r,
                    mo = item as GfxResourceBase,
                    scale = new Vector3(1, 1, 1),
                    calcParentNodeMatrix = angle => Matrix4.translate(r.pos.X, r.pos.Y, r.pos.Z) * Matrix4.rotateY(angle),
                };
                inst.minst = createMapObjectDrawable(inst, map);
                // A sound placed on the map plays where it stands, heard by distance.
                if (item is SoundResource)
                {
                    inst.soundObject = SoundObject.CreateInstance(Catalog.sInstance, r.guId, 0, true);
                    inst.lastPosition = new Vector3(r.pos.X, r.pos.Y, r.pos.Z);
                }
                inst.setDisplayID(displayID);
                inst.registerCollision();
                MapObjects.Add(inst);
            }
            buildCollisionBits(physics);

            terrain = new Terrain(this);
            terrain.setPhysics(physics);
            terrain.setRom(map, displayID, false);
            terrain.init(false);
            terrain.update();
            terrain.registerCollisions();
            skyDrawer = renderSettings != null ? new SkyDrawer(this) : null;
            envEffect = new EnvironmentEffect(this);
        }

        // What a map object shows, placed as the map puts it: a model, particle or 2D character
        // built as an event's graphic is, or a sprite set, Live2D model or movie on a plane.
        static object createMapObjectDrawable(MapObjectInstance inst, Map map)
        {
            var r = inst.info;
            var res = inst.mo?.gfxResourceId.getResource();
            var world = inst.calcParentNodeMatrix((float)(r.rotate.Y / 180.0f * Math.PI)) * Matrix4.scale(r.scale.X, r.scale.Y, r.scale.Z);
            switch (res is NSpriteSet || res is Live2D || res is Movie ? res : EventEngine.loadGraphicImpl(inst.mo, map))
            {
                case NSpriteSet set:
                    var sprite = new MapSprite(inst.pickupID, set, true);
                    foreach (var motion in set.motions)
                        sprite.preloadMotion(motion.name);
                    sprite.setL2W(world, r.rotate.Y);
                    return sprite;
                case Live2D live2D:
                    var l2d = new MapLive2D(inst.pickupID, live2D, true);
                    l2d.setL2W(world, r.rotate.Y);
                    return l2d;
                case Movie movie:
                    var plane = new MapMovie(inst.pickupID, movie);
                    plane.setL2W(world);
                    return plane;
                case ModelInstance model:
                    model.getPhysicsObject().setLocalMatrix(world);
                    CombineMotionResource(model, inst.mo);
                    return model;
                case ParticleInstance particle:
                    particle.start(world, (res as Particle).prewarm);
                    return particle;
                case MapBillboard billboard:
                    billboard.setL2W(world);
                    billboard.play((res as SliceAnimationSet).items.FirstOrDefault()?.name ?? "");
                    return billboard;
            }
            return null;
        }

        /// <summary>
        /// One frame of the map's look, seen from viewPos: the objects' sounds where they stand and
        /// their moving pictures, the chips' pattern animation, the sky and the weather.
        /// </summary>
        public void update(float elapsed, Render scn, Vector3 viewPos, Matrix4 proj)
        {
            foreach (var inst in MapObjects)
            {
                inst.update(elapsed);
                (inst.minst as MapSprite)?.draw(scn, elapsed);
                (inst.minst as MapLive2D)?.draw(scn);
                (inst.minst as MapMovie)?.draw(scn);
                (inst.minst as MapBillboard)?.Draw(scn);
            }
            terrain?.update(elapsed);
            skyDrawer?.setProj(proj);
            skyDrawer?.Draw(scn, viewPos);
            envEffect?.Draw(scn, viewPos);
        }

        partial void destroyEngine()
        {
            foreach (var inst in MapObjects)
            {
                inst.unregisterCollision();
                inst.finalize();
            }
            MapObjects.Clear();
            terrain?.unregisterCollisions();
            terrain?.reset();
            terrain?.destroy();
            terrain = null;
            skyDrawer?.Reset();
            envEffect?.Reset();
            collisions = null;
            getPointsResultCache.Clear();
        }

        // Cells whose ground cannot be walked, stairs, and cells a map object stands on higher than
        // a step (passable only on its top).
        void buildCollisionBits(PhysicsBase physics)
        {
            int maxHeight = 1;
            for (int z = 0; z < mapRom.Height; z++)
                for (int x = 0; x < mapRom.Width; x++)
                    maxHeight = Math.Max(maxHeight, mapRom.getTerrainHeight(x, z) + 1);
            collisions = new MapCollisionsDepotWithBit(mapRom.Width, mapRom.Height, maxHeight);
            for (int z = 0; z < mapRom.Height; z++)
            {
                for (int x = 0; x < mapRom.Width; x++)
                {
                    int h = mapRom.getTerrainHeight(x, z);
                    if (h < 0)
                        continue;
                    if (!(getTerrainInfo(mapRom.getTerrainAttrib(x, z))?.walkable ?? true))
                        collisions.ChangeWalkableTerrain(x, z, h, MapCollisionBit.WalkableTerrain.NotWalkable);
                    float ground = h / (float)mapRom.mapHeightScaleFactor;
                    var hit = new RayCastHit();
                    if (!physics.rayCast(new Vector3(x + 0.5f, MAP_OBJECT_SEARCH_TOP, z + 0.5f), new Vector3(x + 0.5f, ground, z + 0.5f), (ushort)CollisionType.MAP_OBJECT, hit)
                        || hit.position.y - ground <= Catalog.sInstance.getGameSettings(true).maxStepHeight)
                        continue;
                    int top = (int)Math.Ceiling(hit.position.y * mapRom.mapHeightScaleFactor);
                    for (int layer = h; layer <= top; layer++)
                        collisions.ChangeMovableStatus(x, z, layer, MapCollisionBit.MovableStatus.CantMoveOverTheMapObjectCheckedStandble);
                }
            }
            foreach (var stair in mapRom.getStairs())
            {
                int x = (int)stair.pos.X, z = (int)stair.pos.Z, h = mapRom.getTerrainHeight(x, z);
                if (mapRom.InnerOfData(x, z) && h >= 0)
                    collisions.ChangeStairStatus(x, z, h, MapCollisionBit.StairStatus.Stair);
            }
        }

        /// <summary>
        /// Whether a character on cell (fromX, fromZ) can step onto cell (x, z): the cell is on the
        /// map (or the map lets one walk outside), its ground can be walked and passed, and it is
        /// no more than the game's step height above or below, unless either cell is a stair.
        /// </summary>
        public bool canWalk(int fromX, int fromZ, int x, int z)
        {
            if (!mapRom.InnerOfData(x, z))
                return mapRom.allowWalkOuter;
            int h = mapRom.getTerrainHeight(x, z), fromH = mapRom.getTerrainHeight(fromX, fromZ);
            if (!collisions.IsWalkableTerrain(x, z, h) || !collisions.CanMove(x, z, h))
                return false;
            if (collisions.GetStairStatus(x, z, h) != 0 || collisions.GetStairStatus(fromX, fromZ, fromH) != 0)
                return true;
            return Math.Abs(h - fromH) / (float)mapRom.mapHeightScaleFactor <= Catalog.sInstance.getGameSettings(true).maxStepHeight;
        }

        // Collision outlines by graphic and direction, once worked out.
        public List<int> getPoints(Tuple<Guid, int> key)
        {
            return getPointsResultCache.TryGetValue(key, out var points) ? points : null;
        }

        public void AddGetPointsResultCache(Tuple<Guid, int> key, List<int> points)
        {
            getPointsResultCache[key] = points;
        }

        // While the terrain's geometry updates are held back, the block is only marked stale.
        public void callUpdateGeometry(MapClusterBuilder cluster)
        {
            cluster.geomInvalidate();
            if (terrain == null || terrain.geomUpdatable)
                cluster.updateGeometry();
        }

        // The graphic names no motion files of its own, so the model keeps the motions it was loaded with.
        public static void CombineMotionResource(ModelInstance model, GfxResourceBase item)
        {
        }
    }
}
