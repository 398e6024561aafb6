namespace Mellero.Engine
{
    /// <summary>
    /// One word of a map cell's height layers: CollisionAmount consecutive heights, each in
    /// BITS_PER_HEIGHT bits (two for how it can be passed, one for a stair, one set when its
    /// ground cannot be walked). An all-zero layer can be walked and passed.
    /// </summary>
    public class MapCollisionBit
    {
        const int BITS_PER_HEIGHT = 4;
        public const int CollisionAmount = 32 / BITS_PER_HEIGHT;

        const int MOVABLE_MASK = 3;
        const int STAIR_BIT = 4;
        const int UNWALKABLE_BIT = 8;

        public enum MovableStatus
        {
            CanMove = BitContent.MovableStatus.CanMove,
            CantMoveOverTheMapObjectCheckedStandble = BitContent.MovableStatus.CantMoveOverTheMapObjectCheckedStandble,
        }

        public enum StairStatus
        {
            NotStair,
            Stair,
        }

        public enum WalkableTerrain
        {
            Walkable,
            NotWalkable,
        }

        /// <summary>
        /// The values GetMovableStatus returns.
        /// </summary>
        public static class BitContent
        {
            public static class MovableStatus
            {
                public const int CanMove = 0;
                // Blocked by a map object whose top can be stood on.
                public const int CantMoveOverTheMapObjectCheckedStandble = 1;
            }
        }

        public int CollisionsBit
        {
            get;
            private set;
        }

        public MapCollisionBit()
        {
        }

        public MapCollisionBit(int collisionsBit)
        {
            CollisionsBit = collisionsBit;
        }

        int get(int order)
        {
            return (CollisionsBit >> (order * BITS_PER_HEIGHT)) & ((1 << BITS_PER_HEIGHT) - 1);
        }

        void set(int order, int mask, int value)
        {
            int shift = order * BITS_PER_HEIGHT;
            CollisionsBit = (CollisionsBit & ~(mask << shift)) | ((value & mask) << shift);
        }

        public int GetMovableStatus(int order)
        {
            return get(order) & MOVABLE_MASK;
        }

        public bool CanMove(int order)
        {
            return GetMovableStatus(order) == BitContent.MovableStatus.CanMove;
        }

        public void ChangeMovableStatus(int order, MovableStatus movableStatus)
        {
            set(order, MOVABLE_MASK, (int)movableStatus);
        }

        public int GetStairStatus(int order)
        {
            return (get(order) & STAIR_BIT) != 0 ? (int)StairStatus.Stair : (int)StairStatus.NotStair;
        }

        public void ChangeStairStatus(int order, StairStatus stairStatus)
        {
            set(order, STAIR_BIT, stairStatus == StairStatus.Stair ? STAIR_BIT : 0);
        }

        public bool IsWalkableTerrain(int order)
        {
            return (get(order) & UNWALKABLE_BIT) == 0;
        }

        public void ChangeWalkableTerrain(int order, WalkableTerrain walkableTerrain)
        {
            set(order, UNWALKABLE_BIT, walkableTerrain == WalkableTerrain.NotWalkable ? UNWALKABLE_BIT : 0);
        }
    }
}
