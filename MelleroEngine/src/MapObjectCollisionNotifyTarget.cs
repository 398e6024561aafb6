/*
 * Copies the walkable override from a notify target that is a map object instance, and stores a
 * terrain reference.
 */
using System;

namespace Mellero.Engine {
	public class MapObjectCollisionNotifyTarget : MapObjectCollisionNotifyTargetBase {
		public MapObjectCollisionNotifyTarget(SharpZalvabexPhysics.PhysicsNotifyTarget notify, Guid terrainRef) {
			var instance = notify as MapObjectInstance;
			// Null targets, or targets that are not a MapObjectInstance, get false.
			isOverrideWalkable = (instance != null) ? instance.isOverrideWalkable : false;
			this.terrainRef = terrainRef;
		}

	}
}
