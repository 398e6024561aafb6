using XXSharpBrimeTix;
using XXSharpZalvabexMath;
using XXSharpZalvabexPhysics;

namespace XXSharpBrimeTix
{
    /// <summary>
    /// Holds no state, and constructing it does nothing.
    /// </summary>
    class ParticleRoot
    {
        public ParticleRoot()
        {
        }
    }
}
