/*
 * An integer x, y, z position compared field by field; Zero is the all-zero default.
 */
namespace Mellero.Engine
{
    /// <summary>
    /// A whole-number map position.
    /// </summary>
    public struct Vector3Int
    {
        public int X, Y, Z;

        public static Vector3Int Zero => new Vector3Int();

        public static bool operator ==(Vector3Int a, Vector3Int b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3Int v && this == v;
        /// <summary>
        /// Mixes the fields by multiplying by 397 and XOR, so equal positions hash alike.
        /// </summary>
        public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
    }
}
