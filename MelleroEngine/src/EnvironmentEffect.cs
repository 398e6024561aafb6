/*
 * Manages the map's optional environment particle effect. The constructor looks up the particle
 * set for the map in the catalog and creates an instance bound to the map's display. The first
 * Draw starts that instance with the particle's prewarm value, and later calls only move it to the
 * given position.
 */
using SharpBrimeTix;
using SharpZalvabexMath;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

using Vector3 = SharpZalvabexMath.Vector3;
using Vector4 = SharpZalvabexMath.Vector4;

namespace Mellero.Engine
{
    class EnvironmentEffect
    {
        public ParticleInstance env;
        public bool inited = false;
        private float prewarm = 0.0f;

        public EnvironmentEffect(MapData owner)
        {
            // With an empty GUID, or a catalog item that isn't a Particle, env stays null and Draw
            // returns at once.
            if (owner.mapRom.envEffectGuid != System.Guid.Empty)
            {
                Particle particle = Catalog.sInstance.getItemFromGuid(owner.mapRom.envEffectGuid) as Particle;
                if (particle != null)
                {
                    env = particle.getParticleInstance(0);
                    env.setDisplayID(owner.displayID);
                    env.setPickupID(0);
                    prewarm = particle.prewarm;
                }
            }
        }

        public void Reset()
        {
            if (env != null)
            {
                env.Release();
            }
        }

        internal void Draw(Render scn, Vector3 pos)
        {
            if (env == null) {
                return;
            }

            Matrix4 matrix = Matrix4.translate(pos.x, pos.y, pos.z);
            // The inited flag keeps start to a single call; it runs on the first drawn frame,
            // using the prewarm value captured in the constructor.
            if (!inited)
            {
                env.start(matrix, prewarm);
                inited = true;
            }
            env.setPosture(matrix);
        }
    }
}
