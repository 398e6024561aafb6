/*
 * Converts a MapCollisionsDepotWithBit to and from a flat array of int lists for serialization.
 * Cells are laid out X-first: entry i holds the cell at x = i % sizeX, z = i / sizeX. Each list
 * holds that column's raw CollisionsBit words from the lowest word up. Reading back builds a grid
 * of the given size and replaces each column's word list with the stored one.
 */
using System;
using System.Collections.Generic;
namespace Mellero.Engine
{

    /// <summary>
    /// Holds one column's raw collision words.
    /// </summary>
    [System.Serializable]
    public class SerializableList
    {
        public List<int> list;

        public SerializableList()
        {
            list = new List<int>();
        }
    }

    public class MapCollisonsDepotConverter2SerializableLists
    {
        public MapCollisonsDepotConverter2SerializableLists()
        {
        }

        public SerializableList[] ConvertMapCollisonsDepotIntoSerializableLists(MapCollisionsDepotWithBit mapCollisionsDepotWithBit)
        {
            var xSize = mapCollisionsDepotWithBit.SizeX;
            SerializableList[] serializableLists = new SerializableList[xSize * mapCollisionsDepotWithBit.SizeZ];
            for(int i = 0; i < serializableLists.Length; i++)
            {
                // With SizeX 4, i 6 gives x 2 and z 1.
                var xPosition = i % xSize;
                var zPosition = i / xSize;
                List<int> list = new List<int>();
                foreach(MapCollisionBit mapCollisionBit in mapCollisionsDepotWithBit.GetMapCollisionBitsSameXZ(xPosition ,zPosition).MapCollisions)
                {
                    list.Add(mapCollisionBit.CollisionsBit);
                }
                serializableLists[i] = new SerializableList();
                serializableLists[i].list = list;
            }
            return serializableLists;
        }

        public MapCollisionsDepotWithBit ConvertSerializableListsIntoMapCollisonsDepot(SerializableList[] serializableLists , int mapSizeX , int mapSizeZ)
        {
            // The first list's word count is passed as the construction height. Every column's
            // initial list is then replaced, so it only matters for cells with no entry. The array
            // needs at least one entry; an empty one throws IndexOutOfRangeException.
            MapCollisionsDepotWithBit mapCollisionsDepotWithBit = new MapCollisionsDepotWithBit(mapSizeX, mapSizeZ, serializableLists[0].list.Count);
            // mapSizeX * mapSizeZ must match the array length. Extra entries reach a z outside the
            // grid and throw; fewer entries leave the trailing cells as constructed.
            for (int i = 0; i < serializableLists.Length; i++)
            {
                var xPosition = i % mapSizeX;
                var zPosition = i / mapSizeX;
                List<MapCollisionBit> list = new List<MapCollisionBit>();
                foreach(int bit in serializableLists[i].list)
                {
                    list.Add(new MapCollisionBit(bit));
                }
                mapCollisionsDepotWithBit.GetMapCollisionBitsSameXZ(xPosition, zPosition).MapCollisions = list;
            }
            return mapCollisionsDepotWithBit;
        }

    }

}
