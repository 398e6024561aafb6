/*
 * Stores collision data for one map column as a list of MapCollisionBit words, each covering
 * MapCollisionBit.CollisionAmount consecutive heights. Every height-based method maps a height to
 * a word index and an order within that word through CalculateIndexAndOrderFromHeight, then
 * delegates to that word. Reads of heights outside the list return permissive defaults (movable,
 * walkable, stair 0). Writes grow the list on demand, so a column can start short and expand as
 * data is set.
 */
using System;
using System.Collections.Generic;
namespace Mellero.Engine
{
    public class MapCollisionBitsSameXZ
    {
        public List<MapCollisionBit> MapCollisions
        {
            get;
            set;
        }

        private MapCollisionBitsSameXZ()
        {
            this.MapCollisions = new List<MapCollisionBit>();
        }

        /// <summary>
        /// Creates enough words to cover heights 0 to maximumHeight - 1.
        /// </summary>
        public MapCollisionBitsSameXZ(int maximumHeight)
        {
            Initialize(maximumHeight);
        }

        /// <summary>
        /// The list is stored by reference, not copied, so changes through either side are shared.
        /// </summary>
        public MapCollisionBitsSameXZ(List<MapCollisionBit> mapCollisionsWithBit)
        {
            this.MapCollisions = mapCollisionsWithBit;
        }

        public void Initialize(int maximumHeight)
        {
            // If maximumHeight equals CollisionAmount, index is 0 and one word is made; one more
            // height gives two words. A maximumHeight of 0 maps height -1 to index -1 and leaves
            // the list empty.
            var index = CalculateIndexAndOrderFromHeight(maximumHeight - 1).Item1;
            this.MapCollisions = new List<MapCollisionBit>();
            for (var i = 0; i < index + 1; i++)
            {
                this.MapCollisions.Add(new MapCollisionBit());
            }
        }

        /// <summary>
        /// マップオブジェクトを歩くことのできる最大の高さ場所Sを返す。歩くことのできるマップがない場合は-1を返す。
        /// </summary>
        public int GetMapObjectHeight()
        {
            // Scans from the top word and its top order downward, so the first match is the
            // highest. The result converts back as CollisionAmount * index + order.
            for (int index = MapCollisions.Count - 1; index >= 0; index--)
            {
                var mapCollisionBit = MapCollisions[index];
                for(int order = MapCollisionBit.CollisionAmount - 1; order >= 0; order--)
                {
                    if (mapCollisionBit.GetMovableStatus(order) == MapCollisionBit.BitContent.MovableStatus.CantMoveOverTheMapObjectCheckedStandble)
                    {
                        return MapCollisionBit.CollisionAmount * index + order;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// No bounds check: an index outside the list throws ArgumentOutOfRangeException from the
        /// List indexer.
        /// </summary>
        public int GetCollisionsBit(int index)
        {
            return MapCollisions[index].CollisionsBit;
        }

        public bool CanMove(int height)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            // Negative heights and heights above the stored words both count as movable.
            if(indexAndOrder.Item1 < 0 || indexAndOrder.Item1 >= MapCollisions.Count)
            {
                return true;
            }
            return MapCollisions[indexAndOrder.Item1].CanMove(indexAndOrder.Item2);
        }

        public int GetMovableStatus(int height)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            if (indexAndOrder.Item1 < 0 || indexAndOrder.Item1 >= MapCollisions.Count)
            {
                return MapCollisionBit.BitContent.MovableStatus.CanMove;
            }
            return MapCollisions[indexAndOrder.Item1].GetMovableStatus(indexAndOrder.Item2);
        }

        public void ChangeMovableStatus(int height, MapCollisionBit.MovableStatus movableStatus)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            // Setters grow the list until the target word exists. A negative height has no word:
            // the write is ignored, as the getters read it as the default.
            if (indexAndOrder.Item1 < 0) return;
            while(indexAndOrder.Item1 >= MapCollisions.Count)
            {
                MapCollisions.Add(new MapCollisionBit());
            }
            MapCollisions[indexAndOrder.Item1].ChangeMovableStatus(indexAndOrder.Item2, movableStatus);
        }

        public int GetStairStatus(int height)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            if (indexAndOrder.Item1 < 0 || indexAndOrder.Item1 >= MapCollisions.Count)
            {
                // Heights with no stored word report stair status 0.
                return 0;
            }
            return MapCollisions[indexAndOrder.Item1].GetStairStatus(indexAndOrder.Item2);
        }

        /// <summary>
        /// Follows the same growth rule as ChangeMovableStatus, including ignoring negative
        /// heights.
        /// </summary>
        public void ChangeStairStatus(int height, MapCollisionBit.StairStatus stairSatus)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            if (indexAndOrder.Item1 < 0) return;
            while (indexAndOrder.Item1 >= MapCollisions.Count)
            {
                MapCollisions.Add(new MapCollisionBit());
            }
            MapCollisions[indexAndOrder.Item1].ChangeStairStatus(indexAndOrder.Item2, stairSatus);
        }

        public bool IsWalkableTerrain(int height)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            if (indexAndOrder.Item1 < 0 || indexAndOrder.Item1 >= MapCollisions.Count)
            {
                // Heights with no stored word count as walkable terrain.
                return true;
            }
            return MapCollisions[indexAndOrder.Item1].IsWalkableTerrain(indexAndOrder.Item2);
        }

        public void ChangeWalkableTerrain(int height, MapCollisionBit.WalkableTerrain wakableTerrain)
        {
            var indexAndOrder = CalculateIndexAndOrderFromHeight(height);
            if (indexAndOrder.Item1 < 0) return;
            while (indexAndOrder.Item1 >= MapCollisions.Count)
            {
                MapCollisions.Add(new MapCollisionBit());
            }
            MapCollisions[indexAndOrder.Item1].ChangeWalkableTerrain(indexAndOrder.Item2, wakableTerrain);
        }

        /// <summary>
        /// Floor division, so negative heights land in a negative index that every method treats as
        /// outside the list.
        /// </summary>
        private Tuple<int /* index */, int /* rest */> CalculateIndexAndOrderFromHeight(int height)
        {
            var index = height / MapCollisionBit.CollisionAmount;
            var order = height % MapCollisionBit.CollisionAmount;
            // C# division rounds toward zero, so height -1 first gives index 0 and order -1; this
            // step turns that into index -1 and order CollisionAmount - 1. Height CollisionAmount
            // + 2 gives index 1 and order 2.
            if (order < 0)
            {
                order += MapCollisionBit.CollisionAmount;
                index--;
            }
            return  new Tuple<int, int>(index , order);
        }

    }
}
