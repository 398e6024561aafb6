/*
 * Builds maps by hand and checks their walk rules, the terrain's ray hits, and clearing a selected
 * rectangle of cells. Each map is set into a MapData with a fresh physics world, which then
 * answers the queries.
 */
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Xunit;

namespace Mellero.Tests
{
    public class MapWalkTests
    {
        [Fact]
        public void CellsStopWalkersByChipStepHeightAndStair()
        {
            var catalog = new Catalog(true);
            var water = new MapChip { walkable = false };
            catalog.addItem(water);
            // A row of five cells: ground, a step two units up, ground, water, and a stair up to a ledge.
            var map = new Map { Width = 5, Height = 1 };
            // Chip index 1 is the water chip; the cell whose attribute is 1, the fourth, uses it.
            map.chipList[1] = water.guId;
            map.heightMap = new[] { 4, 12, 4, 4, 12 };
            map.attribMap = new[] { 0, 0, 0, 1, 0 };
            map.stairs.Add(new Map.StairRef { pos = new Microsoft.Xna.Framework.Vector3(4, 0, 0) });
            var data = new MapData(null);
            data.setRom(map, new SharpZalvabexPhysics.PhysicsBase(), 0);

            // Each call takes a start and an end cell: ground to ground passes, the step is
            // refused going up and coming down, the water is refused, the stair passes though it
            // rises as high as the step, and a cell left of the map is refused.
            Assert.True(data.canWalk(0, 0, 2, 0));
            Assert.False(data.canWalk(0, 0, 1, 0));
            Assert.False(data.canWalk(1, 0, 2, 0));
            Assert.False(data.canWalk(2, 0, 3, 0));
            Assert.True(data.canWalk(2, 0, 4, 0));
            Assert.False(data.canWalk(0, 0, -1, 0));
        }

        [Fact]
        public void TerrainFloorAnswersRaysWithItsNotifyTarget()
        {
            new Catalog(true);
            var map = new Map { Width = 2, Height = 2, heightMap = new[] { 8, 8, 8, 8 }, attribMap = new int[4] };
            var physics = new SharpZalvabexPhysics.PhysicsBase();
            new MapData(null).setRom(map, physics, 0);

            var hit = new SharpZalvabexPhysics.RayCastHit();
            Assert.True(physics.rayCast(new SharpZalvabexMath.Vector3(1.5f, 5, 0.5f), new SharpZalvabexMath.Vector3(1.5f, -5, 0.5f), 1, hit));
            // A floor of height value 8 is hit at y 2 by the ray cast straight down through the
            // cell.
            Assert.Equal(2f, hit.position.y, 4);
            Assert.IsType<Mellero.Engine.MapClusterBuilder.MapTerrainPhysicsNotifyTarget>(hit.node.getNotifyTarget());
        }

        [Fact]
        public void DeselectingARectangleClearsEveryCellOfIt()
        {
            new Catalog(true);
            var map = new Map { Width = 3, Height = 2, heightMap = new int[6], attribMap = new int[6] };
            var data = new MapData(null);
            data.setRom(map, new SharpZalvabexPhysics.PhysicsBase(), 0);
            data.terrain.setTerrainSelectionColor(1, 1, 0xffff0000);
            data.terrain.setTerrainSelectionColor(2, 1, 0xffff0000);

            data.terrain.deselectTerrain(1, 1, 2, 1);

            // The far corner of the rectangle is cleared too, so the end bounds are inclusive.
            Assert.Equal(Mellero.Engine.Terrain.COLOR_CLEAR, data.terrain.getTerrainSelectionColor(2, 1));
        }
    }
}
