/*
 * Empty class with only a no-argument constructor and no state.
 */
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    class ParticleRoot
    {
        public ParticleRoot()
        {
        }
    }
}
