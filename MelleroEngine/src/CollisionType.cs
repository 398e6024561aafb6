namespace Mellero.Engine
{
    /// <summary>
    /// Collision groups as bits: the terrain builds its floor in 1, slopes in 2 and water and
    /// blocked cells in 8; map objects are in 4.
    /// </summary>
    public enum CollisionType : ushort
    {
        MAP_OBJECT = 4,
        MAP_WATER = 8,
        MAP_ALL = 15,
        PLAYER = 16,
        EVENT = 32,
    }
}
