using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common.Rom;
using SharpZalvabexPhysics;
using Matrix4 = SharpZalvabexMath.Matrix4;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// The collision shapes of a graphic (its physics file): the shapes and the ground they count as.
    /// </summary>
    public class PhysicsSetup : ResourceItem
    {
        public List<CollisionInfo> list = new List<CollisionInfo>();
        public Guid terrainRef;
    }

    /// <summary>
    /// One collision shape: a box (size is its half extents) or a capsule (size.X its radius,
    /// size.Y its height), at position from the node it is attached to.
    /// </summary>
    public class CollisionInfo
    {
        public enum Type { ThingCollision, Rigidbody, StaticBody, Collider, TriggerVolume, INTERNAL_COLLISION, RAYCAST, KINEMATIC, DYNAMIC, STATIC }
        // Unnamed 0 is a box.
        public enum Shape { CAPSULE = 1 }

        public Type type;
        public Shape shape;
        public string name = "";
        public string attachnode = "";
        public Vector3 position;
        public Vector3 size = new Vector3(1, 1, 1);
        public int axis;
        public ResourceRef<RomItem> mesh = new ResourceRef<RomItem>();
        public float mass = 1;
        public float friction = 0.5f;
        public float restitution;
        public float linearDamping;
        public float angularDamping;
        public bool useSixDof;

        public Matrix4 getOffsetMatrix(SharpZalvabexMath.Vector3 scale)
        {
            return Matrix4.translate(position.X * scale.x, position.Y * scale.y, position.Z * scale.z);
        }

        // The entry names no layer of its own, so the caller's group or mask stands.
        public ushort getMaskFromName(ushort defaultMask)
        {
            return defaultMask;
        }

        public RigidBody createRigidBody(PhysicsBase physics, Matrix4 mx, SharpZalvabexMath.Vector3 scale, float mass, bool kinematic, ushort group, ushort mask)
        {
            return createRigidBody(physics, mx, scale, mass, kinematic, group, mask, shape, size, mesh, axis);
        }

        public Collider createCollider(PhysicsBase physics, Matrix4 mx, SharpZalvabexMath.Vector3 scale, ushort group, ushort mask)
        {
            return createCollider(physics, mx, scale, group, mask, shape, size, mesh, axis);
        }

        // Joints between bodies move nothing in a world that does not simulate.
        public void createSixDofConstraint(PhysicsObject target, SharpZalvabexMath.Vector3 scale)
        {
        }

        // A mesh shape is taken as its box of size.
        public static RigidBody createRigidBody(PhysicsBase physics, Matrix4 mx, SharpZalvabexMath.Vector3 scale, float mass, bool kinematic, ushort group, ushort mask,
            Shape shape, Vector3 size, ResourceRef<RomItem> mesh, int axis)
        {
            if (shape == Shape.CAPSULE)
                return physics.createCapsuleRigidBody(size.X * scale.x, size.Y * scale.y, mass, kinematic, mx, group, mask, 1);
            return physics.createBoxRigidBody(size.X * scale.x, size.Y * scale.y, size.Z * scale.z, mass, kinematic, mx, group, mask);
        }

        public static Collider createCollider(PhysicsBase physics, Matrix4 mx, SharpZalvabexMath.Vector3 scale, ushort group, ushort mask,
            Shape shape, Vector3 size, ResourceRef<RomItem> mesh, int axis)
        {
            if (shape == Shape.CAPSULE)
                return physics.createCapsuleCollider(size.X * scale.x, size.Y * scale.y, mx, group, mask, 1);
            return physics.createBoxCollider(size.X * scale.x, size.Y * scale.y, size.Z * scale.z, mx, group, mask);
        }
    }
}
