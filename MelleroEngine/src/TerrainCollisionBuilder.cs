/*
 * Builds triangle-mesh collision for a square block of map cells and registers it with a physics
 * world. build makes four passes over the block. It counts floor faces (one top per cell plus one
 * per wall to a lower neighbour), fills a WalkableMap over the block and a one-cell border by
 * casting rays upward through non-walkable cells, and counts map-edge and blocking walls. It then
 * fills three TerrainVertex buffers: floor for flat tops and terrain walls, slope for stair tops,
 * and water for edge and blocking walls. Every buffer is sized from the counts before any face is
 * written, so the counting and writing conditions must stay in step; registerColliders then hands
 * the filled buffers to the physics world.
 */
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// Holds the state of the last build: the map, the walkable grid and the three face buffers.
    /// needWall, getAttr and isLiquid read map, so they need build to have run first.
    /// </summary>
    public class TerrainCollisionBuilder
    {
        /// <summary>
        /// Value WalkableMap stores for a blocked cell with no object found above it. It matches
        /// the 400-unit span of the upward raycast in build, and the side-face methods pass it to
        /// getTerrainHeight as a third argument.
        /// </summary>
        private const int MAX_Y = 400;
        /// <summary>
        /// Tallest single quad createSideFaceImpl emits; a taller wall becomes a stack of quads of
        /// this height.
        /// </summary>
        private const int MAX_COL_HEIGHT = 100;
        private MapData mapData;
        /// <summary>
        /// Set from mapData.mapRom by build; until then any method reading it throws
        /// NullReferenceException.
        /// </summary>
        private Map map;
        /// <summary>
        /// Replaced on each build; read by getHeight afterwards. An entry of 0 means walkable, and
        /// anything above 0 is a blocking height.
        /// </summary>
        private TerrainCollisionBuilder.WalkableMap walkableMap;
        /// <summary>
        /// Flat tops of non-stair cells and the walls down to lower neighbours.
        /// </summary>
        private TerrainCollisionBuilder.TerrainVertex floor;
        /// <summary>
        /// Tops of every cell with a stair entry, flat or stepped.
        /// </summary>
        private TerrainCollisionBuilder.TerrainVertex slope;
        /// <summary>
        /// Map-edge fences and walls around blocked cells; registered with the MAP_WATER type.
        /// </summary>
        private TerrainCollisionBuilder.TerrainVertex water;

        public List<TerrainCollisionBuilder.TerrainVertex> verts = new List<TerrainCollisionBuilder.TerrainVertex>();

        internal void clear()
        {
            // Dropping the buffers makes isReady false, and registerColliders cannot be used until
            // the next build. walkableMap is left in place, so getHeight still answers.
            this.floor = null;
            this.slope = null;
            this.water = null;
        }

        public bool isReady
        {
            get
            {
                // floor is non-null only after a build that found at least one cell of its block
                // inside the map.
                return this.floor != null;
            }
        }

        /// <summary>
        /// Decides whether cell (x,z) gets a wall on its side facing (x+offx, z+offz). A neighbour
        /// outside the map never gets one here; map-edge fences go to the water buffer instead.
        /// Example: heights 8 beside 6 give true, and the wall runs from the neighbour's top up to
        /// this cell's. Heights 6 beside 8 give false, and the higher cell builds that wall from
        /// its own side.
        /// </summary>
        private bool needWall(int x, int z, int offx, int offz)
        {
            if (x + offx < 0 || x + offx >= this.map.Width)
                return false;
            if (z + offz < 0 || z + offz >= this.map.Height)
                return false;
            // Heights are compared in raw map units, before division by mapHeightScaleFactor.
            int terrainHeight1 = this.map.getTerrainHeight(x, z);
            int terrainHeight2 = this.map.getTerrainHeight(x + offx, z + offz);
            bool flag1 = this.isLiquid(x, z);
            bool flag2 = this.isLiquid(x + offx, z + offz);
            if (terrainHeight2 < terrainHeight1)
                return true;
            // & binds tighter than &&, so this reads: same height, this cell liquid, neighbour
            // dry. build lowers a liquid cell's top by 0.1, and this wall spans that 0.1 gap
            // between the two tops.
            if (terrainHeight2 == terrainHeight1 & flag1 && !flag2)
                return true;
            return false;
        }

        /// <summary>
        /// Covers cells originX..originX+size-1 by originZ..originZ+size-1, clipped at the map's
        /// far edges. target is used here only for raycasts against map objects. Each call replaces
        /// mapData, map, walkableMap and, unless the block is empty, all three buffers.
        /// </summary>
        public void build(PhysicsBase target, MapData mapData, int originX, int originZ, int size)
        {
            this.mapData = mapData;
            this.map = mapData.mapRom;
            // Capacity of the floor buffer. It reserves one top face for every cell, including
            // stair cells whose top is written to slope, plus one face for each wall needWall asks
            // for.
            int floorFaceCount = 0;
            for (int z = originZ; z < originZ + size && z < this.map.Height; ++z)
            {
                for (int x = originX; x < originX + size && x < this.map.Width; ++x)
                {
                    ++floorFaceCount;
                    // These four needWall checks must match those in the last pass exactly, or the
                    // floor buffer is sized wrong for what gets written.
                    if (this.needWall(x, z, -1, 0))
                        ++floorFaceCount;
                    if (this.needWall(x, z, 1, 0))
                        ++floorFaceCount;
                    if (this.needWall(x, z, 0, -1))
                        ++floorFaceCount;
                    if (this.needWall(x, z, 0, 1))
                        ++floorFaceCount;
                }
            }
            // Capacity of the water buffer, filled in the third pass once walkableMap exists,
            // since the blocking walls depend on it.
            int waterFaceCount = 0;
            // The grid covers the block plus one cell on every side, so the neighbour lookups in
            // the later passes stay inside its array.
            this.walkableMap = new TerrainCollisionBuilder.WalkableMap(size, originX, originZ);
            // Walks the bordered range. The upper bounds allow x up to Width and z up to Height,
            // one past the map's far edge, so the border on that side is also filled.
            for (int z = originZ - 1; z < originZ + size + 1 && z < this.map.Height + 1; ++z)
            {
                for (int x = originX - 1; x < originX + size + 1 && x < this.map.Width + 1; ++x)
                {
                    // A cell counts as walkable when its chip is walkable or when getAttr finds no
                    // MapChip for it, which ?? turns into true.
                    if (this.getAttr(this.map.getTerrainAttrib(x, z, Map.AttribDir.NONE))?.walkable ?? true)
                    {
                        this.walkableMap.set(x, z, true);
                    }
                    else
                    {
                        // For a non-walkable cell, look for a map object over it. The ray starts
                        // at the cell's centre, half a unit below its top in world units, and ends
                        // 400 units above that start.
                        float height = (float)this.map.getTerrainHeight(x, z) / (float)this.map.mapHeightScaleFactor;
                        RayCastHit rayResult = new RayCastHit();
                        Vector3 from = new Vector3(x + 0.5f, height - 0.5f, z + 0.5f);
                        Vector3 to = from;
                        to.y += 400f;
                        bool hit;
                        // A hit is skipped when its notify target is a
                        // MapObjectCollisionNotifyTargetBase without isOverrideWalkable. In that
                        // case the start moves to just above the hit and the cast repeats. The
                        // loop ends on a miss, or on a hit whose node has no such target, or whose
                        // target overrides walkable. The end point never moves, so each retry
                        // casts a shorter span.
                        while (true)
                        {
                            hit = target.rayCast(from, to, (ushort)CollisionType.MAP_OBJECT, rayResult);
                            if (!hit)
                                break;
                            // ?. lets a hit with no node through; the null target then ends the
                            // loop and keeps that hit.
                            MapObjectCollisionNotifyTargetBase notifyTarget = rayResult.node?.getNotifyTarget() as MapObjectCollisionNotifyTargetBase;
                            if (notifyTarget == null || notifyTarget.isOverrideWalkable)
                                break;
                            // max keeps the start from moving down when the reported hit lies
                            // below it.
                            if (from.y < rayResult.position.y)
                                from.y = rayResult.position.y;
                            // The 0.1 step moves the next cast past the surface just hit, so it
                            // cannot report the same one again.
                            from.y += 0.1f;
                        }
                        // A kept hit stores its y as the cell's blocking height; for example, a
                        // hit at 3.2 later gives walls up to 3.2. A miss stores MAX_Y, which
                        // blocks the cell outright.
                        if (hit)
                            this.walkableMap.set(x, z, rayResult.position.y);
                        else
                            this.walkableMap.set(x, z, false);
                    }
                }
            }
            // Counts water faces using the same conditions the last pass uses to write them.
            for (int z = originZ; z < originZ + size && z < this.map.Height; ++z)
            {
                for (int x = originX; x < originX + size && x < this.map.Width; ++x)
                {
                    // Without allowWalkOuter, a cell on the map's border gets a fence on each
                    // outer side. Four faces are reserved per side to leave room for
                    // createSideFaceImpl splitting a tall fence into stacked quads; a corner cell
                    // reserves eight.
                    if (!this.map.allowWalkOuter)
                    {
                        if (x <= 0)
                            waterFaceCount += 4;
                        if (x >= this.map.Width - 1)
                            waterFaceCount += 4;
                        if (z <= 0)
                            waterFaceCount += 4;
                        if (z >= this.map.Height - 1)
                            waterFaceCount += 4;
                    }
                    float blockHeight = this.walkableMap.get(x, z);
                    // Any value above zero, MAX_Y or a hit height, marks the cell as blocked. A
                    // hit at or below 0 is treated as walkable here and in the last pass.
                    if (blockHeight > 0.0)
                    {
                        // Five faces are reserved for each side that lies on the map edge or faces
                        // a lower entry. Example: a blocked cell at 400 beside a walkable cell at
                        // 0 reserves five on that side.
                        if (x <= 0 || this.walkableMap.get(x - 1, z) < blockHeight)
                            waterFaceCount += 5;
                        if (x >= this.map.Width - 1 || this.walkableMap.get(x + 1, z) < blockHeight)
                            waterFaceCount += 5;
                        if (z <= 0 || this.walkableMap.get(x, z - 1) < blockHeight)
                            waterFaceCount += 5;
                        if (z >= this.map.Height - 1 || this.walkableMap.get(x, z + 1) < blockHeight)
                            waterFaceCount += 5;
                    }
                }
            }
            // No cell of the block lies inside the map, for example when originX is at or past
            // Width. The buffers stay null and isReady stays false, though walkableMap has already
            // been replaced.
            if (floorFaceCount == 0)
                return;
            // Capacities fixed here bound every write below; writing more faces than reserved
            // throws IndexOutOfRangeException. The slope's nine faces per stair match the most
            // createTopFaceMini calls any single case below makes, in the height-2 ridge cases.
            this.floor = new TerrainCollisionBuilder.TerrainVertex(floorFaceCount, this);
            // The slope buffer is sized at nine faces for each stair on the whole map, not just
            // those in this block.
            this.slope = new TerrainCollisionBuilder.TerrainVertex(this.map.getStairs().Count * 9, this);
            this.water = new TerrainCollisionBuilder.TerrainVertex(waterFaceCount, this);
            float mapHeightScaleFactor = mapData.mapRom.mapHeightScaleFactor;
            for (int z = originZ; z < originZ + size && z < this.map.Height; ++z)
            {
                for (int x = originX; x < originX + size && x < this.map.Width; ++x)
                {
                    // Defaults for a cell without a stair entry: no stair, height 4, not stepped,
                    // and the full scale factor.
                    MapData.STAIR_STAT stairStat = MapData.STAIR_STAT.NONE;
                    float scale = mapHeightScaleFactor;
                    int height = 4;
                    bool isStepped = false;
                    // The cell's base top in world units. A liquid cell sits 0.1 lower, the same
                    // drop needWall and the side-face methods assume.
                    float y = this.map.getTerrainHeight(x, z) / mapHeightScaleFactor;
                    if (this.isLiquid(x, z))
                        y -= 0.1f;
                    // Linear search for the first stair whose truncated X and Z match this cell;
                    // any later entry at the same cell is ignored.
                    for (int stairIndex = 0; stairIndex < this.map.getStairs().Count; ++stairIndex)
                    {
                        if ((int)this.map.getStairs()[stairIndex].pos.X == x && (int)this.map.getStairs()[stairIndex].pos.Z == z)
                        {
                            stairStat = (MapData.STAIR_STAT)this.map.getStairs()[stairIndex].stat;
                            height = this.map.getStairs()[stairIndex].height;
                            // Dividing by the stair height makes a raised corner in createTopFace
                            // rise height/mapHeightScaleFactor units. With a factor of 8 and
                            // height 4, scale is 2, so a corner flag of 1 adds 0.5.
                            scale /= this.map.getStairs()[stairIndex].height;
                            if (this.map.getStairs()[stairIndex] is Map.SlopeStairsRef)
                            {
                                // For SlopeStairsRef, stepped means its type is WALK; other stairs
                                // are stepped when mapData.isStair accepts their gfxId.
                                isStepped = ((Map.SlopeStairsRef)this.map.getStairs()[stairIndex]).type == Map.SlopeStairsRef.Type.WALK;
                                break;
                            }
                            isStepped = mapData.isStair(this.map.getStairs()[stairIndex].gfxId);
                            break;
                        }
                    }
                    // Offsets in quarter cells used by the stepped tiles below.
                    float zero = 0.0f;
                    float quarter = 0.25f;
                    float half = 0.5f;
                    float threeQuarters = 0.75f;
                    // Stepped stairs of height 2 are built from quarter-cell tiles whose rises are
                    // fixed in world units and ignore mapHeightScaleFactor. Trace POS_Z: a ramp
                    // over z..z+0.25 rising to y+0.25, then a flat at y+0.25 up to z+0.5. A second
                    // ramp reaches y+0.5 by z+0.75, and a flat at y+0.5 runs to z+1: two quarter
                    // steps, 0.5 in all.
                    if (height == 2 & isStepped)
                    {
                        // A stair with stat NONE, or any stat not listed, writes no top face in
                        // this branch.
                        switch (stairStat)
                        {
                            case MapData.STAIR_STAT.POS_Z:
                                this.slope.createTopFaceMini(x, y, z, 0.0f, 1f, 1f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + quarter, z + half, 0.0f, 1f, 1f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + half, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                break;
                            case MapData.STAIR_STAT.NEG_Z:
                                this.slope.createTopFaceMini(x, y, z + threeQuarters, 1f, 0.0f, 0.0f, 1f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + quarter, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x, y + half, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                break;
                            case MapData.STAIR_STAT.POS_X:
                                this.slope.createTopFaceMini(x, y, z, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + half, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                break;
                            case MapData.STAIR_STAT.NEG_X:
                                this.slope.createTopFaceMini(x + threeQuarters, y, z, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                this.slope.createTopFaceMini(x, y + half, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 4f);
                                break;
                            // Ridge cases combine an X-running and a Z-running flight of steps
                            // around the raised corner; this case uses nine tiles, the most of any
                            // case.
                            case MapData.STAIR_STAT.RIDGE_POSZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 0.0f, 1f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + zero, 0.0f, 1f, 1f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + quarter, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 3f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 0.0f, 1f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + quarter, z + half, 0.0f, 1f, 1f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + threeQuarters, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + half, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_NEGX:
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + threeQuarters, 1f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + threeQuarters, 1f, 0.0f, 0.0f, 1f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + zero, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + quarter, 1f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + zero, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + threeQuarters, 0.0f, 0.0f, 0.0f, 1f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + threeQuarters, 0.0f, 1f, 1f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 3f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 1f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + quarter, z + quarter, 0.0f, 1f, 1f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + zero, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_POSZ_NEGX:
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + zero, 0.0f, 1f, 0.0f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 1f, 1f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + quarter, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 3f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + half, 0.0f, 1f, 0.0f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + half, 0.0f, 1f, 1f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + threeQuarters, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                break;
                            // Valley cases make their steps from eight tiles, with wider flat
                            // strips (scale 2 to 4) filling the raised sides.
                            case MapData.STAIR_STAT.VALLEY_POSZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 1f, 1f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 1f, 1f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + half, 0.0f, 1f, 1f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + zero, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_NEGX:
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + threeQuarters, 1f, 1f, 0.0f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + quarter, 1f, 1f, 0.0f, 1f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + half, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + threeQuarters, 1f, 0.0f, 1f, 1f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + half, 0.0f, 0.0f, 0.0f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + quarter, 1f, 0.0f, 1f, 1f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + quarter, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 0.0f, 1f, 1f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + half, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_POSZ_NEGX:
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + zero, 1f, 1f, 1f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + half, 1f, 1f, 1f, 0.0f, false, 1f, 1f, 1f);
                                this.slope.createTopFaceMini(x + half, y + quarter, z + half, 0.0f, 1f, 1f, 0.0f, true, 2f, 1f, 1f);
                                this.slope.createTopFaceMini(x + quarter, y + quarter, z + zero, 1f, 1f, 0.0f, 0.0f, true, 1f, 1f, 2f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 1f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + half, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 1f, 3f);
                                break;
                        }
                    }
                    else if (height == 3 & isStepped)
                    {
                        // Height 3 uses one tall tile and a flat cap. In POS_Z, the ramp spans
                        // z..z+0.75 and rises 0.75 (scaleY 3, scaleZ 3), then the flat sits at
                        // y+0.75 over the last quarter.
                        switch (stairStat)
                        {
                            case MapData.STAIR_STAT.POS_Z:
                                this.slope.createTopFaceMini(x, y, z, 0.0f, 1f, 1f, 0.0f, true, 4f, 3f, 3f);
                                this.slope.createTopFaceMini(x, y + threeQuarters, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                break;
                            case MapData.STAIR_STAT.NEG_Z:
                                this.slope.createTopFaceMini(x, y, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 4f, 3f, 3f);
                                this.slope.createTopFaceMini(x, y + threeQuarters, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                break;
                            case MapData.STAIR_STAT.POS_X:
                                this.slope.createTopFaceMini(x, y, z, 0.0f, 0.0f, 1f, 1f, true, 3f, 3f, 4f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + threeQuarters, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 4f);
                                break;
                            case MapData.STAIR_STAT.NEG_X:
                                this.slope.createTopFaceMini(x + quarter, y, z, 1f, 1f, 0.0f, 0.0f, true, 3f, 3f, 4f);
                                this.slope.createTopFaceMini(x, y + threeQuarters, z, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 4f);
                                break;
                            // Ridge cases split the cell into a three-quarter corner ramp, two
                            // edge ramps and a flat quarter cap.
                            case MapData.STAIR_STAT.RIDGE_POSZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 0.0f, 1f, 0.0f, true, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + zero, 0.0f, 1f, 1f, 0.0f, true, 1f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + threeQuarters, 0.0f, 0.0f, 1f, 1f, true, 3f, 3f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + threeQuarters, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_NEGX:
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + quarter, 1f, 0.0f, 0.0f, 0.0f, true, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 1f, 3f, 3f);
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + zero, 1f, 1f, 0.0f, 0.0f, true, 3f, 3f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_POSX:
                                this.slope.createTopFaceMini(x + zero, y + zero, z + quarter, 0.0f, 0.0f, 0.0f, 1f, false, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + zero, z + quarter, 1f, 0.0f, 0.0f, 1f, true, 1f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 0.0f, 1f, 1f, true, 3f, 3f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 1f);
                                break;
                            case MapData.STAIR_STAT.RIDGE_POSZ_NEGX:
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + zero, 0.0f, 1f, 0.0f, 0.0f, false, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + zero, z + zero, 0.0f, 1f, 1f, 0.0f, true, 1f, 3f, 3f);
                                this.slope.createTopFaceMini(x + quarter, y + zero, z + threeQuarters, 1f, 1f, 0.0f, 0.0f, true, 3f, 3f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 1f);
                                break;
                            // Valley cases use one corner ramp and two flat strips at y+0.75 along
                            // the raised sides.
                            case MapData.STAIR_STAT.VALLEY_POSZ_POSX:
                                this.slope.createTopFaceMini(x, y, z, 0.0f, 1f, 1f, 1f, true, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_NEGX:
                                this.slope.createTopFaceMini(x + quarter, y, z + quarter, 1f, 1f, 0.0f, 1f, true, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_POSX:
                                this.slope.createTopFaceMini(x, y, z + quarter, 1f, 0.0f, 1f, 1f, false, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                this.slope.createTopFaceMini(x + threeQuarters, y + threeQuarters, z + quarter, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 3f);
                                break;
                            case MapData.STAIR_STAT.VALLEY_POSZ_NEGX:
                                this.slope.createTopFaceMini(x + quarter, y, z, 1f, 1f, 1f, 0.0f, false, 3f, 3f, 3f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + threeQuarters, 0.0f, 0.0f, 0.0f, 0.0f, true, 4f, 3f, 1f);
                                this.slope.createTopFaceMini(x + zero, y + threeQuarters, z + zero, 0.0f, 0.0f, 0.0f, 0.0f, true, 1f, 3f, 3f);
                                break;
                        }
                    }
                    else
                    {
                        // All other cells get one quad; its corner flags are ordered (x,z),
                        // (x,z+1), (x+1,z+1), (x+1,z). POS_Z raises the z+1 edge, a RIDGE raises
                        // one corner and a VALLEY raises all but one. Only NONE goes to the floor
                        // buffer.
                        switch (stairStat)
                        {
                            case MapData.STAIR_STAT.POS_Z:
                                this.slope.createTopFace(x, y, z, 0.0f, 1f, 1f, 0.0f, true, scale);
                                break;
                            case MapData.STAIR_STAT.NEG_Z:
                                this.slope.createTopFace(x, y, z, 1f, 0.0f, 0.0f, 1f, true, scale);
                                break;
                            case MapData.STAIR_STAT.POS_X:
                                this.slope.createTopFace(x, y, z, 0.0f, 0.0f, 1f, 1f, true, scale);
                                break;
                            case MapData.STAIR_STAT.NEG_X:
                                this.slope.createTopFace(x, y, z, 1f, 1f, 0.0f, 0.0f, true, scale);
                                break;
                            // quadflg picks the split diagonal so it passes through the corner
                            // that differs from the rest. true splits from (x,z) to (x+1,z+1),
                            // false from (x,z+1) to (x+1,z): here the raised corner (x+1,z+1) lies
                            // on the true diagonal.
                            case MapData.STAIR_STAT.RIDGE_POSZ_POSX:
                                this.slope.createTopFace(x, y, z, 0.0f, 0.0f, 1f, 0.0f, true, scale);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_NEGX:
                                this.slope.createTopFace(x, y, z, 1f, 0.0f, 0.0f, 0.0f, true, scale);
                                break;
                            case MapData.STAIR_STAT.RIDGE_NEGZ_POSX:
                                this.slope.createTopFace(x, y, z, 0.0f, 0.0f, 0.0f, 1f, false, scale);
                                break;
                            case MapData.STAIR_STAT.RIDGE_POSZ_NEGX:
                                this.slope.createTopFace(x, y, z, 0.0f, 1f, 0.0f, 0.0f, false, scale);
                                break;
                            case MapData.STAIR_STAT.VALLEY_POSZ_POSX:
                                this.slope.createTopFace(x, y, z, 0.0f, 1f, 1f, 1f, true, scale);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_NEGX:
                                this.slope.createTopFace(x, y, z, 1f, 1f, 0.0f, 1f, true, scale);
                                break;
                            case MapData.STAIR_STAT.VALLEY_NEGZ_POSX:
                                this.slope.createTopFace(x, y, z, 1f, 0.0f, 1f, 1f, false, scale);
                                break;
                            case MapData.STAIR_STAT.VALLEY_POSZ_NEGX:
                                this.slope.createTopFace(x, y, z, 1f, 1f, 1f, 0.0f, false, scale);
                                break;
                            case MapData.STAIR_STAT.NONE:
                                this.floor.createTopFace(x, y, z, 0.0f, 0.0f, 0.0f, 0.0f, true, scale);
                                break;
                        }
                    }
                    // Terrain walls go into floor, down to each lower neighbour, from the cell's
                    // base y; a stair's raised top is not used here.
                    if (this.needWall(x, z, -1, 0))
                        this.floor.createSideFaceNegativeX(x, y, z, this.map, mapHeightScaleFactor);
                    if (this.needWall(x, z, 1, 0))
                        this.floor.createSideFacePositiveX(x, y, z, this.map, mapHeightScaleFactor);
                    if (this.needWall(x, z, 0, -1))
                        this.floor.createSideFaceNegativeZ(x, y, z, this.map, mapHeightScaleFactor);
                    if (this.needWall(x, z, 0, 1))
                        this.floor.createSideFacePositiveZ(x, y, z, this.map, mapHeightScaleFactor);
                    // Fences on the map's outer sides, matching the four-per-side reservation
                    // above.
                    if (!this.map.allowWalkOuter)
                    {
                        if (x <= 0)
                            this.water.createSideFaceNegativeX(x, y, z, this.map, mapHeightScaleFactor);
                        if (x >= this.map.Width - 1)
                            this.water.createSideFacePositiveX(x, y, z, this.map, mapHeightScaleFactor);
                        if (z <= 0)
                            this.water.createSideFaceNegativeZ(x, y, z, this.map, mapHeightScaleFactor);
                        if (z >= this.map.Height - 1)
                            this.water.createSideFacePositiveZ(x, y, z, this.map, mapHeightScaleFactor);
                    }
                    // Walls around a blocked cell on each side facing a lower entry or the map
                    // edge. The top is max(blockHeight, neighbour entry); on interior sides the
                    // neighbour is lower, so that equals blockHeight. At the map edge the border
                    // entry may be higher, and max then keeps the higher value. The bottom is the
                    // neighbour's terrain height, so a cell blocked at 400 gets a wall from the
                    // neighbour's ground up to 400.
                    float blockHeight = this.walkableMap.get(x, z);
                    if (blockHeight > 0.0)
                    {
                        if (x <= 0 || this.walkableMap.get(x - 1, z) < blockHeight)
                            this.water.createSideFaceNegativeX(x, Math.Max(blockHeight, this.walkableMap.get(x - 1, z)), z, this.map, mapHeightScaleFactor);
                        if (x >= this.map.Width - 1 || this.walkableMap.get(x + 1, z) < blockHeight)
                            this.water.createSideFacePositiveX(x, Math.Max(blockHeight, this.walkableMap.get(x + 1, z)), z, this.map, mapHeightScaleFactor);
                        if (z <= 0 || this.walkableMap.get(x, z - 1) < blockHeight)
                            this.water.createSideFaceNegativeZ(x, Math.Max(blockHeight, this.walkableMap.get(x, z - 1)), z, this.map, mapHeightScaleFactor);
                        if (z >= this.map.Height - 1 || this.walkableMap.get(x, z + 1) < blockHeight)
                            this.water.createSideFacePositiveZ(x, Math.Max(blockHeight, this.walkableMap.get(x, z + 1)), z, this.map, mapHeightScaleFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a completed build: all three buffers are dereferenced, so a call while isReady is
        /// false throws NullReferenceException. numVert and numIndx are passed as the counts rather
        /// than the array lengths. Floor and slope use the literal types 1 and 2 and water uses
        /// MAP_WATER. All three share the mask from getInverted(MAP_ALL), an identity transform and
        /// unit scale.
        /// </summary>
        public Collider[] registerColliders(PhysicsBase target)
        {
            ushort inverted = CollisionUtil.getInverted(CollisionType.MAP_ALL);
            return new Collider[] {
                target.createTriMeshCollider(floor.vtx, floor.idx, Matrix4.identity(), new Vector3(1f, 1f, 1f), (ushort)1, inverted, (int)floor.numVert, (int)floor.numIndx),
                target.createTriMeshCollider(slope.vtx, slope.idx, Matrix4.identity(), new Vector3(1f, 1f, 1f), (ushort)2, inverted, (int)slope.numVert, (int)slope.numIndx),
                target.createTriMeshCollider(water.vtx, water.idx, Matrix4.identity(), new Vector3(1f, 1f, 1f), (ushort)CollisionType.MAP_WATER, inverted, (int)water.numVert, (int)water.numIndx)
            };
        }

        /// <summary>
        /// Resolves a terrain attribute index through the map's chip list (index to Guid) and then
        /// the catalog. An index missing from the list gives null.
        /// </summary>
        public MapChip getAttr(int index)
        {
            if (!this.map.getChipList().ContainsKey(index))
                return null;
            Guid guid = this.map.getChipList()[index];
            return Catalog.sInstance.getItemFromGuid<MapChip>(guid);
        }

        public bool isLiquid(int x, int z)
        {
            // A cell with no chip for its attribute counts as dry.
            MapChip attr = this.getAttr(this.map.getTerrainAttrib(x, z, Map.AttribDir.NONE));
            if (attr == null)
                return false;
            return attr.liquid;
        }

        /// <summary>
        /// Blocking height from the last build's grid, or 0 before any build. The coordinates must
        /// lie within that block and its border; otherwise the array index throws.
        /// </summary>
        internal float getHeight(int ix, int iz)
        {
            return walkableMap?.get(ix, iz) ?? 0;
        }

        /// <summary>
        /// Square float grid over a block plus a one-cell border, indexed by world cell
        /// coordinates. It holds 0 for walkable, MAX_Y for blocked, or the y of an object found
        /// above a blocked cell.
        /// </summary>
        public class WalkableMap
        {
            private int originX;
            private int originZ;
            private float[,] walkableMap;

            public WalkableMap(int size, int originX, int originZ)
            {
                // The origin is shifted back one cell so that index 0 is the border. With originX
                // 32 and size 16, x 31 maps to 0 and x 48 maps to 17, the last of size+2 entries.
                this.originX = originX - 1;
                this.originZ = originZ - 1;
                this.walkableMap = new float[size + 2, size + 2];
            }

            public void set(int x, int z, bool value)
            {
                // true stores 0 (walkable) and false stores MAX_Y (fully blocked).
                this.walkableMap[x - this.originX, z - this.originZ] = value ? 0 : MAX_Y;
            }

            public void set(int x, int z, float value)
            {
                this.walkableMap[x - this.originX, z - this.originZ] = value;
            }

            public bool getBool(int x, int z)
            {
                // True only for an exact 0, so a cell holding a hit height reads as not walkable.
                return this.walkableMap[x - this.originX, z - this.originZ] == 0;
            }

            public float get(int x, int z)
            {
                return this.walkableMap[x - this.originX, z - this.originZ];
            }
        }

        /// <summary>
        /// Fixed-capacity quad buffer. Each reserved face holds four xyz vertices (12 floats) and
        /// six 16-bit indices (two triangles), and numVert and numIndx count what has been written
        /// so far.
        /// </summary>
        public class TerrainVertex
        {
            public float[] vtx;
            public ushort[] idx;
            public uint numVert;
            public uint numIndx;
            /// <summary>
            /// Lets the side-face methods test whether a neighbour is liquid.
            /// </summary>
            public TerrainCollisionBuilder builder;

            public TerrainVertex(int facenum, TerrainCollisionBuilder b)
            {
                this.vtx = new float[12 * facenum];
                this.idx = new ushort[6 * facenum];
                this.numVert = 0;
                this.numIndx = 0;
                this.builder = b;
            }

            public void addVert(float x, float y, float z)
            {
                // Each vertex takes three consecutive floats starting at numVert*3.
                this.vtx[(int)this.numVert * 3] = x;
                this.vtx[(int)this.numVert * 3 + 1] = y;
                this.vtx[(int)this.numVert * 3 + 2] = z;
                ++this.numVert;
            }

            public void addIdx(uint i)
            {
                // The cast keeps only the low 16 bits of i.
                this.idx[(int)this.numIndx++] = (ushort)i;
            }

            /// <summary>
            /// Must run before the quad's four addVert calls, because it takes numVert as the
            /// number of the first vertex still to come. Triangles (0,1,2) and (2,3,0) split the
            /// quad along its first-to-third diagonal.
            /// </summary>
            public void addQuadIndex()
            {
                uint numVert = this.numVert;
                this.addIdx(numVert);
                this.addIdx(numVert + 1U);
                this.addIdx(numVert + 2U);
                this.addIdx(numVert + 2U);
                this.addIdx(numVert + 3U);
                this.addIdx(numVert);
            }

            /// <summary>
            /// Triangles (1,2,3) and (3,0,1) split along the second-to-fourth diagonal instead.
            /// </summary>
            public void addQuadIndex2()
            {
                uint numVert = this.numVert;
                this.addIdx(numVert + 1U);
                this.addIdx(numVert + 2U);
                this.addIdx(numVert + 3U);
                this.addIdx(numVert + 3U);
                this.addIdx(numVert);
                this.addIdx(numVert + 1U);
            }

            /// <summary>
            /// One quad over the whole cell (x,z) to (x+1,z+1) at base y. Each corner flag is
            /// divided by scale, so flag 1 with scale 2 lifts that corner by 0.5.
            /// </summary>
            public void createTopFace(int x, float y, int z, float nxnz, float nxpz, float pxpz, float pxnz, bool quadflg, float scale)
            {
                if (quadflg)
                    this.addQuadIndex();
                else
                    this.addQuadIndex2();
                this.addVert(x, y + nxnz / scale, z);
                this.addVert(x, y + nxpz / scale, z + 1);
                this.addVert(x + 1, y + pxpz / scale, z + 1);
                this.addVert(x + 1, y + pxnz / scale, z);
            }

            /// <summary>
            /// Quad from (x,z) spanning 0.25*scaleX by 0.25*scaleZ, each corner rising
            /// flag/4*scaleY. Example: scaleX 4, scaleZ 1 and scaleY 1 with flags 0,1,1,0 give a
            /// strip one cell wide and a quarter deep that rises 0.25 toward +Z.
            /// </summary>
            public void createTopFaceMini(float x, float y, float z, float nxnz, float nxpz, float pxpz, float pxnz, bool quadflg, float scaleX, float scaleY, float scaleZ)
            {
                if (quadflg)
                    this.addQuadIndex();
                else
                    this.addQuadIndex2();

                this.addVert(x, y + nxnz / 4.0f * scaleY, z);
                this.addVert(x, y + nxpz / 4.0f * scaleY, z + 0.25f * scaleZ);
                this.addVert(x + 0.25f * scaleX, y + pxpz / 4.0f * scaleY, z + 0.25f * scaleZ);
                this.addVert(x + 0.25f * scaleX, y + pxnz / 4.0f * scaleY, z);
            }

            /// <summary>
            /// Wall on the cell's z edge, from (x+1,z) to (x,z). Its bottom is the height of the
            /// neighbour at z-1, lowered 0.1 when that neighbour is liquid, then divided by scale;
            /// its top is y.
            /// </summary>
            public void createSideFaceNegativeZ(int x, float y, int z, Map map, float scale)
            {
                float terrainHeight = (float)map.getTerrainHeight(x, z - 1, TerrainCollisionBuilder.MAX_Y);
                if (this.builder.isLiquid(x, z - 1))
                    terrainHeight -= 0.1f;
                float y1 = terrainHeight / scale;
                this.createSideFaceImpl(x + 1, x, y, y1, z, z);
            }

            /// <summary>
            /// Emits a vertical wall between (x,z) and (x2,z2) from y2 up to y, as stacked quads no
            /// taller than MAX_COL_HEIGHT. Example: y2 0 and y 250 give quads 0–100, 100–200 and
            /// 200–250. When y is not above y2+100, only the single closing quad is emitted, even
            /// if y is below y2.
            /// </summary>
            private void createSideFaceImpl(int x, int x2, float y, float y2, int z, int z2)
            {
                float segmentTop = y2 + MAX_COL_HEIGHT;
                float segmentBottom;
                for (segmentBottom = y2; segmentTop < y; segmentTop += MAX_COL_HEIGHT)
                {
                    this.addQuadIndex();
                    // Vertex order is top then bottom at the first end, bottom then top at the
                    // second, which fixes the winding for addQuadIndex.
                    this.addVert(x, segmentTop, z);
                    this.addVert(x, segmentBottom, z);
                    this.addVert(x2, segmentBottom, z2);
                    this.addVert(x2, segmentTop, z2);
                    segmentBottom = segmentTop;
                }
                // The closing quad runs from the last segment's bottom to y, whatever its height.
                segmentTop = y;
                this.addQuadIndex();
                this.addVert(x, segmentTop, z);
                this.addVert(x, segmentBottom, z);
                this.addVert(x2, segmentBottom, z2);
                this.addVert(x2, segmentTop, z2);
            }

            // x, zからx, z + 1の+Z面
            public void createSideFacePositiveZ(int x, float y, int z, Map map, float scale)
            {
                // Wall on the cell's z+1 edge, from (x,z+1) to (x+1,z+1), down to the neighbour at
                // z+1.
                float terrainHeight = (float)map.getTerrainHeight(x, z + 1, TerrainCollisionBuilder.MAX_Y);
                if (this.builder.isLiquid(x, z + 1))
                    terrainHeight -= 0.1f;
                float y1 = terrainHeight / scale;
                this.createSideFaceImpl(x, x + 1, y, y1, z + 1, z + 1);
            }

            /// <summary>
            /// Wall on the cell's x edge, from (x,z) to (x,z+1), down to the neighbour at x-1.
            /// </summary>
            public void createSideFaceNegativeX(int x, float y, int z, Map map, float scale)
            {
                float terrainHeight = (float)map.getTerrainHeight(x - 1, z, TerrainCollisionBuilder.MAX_Y);
                if (this.builder.isLiquid(x - 1, z))
                    terrainHeight -= 0.1f;
                float y1 = terrainHeight / scale;
                this.createSideFaceImpl(x, x, y, y1, z, z + 1);
            }

            /// <summary>
            /// Wall on the x+1 edge, from (x+1,z+1) to (x+1,z). The four side methods walk the
            /// cell's edges in one circular order, (x,z), (x,z+1), (x+1,z+1), (x+1,z), so every
            /// wall winds the same way relative to its cell.
            /// </summary>
            public void createSideFacePositiveX(int x, float y, int z, Map map, float scale)
            {
                float terrainHeight = (float)map.getTerrainHeight(x + 1, z, TerrainCollisionBuilder.MAX_Y);
                if (this.builder.isLiquid(x + 1, z))
                    terrainHeight -= 0.1f;
                float y1 = terrainHeight / scale;
                this.createSideFaceImpl(x + 1, x + 1, y, y1, z + 1, z);
            }
        }
    }
}
