/*
 * Base for physics notify targets tied to a map character: subclasses return the character and its
 * terrain reference through two overridable getters.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

using Microsoft.Xna.Framework;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using Mellero.Common.GameData;
using Mellero.Common;

namespace Mellero.Engine
{
    public class MapCharacterColliderHandler : PhysicsNotifyTarget
    {
        public virtual MapCharacter MapChr { get; }
        public virtual Guid TerrainRef { get; }
    }
}
