/*
 * Creates physics colliders and rigid bodies for a map object from its graphics resource, attaches
 * them to the target PhysicsObject and returns each one that was created. When the resource uses
 * internal collision, one collider built from gfx.internalCollision is attached to the root node
 * and the setup entries are skipped. Otherwise each PhysicsSetup entry becomes a collider (raycast
 * and internal-collision types) or a rigid body (other types). A second pass then adds six-dof
 * constraints for dynamic entries that request them.
 */
using System;
using SharpZalvabexPhysics;
using SharpZalvabexMath;
using Mellero.Common.Resource;
using System.Collections.Generic;

namespace Mellero.Engine
{
    public class MapObjectCollisionBuilder
    {
        internal const float MINIMUM_BOX_HEIGHT = 0.1f;

        public static List<PhysicsNode> createDatailed(PhysicsBase physics, GfxResourceBase gfx,
            Vector3 scale, PhysicsObject target, PhysicsNotifyTarget notify, Matrix4? offset = null,
            ushort group = 0, ushort mask = 0, bool forceSetOffset = false)
        {
            List<PhysicsNode> ret = new List<PhysicsNode>();

            // A null target yields an empty list, with nothing created.
            if (target == null)
            {
                return ret;
            }

            if (offset == null)
            {
                offset = Matrix4.identity();
            }

            PhysicsSetup setup;
            setup = gfx.physicsId.getResource(null) as PhysicsSetup;

            // With no setup and no internal collision there is nothing to build.
            if (setup == null)
            {
                if (!gfx.useInternalCollision)
                {
                    return ret;
                }
            }

            // A zero mask replaces both group and mask, so a group passed without a mask is
            // ignored. The object then joins MAP_OBJECT and uses the inverted MAP_OBJECT mask.
            if (mask == 0)
            {
                group = (ushort)CollisionType.MAP_OBJECT;
                mask = CollisionUtil.getInverted(CollisionType.MAP_OBJECT);
            }

            if (gfx.useInternalCollision)
            {
                GfxResourceBase.InternalCollision info = gfx.internalCollision;
                Collider collider = CollisionInfo.createCollider(physics, offset.Value, scale, group, mask, info.shape, info.size, info.mesh, info.axis);
                // This is the offset times the internal collision's scale-aware offset. It is used
                // for attaching and, with forceSetOffset, as the world matrix.
                Matrix4 coliderOffset = offset.Value * info.getOffsetMatrix(scale);
                if (collider != null)
                {
                    target.addCollider(collider, "_root", coliderOffset, "noname");
                    collider.setNotifyTarget(notify);
                    collider.setFriction(10);
                    collider.setCustomDebugColor(0, 0, 1);
                    collider.setDebugVisibilityMask(1);
                    // Only this branch uses forceSetOffset.
                    if (forceSetOffset)
                    {
                        collider.setWorldMatrix(coliderOffset);
                    }
                    ret.Add(collider);
                }

                // Returning here means no setup entry adds a collider when internal collision is
                // used.
                return ret;
            }

            if (setup != null)
            {
                foreach (CollisionInfo info in setup.list)
                {
                    // Creation places each body at offset * node world matrix * entry offset.
                    // Attachment instead passes offset * entry offset relative to attachnode.
                    Matrix4 collisionMatrix = target.getNodeWorldMatrix(info.attachnode);
                    collisionMatrix = collisionMatrix.scaleIdentity();

                    bool isInternalCollisionItem = (info.type == CollisionInfo.Type.INTERNAL_COLLISION);
                    if (info.type == CollisionInfo.Type.RAYCAST 
                        || isInternalCollisionItem)
                    {
                        if (!isInternalCollisionItem || !gfx.useInternalCollision)
                        {
                            Collider collider = info.createCollider(physics, offset.Value * collisionMatrix * info.getOffsetMatrix(scale), scale, group, mask);
                            // Creation can return null; such entries are skipped, so the result
                            // may hold fewer items than setup.list.
                            if (collider != null)
                            {
                                target.addCollider(collider, info.attachnode, offset.Value * info.getOffsetMatrix(scale), info.name);
                                collider.setNotifyTarget(notify);
                                collider.setFriction(10);
                                collider.setCustomDebugColor(0, 0, 1);
                                collider.setDebugVisibilityMask(1);
                                ret.Add(collider);
                            }
                        }
                    }
                    else
                    {
                        // Every other type becomes a rigid body with the entry's mass; only
                        // KINEMATIC entries are created kinematic.
                        bool isKinematic = info.type == CollisionInfo.Type.KINEMATIC;
                        RigidBody rigidBody = info.createRigidBody(physics, offset.Value * collisionMatrix * info.getOffsetMatrix(scale), scale, info.mass, isKinematic, group, mask);
                        if (rigidBody != null)
                        {
                            target.addRigidBody(rigidBody, info.attachnode, offset.Value * info.getOffsetMatrix(scale), info.name);
                            rigidBody.setNotifyTarget(notify);
                            rigidBody.setFriction(10);
                            rigidBody.setCustomDebugColor(0, 0, 1);
                            rigidBody.setDebugVisibilityMask(1);
                            ret.Add(rigidBody);
                        }
                    }
                }

                // Runs after the first loop has attached all its bodies to target. Constraints are
                // not added to the returned list.
                foreach (CollisionInfo info in setup.list)
                {
                    if (info.type == CollisionInfo.Type.DYNAMIC
                        && info.useSixDof)
                    {
                        info.createSixDofConstraint(target, scale);
                    }
                }
            }
            return ret;
        }
    }
}
