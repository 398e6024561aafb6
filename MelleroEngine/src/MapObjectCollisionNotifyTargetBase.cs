/*
 * Extends PhysicsNotifyTarget with a walkability override flag, false by default, and a terrain
 * reference Guid.
 */
using System;
using SharpZalvabexPhysics;
using SharpZalvabexMath;
using Mellero.Common.Resource;

namespace Mellero.Engine
{
    public class MapObjectCollisionNotifyTargetBase : PhysicsNotifyTarget
    {
        public bool isOverrideWalkable = false;
        public Guid terrainRef = new Guid();
    }
}
