/*
 * Plane stored as normal and distance; points on it satisfy dot(normal, p) = distance.
 */
namespace SharpZalvabexMath
{
    unsafe class Plane
    {
        public Vector3 normal;
        public float distance = 0.0F;

        public Plane(float nx, float ny, float nz, float pd)
        {
            normal.x = nx;
            normal.y = ny;
            normal.z = nz;
            distance = pd;
        }

        public Plane()
        {
            distance = 0.0F;
        }

        public float distanceTo(Vector3 point)
        {
            // Signed offset: normal (0,1,0), distance 2, point (5,3,0) gives 3 - 2 = 1.
            double a = Vector3.dotProduct(normal, point);
            return (float)(a - distance);
        }
    }
}
