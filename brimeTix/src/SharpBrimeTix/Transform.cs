/*
 * Groups translate, rotate and scale vectors for an object's placement; copyFrom overwrites all
 * three from another Transform.
 */
using SharpZalvabexMath;
using static SharpZalvabexMath.Vector3;

namespace SharpBrimeTix
{
    class Transform
    {
        public Vector3 translate;
        public Vector3 rotate;
        public Vector3 scale;

        public Transform(Vector3 translate, Vector3 rotate, Vector3 scale)
        {
            this.translate = translate;
            this.rotate = rotate;
            this.scale = scale;
        }

        /// <summary>
        /// A null t throws NullReferenceException before any field changes.
        /// </summary>
        public void copyFrom(Transform t)
        {
            translate = t.translate;
            rotate = t.rotate;
            scale = t.scale;
        }
    }
}
