using System;
using System.Collections.Generic;
using FBXExporter;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// One square block of the terrain: the vertices of its cells (a top face each, and a wall on
    /// each side that drops to a lower neighbour unless only the top view is built) and its
    /// collisions in the physics world.
    /// </summary>
    public class MapClusterBuilder : IDisposable
    {
        // Told to whoever a ray hits: the terrain's floor and walls, or its slopes.
        public class MapTerrainPhysicsNotifyTarget : PhysicsNotifyTarget
        {
        }

        public class MapSlopePhysicsNotifyTarget : PhysicsNotifyTarget
        {
        }

        // Only cells whose height (in terrain units) lies in MinY..MaxY are built.
        public static int MinY = int.MinValue;
        public static int MaxY = int.MaxValue;

        public GeomCluster geomCluster = new GeomCluster();
        public GeometryInstance geometryInstance;
        public GeometryInstance selectionGeometry;
        // The vertices of each cell of the block, by its place in the block.
        public List<VertexPositionNormalMapTexture2Color>[,] op_vlist;

        readonly int originX, originZ, size;
        readonly MapData owner;
        readonly Map map;
        readonly bool topViewOnly;
        PhysicsBase physics;
        bool geomValid;
        readonly TerrainCollisionBuilder collisionBuilder = new TerrainCollisionBuilder();
        Collider[] colliders;
        readonly MapTerrainPhysicsNotifyTarget terrainTarget = new MapTerrainPhysicsNotifyTarget();
        readonly MapSlopePhysicsNotifyTarget slopeTarget = new MapSlopePhysicsNotifyTarget();

        public MapClusterBuilder(int x, int z, MapData owner, Map map, bool topViewOnly, uint size, PhysicsBase physics, bool delayedSmoothing)
        {
            this.size = (int)size;
            originX = x * this.size;
            originZ = z * this.size;
            this.owner = owner;
            this.map = map;
            this.topViewOnly = topViewOnly;
            this.physics = physics;
            op_vlist = new List<VertexPositionNormalMapTexture2Color>[this.size, this.size];
            for (int ix = 0; ix < this.size; ix++)
                for (int iz = 0; iz < this.size; iz++)
                    op_vlist[ix, iz] = new List<VertexPositionNormalMapTexture2Color>();
        }

        public void setPhysics(PhysicsBase p)
        {
            unregisterCollisions();
            physics = p;
        }

        public void geomInvalidate()
        {
            geomValid = false;
        }

        public void updateGeometry()
        {
            if (geomValid)
                return;
            for (int ix = 0; ix < size; ix++)
            {
                for (int iz = 0; iz < size; iz++)
                {
                    op_vlist[ix, iz].Clear();
                    buildCore(ix, iz);
                }
            }
            afterUpdate();
        }

        // The cell lists are whole again (after a build or a scroll).
        public void afterUpdate()
        {
            geomValid = true;
        }

        /// <summary>
        /// Adds the faces of the cell at (ix, iz) in the block to its list.
        /// </summary>
        public void buildCore(int ix, int iz)
        {
            int x = originX + ix, z = originZ + iz;
            if (x >= map.Width || z >= map.Height)
                return;
            int h = map.getTerrainHeight(x, z);
            if (h < MinY || h > MaxY)
                return;
            float scale = map.mapHeightScaleFactor;
            float y = h / scale;
            var list = op_vlist[ix, iz];
            Vector2 tc2 = new Vector2((x + 0.5f) / map.Width, (z + 0.5f) / map.Height);
            addQuad(list, tc2, new Vector3(x, y, z), new Vector3(x, y, z + 1), new Vector3(x + 1, y, z + 1), new Vector3(x + 1, y, z));
            if (topViewOnly)
                return;
            // A wall down to each lower neighbour; outside the map the ground is at 0.
            float yNegX = map.getTerrainHeight(x - 1, z) / scale, yPosX = map.getTerrainHeight(x + 1, z) / scale;
            float yNegZ = map.getTerrainHeight(x, z - 1) / scale, yPosZ = map.getTerrainHeight(x, z + 1) / scale;
            if (yNegX < y)
                addQuad(list, tc2, new Vector3(x, y, z + 1), new Vector3(x, yNegX, z + 1), new Vector3(x, yNegX, z), new Vector3(x, y, z));
            if (yPosX < y)
                addQuad(list, tc2, new Vector3(x + 1, y, z), new Vector3(x + 1, yPosX, z), new Vector3(x + 1, yPosX, z + 1), new Vector3(x + 1, y, z + 1));
            if (yNegZ < y)
                addQuad(list, tc2, new Vector3(x, y, z), new Vector3(x, yNegZ, z), new Vector3(x + 1, yNegZ, z), new Vector3(x + 1, y, z));
            if (yPosZ < y)
                addQuad(list, tc2, new Vector3(x + 1, y, z + 1), new Vector3(x + 1, yPosZ, z + 1), new Vector3(x, yPosZ, z + 1), new Vector3(x, y, z + 1));
        }

        // Two triangles (a, b, c) and (c, d, a).
        static void addQuad(List<VertexPositionNormalMapTexture2Color> list, Vector2 tc2, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            foreach (var p in new[] { a, b, c, c, d, a })
                list.Add(new VertexPositionNormalMapTexture2Color { pos = p, tc2 = tc2 });
        }

        /// <summary>
        /// Builds the block's floor, slope and water collisions into the physics world.
        /// </summary>
        public void buildCollisions()
        {
            clearCollisons();
            if (physics == null)
                return;
            collisionBuilder.build(physics, owner, originX, originZ, size);
            if (!collisionBuilder.isReady)
                return;
            colliders = collisionBuilder.registerColliders(physics);
            colliders[0].setNotifyTarget(terrainTarget);
            colliders[1].setNotifyTarget(slopeTarget);
            colliders[2].setNotifyTarget(terrainTarget);
        }

        public void clearCollisons()
        {
            unregisterCollisions();
            collisionBuilder.clear();
        }

        public void unregisterCollisions()
        {
            if (colliders == null)
                return;
            foreach (var c in colliders)
                c.Dispose();
            colliders = null;
        }

        public void exportFBX(string fileName, string textureName)
        {
            var list = new List<VertexPositionNormalTexture2Color>();
            mergeFBX(list);
            FBXConv.Export(list, fileName, textureName);
        }

        public void mergeFBX(List<VertexPositionNormalTexture2Color> list)
        {
            foreach (var cell in op_vlist)
                foreach (var v in cell)
                    list.Add(new VertexPositionNormalTexture2Color { pos = v.pos, tc2 = v.tc2 });
        }

        public void Dispose()
        {
            unregisterCollisions();
            geomCluster.Dispose();
        }
    }
}
