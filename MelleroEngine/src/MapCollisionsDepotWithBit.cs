/*
 * Holds a fixed X by Z grid of MapCollisionBitsSameXZ columns, all created with the same height,
 * and routes each position-and-height query to the column at that cell. Each query and change
 * method checks the position against the grid first. Reads outside the grid return defaults and
 * writes outside it are ignored. SizeX and SizeZ are read from the array itself, so they always
 * match the grid.
 */
namespace Mellero.Engine
{
    public class MapCollisionsDepotWithBit
    {
        public int SizeX
        {
            get
            {
                return sameXZMapCollisionsWithBit.GetLength(0);
            }
            // The setter does nothing; the size comes only from the constructor.
            private set
            {
            }
        }
        public int SizeZ
        {
            get
            {
                return sameXZMapCollisionsWithBit.GetLength(1);
            }
            private set
            {
            }
        }
        private MapCollisionsDepotWithBit()
        {
        }

        private MapCollisionBitsSameXZ[,] sameXZMapCollisionsWithBit;

        /// <summary>
        /// Each of the lengthX * lengthZ cells gets its own column sized for height, so no cell is
        /// shared or left null.
        /// </summary>
        public MapCollisionsDepotWithBit(int lengthX, int lengthZ , int height)
        {
            sameXZMapCollisionsWithBit =  new MapCollisionBitsSameXZ[lengthX, lengthZ];
            for(int x = 0;x < sameXZMapCollisionsWithBit.GetLength(0); x++)
            {
                for (int z = 0; z < sameXZMapCollisionsWithBit.GetLength(1); z++)
                {
                    sameXZMapCollisionsWithBit[x, z] = new MapCollisionBitsSameXZ(height);
                }
            }
        }

        public int GetMapObjectHeight(int positionX, int positionZ)
        {
            // Outside the grid this gives 0, whereas a column with no matching height gives -1, so
            // a result of 0 does not show whether the position was inside.
            if(positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return 0;
            }
            return sameXZMapCollisionsWithBit[positionX, positionZ].GetMapObjectHeight();
        }

        /// <summary>
        /// No range check: positions outside the grid throw IndexOutOfRangeException. The converter
        /// uses this accessor to read and replace whole columns.
        /// </summary>
        public MapCollisionBitsSameXZ GetMapCollisionBitsSameXZ(int positionX, int positionZ)
        {
            return sameXZMapCollisionsWithBit[positionX, positionZ];
        }

        public bool CanMove(int positionX, int positionZ, int height)
        {

            // Positions outside the grid count as movable, matching the column's default for
            // heights it does not store.
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return true;
            }
            return sameXZMapCollisionsWithBit[positionX, positionZ].CanMove(height);
        }

        public int GetMovableStatus(int positionX, int positionZ , int height)
        {
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return MapCollisionBit.BitContent.MovableStatus.CanMove;
            }
            return sameXZMapCollisionsWithBit[positionX, positionZ].GetMovableStatus(height);
        }

        public void ChangeMovableStatus(int positionX, int positionZ, int height, MapCollisionBit.MovableStatus movableStatus)
        {
            // Writes outside the grid are dropped; inside it, the column grows its list as needed.
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return;
            }
            sameXZMapCollisionsWithBit[positionX, positionZ].ChangeMovableStatus(height , movableStatus);
        }

        public int GetStairStatus(int positionX, int positionZ, int height)
        {
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                // Outside the grid the stair status is 0.
                return 0;
            }
            return sameXZMapCollisionsWithBit[positionX, positionZ].GetStairStatus(height);
        }

        public void ChangeStairStatus(int positionX, int positionZ, int height , MapCollisionBit.StairStatus stairSatus)
        {
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return;
            }
            sameXZMapCollisionsWithBit[positionX, positionZ].ChangeStairStatus(height , stairSatus);
        }

        public bool IsWalkableTerrain(int positionX, int positionZ, int height)
        {
            if (positionX < 0 || positionZ < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return true;
            }
            return sameXZMapCollisionsWithBit[positionX, positionZ].IsWalkableTerrain(height);
        }

        public void ChangeWalkableTerrain(int positionX, int positionZ, int height, MapCollisionBit.WalkableTerrain walkableTerrain)
        {
            // Uses the same bounds as the other methods, checked one axis at a time.
            if (positionX < 0 || positionX > sameXZMapCollisionsWithBit.GetLength(0) - 1)
            {
                return;
            }
            if (positionZ < 0 || positionZ > sameXZMapCollisionsWithBit.GetLength(1) - 1)
            {
                return;
            }
            sameXZMapCollisionsWithBit[positionX, positionZ].ChangeWalkableTerrain(height, walkableTerrain);
        }
    }
}
