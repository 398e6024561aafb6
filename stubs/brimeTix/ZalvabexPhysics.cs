// Physics stand-in: the SharpZalvabexPhysics world that brimeTix and the engine name. It simulates
// nothing: it keeps the bodies and colliders it creates, with their groups, matrices, velocities
// and notify targets, and answers ray casts against their shapes (triangle meshes, boxes; capsules
// as their boxes). Sweep tests are answered as ray casts.
using System;
using System.Collections.Generic;
using SharpZalvabexMath;

namespace SharpZalvabexPhysics
{
    /// <summary>
    /// PhysicsBase.add ties each new node to the world's list and a node's Dispose takes it back
    /// out, so a ray cast sees exactly the nodes made and not yet disposed. PhysicsObject only
    /// keeps each attached node with its offset and, on setLocalMatrix, sets every node's matrix to
    /// the object's matrix times that offset. rayCast keeps the hit with the smallest fraction
    /// along the segment, testing triangles or box slabs in each node's own space.
    /// </summary>
    public class PhysicsNotifyTarget : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public class PhysicsNode : IDisposable
    {
        internal PhysicsBase owner;
        internal Matrix4 world = Matrix4.identity();
        internal ushort group, mask;
        // Box half extents; a mesh has its triangles instead.
        internal Vector3 half;
        internal float[] vtx;
        internal ushort[] idx;
        internal int numIndx;
        PhysicsNotifyTarget notifyTarget;
        int fellowId = -1;
        public float friction, restitution;

        public PhysicsNotifyTarget getNotifyTarget() => notifyTarget;
        public void setNotifyTarget(PhysicsNotifyTarget target) => notifyTarget = target;
        public int getFellowId() => fellowId;
        public void setFellowId(int id) => fellowId = id;
        public void setFriction(float f) => friction = f;
        public void setRestitution(float r) => restitution = r;
        public void setWorldMatrix(Matrix4 m) => world = m;
        public Matrix4 getWorldMatrix() => world;
        public PhysicsBase getPhysicsBase() => owner;

        public void setCustomDebugColor(float r, float g, float b)
        {
        }

        public void setDebugVisibilityMask(int mask)
        {
        }

        // Takes the node out of its world.
        public void Dispose()
        {
            owner?.nodes.Remove(this);
            owner = null;
        }

        // The distance along the ray (0 at from, 1 at to) where it enters this shape, with the normal there.
        internal bool intersect(Vector3 from, Vector3 to, out float t, out Vector3 normal)
        {
            Matrix4 inv = Matrix4.inverse(world);
            Vector3 o = transform(inv, from), d = transform(inv, to) - o;
            t = float.MaxValue;
            normal = Vector3.zero;
            if (vtx != null)
            {
                for (int i = 0; i + 2 < numIndx; i += 3)
                {
                    Vector3 a = vertex(idx[i]), b = vertex(idx[i + 1]), c = vertex(idx[i + 2]);
                    Vector3 e1 = b - a, e2 = c - a, p = cross(d, e2);
                    float det = Vector3.dotProduct(e1, p);
                    if (Math.Abs(det) < 1e-9f)
                        continue;
                    Vector3 s = o - a, q = cross(s, e1);
                    float u = Vector3.dotProduct(s, p) / det, v = Vector3.dotProduct(d, q) / det;
                    float tt = Vector3.dotProduct(e2, q) / det;
                    if (u < 0 || v < 0 || u + v > 1 || tt < 0 || tt > 1 || tt >= t)
                        continue;
                    t = tt;
                    normal = Vector3.normalize(cross(e1, e2));
                    if (Vector3.dotProduct(normal, d) > 0)
                        normal = normal * -1;
                }
            }
            else
            {
                // Slabs of the box centred on the node.
                float tmin = 0, tmax = 1;
                float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { half.x, half.y, half.z };
                int axis = -1;
                for (int k = 0; k < 3; k++)
                {
                    if (Math.Abs(dd[k]) < 1e-9f)
                    {
                        if (Math.Abs(oo[k]) > hh[k])
                            return false;
                        continue;
                    }
                    float t1 = (-hh[k] - oo[k]) / dd[k], t2 = (hh[k] - oo[k]) / dd[k];
                    if (t1 > t2) { float w = t1; t1 = t2; t2 = w; }
                    if (t1 > tmin) { tmin = t1; axis = k; }
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax)
                        return false;
                }
                t = tmin;
                if (axis >= 0)
                {
                    float[] n = new float[3];
                    n[axis] = dd[axis] > 0 ? -1 : 1;
                    normal = new Vector3(n[0], n[1], n[2]);
                }
            }
            if (t == float.MaxValue)
                return false;
            // The normal back into the world's axes.
            normal = Vector3.normalize(transform(world, normal) - transform(world, Vector3.zero));
            return true;
        }

        Vector3 vertex(int i) => new Vector3(vtx[i * 3], vtx[i * 3 + 1], vtx[i * 3 + 2]);

        internal static Vector3 cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        internal static Vector3 transform(Matrix4 m, Vector3 p)
        {
            return new Vector3(m.m00 * p.x + m.m10 * p.y + m.m20 * p.z + m.m30,
                m.m01 * p.x + m.m11 * p.y + m.m21 * p.z + m.m31,
                m.m02 * p.x + m.m12 * p.y + m.m22 * p.z + m.m32);
        }
    }

    public class Collider : PhysicsNode
    {
    }

    public class RigidBody : PhysicsNode
    {
        Vector3 linearVelocity, angularVelocity, gravity = new Vector3(0, -9.8f, 0);
        public float positionDamping, angularDamping;
        public bool active = true;

        public Vector3 getLinearVelocity() => linearVelocity;
        public void setAngularVelocity(Vector3 v) => angularVelocity = v;
        public void setGravity(Vector3 g) => gravity = g;
        public void setPositionDamping(float d) => positionDamping = d;
        public void setAngularDamping(float d) => angularDamping = d;
        public void activate(bool force) => active = true;
        public void disableDeactivate() => active = true;

        // Only the axes set in factor take the new velocity.
        public void setLinearVelocity(Vector3 v, Vector3 factor)
        {
            linearVelocity = new Vector3(factor.x != 0 ? v.x : linearVelocity.x, factor.y != 0 ? v.y : linearVelocity.y, factor.z != 0 ? v.z : linearVelocity.z);
        }

        public void setLinearVelocity(Vector3 v)
        {
            linearVelocity = v;
        }

        public void clearForces()
        {
        }

        public void applyCentralForce(Vector3 force)
        {
        }
    }

    public class Vehicle
    {
        readonly RigidBody body;

        internal Vehicle(RigidBody body)
        {
            this.body = body;
        }

        public RigidBody getRigidBody() => body;
    }

    /// <summary>
    /// The bodies attached to one object (a model, a character), each at an offset from the
    /// object's matrix; the object has no bones, so every node is at the object's matrix.
    /// </summary>
    public class PhysicsObject : IDisposable
    {
        class Attached
        {
            public PhysicsNode node;
            public Matrix4 offset;
        }

        readonly List<Attached> attached = new List<Attached>();
        Matrix4 local = Matrix4.identity();
        public uint displayID;

        public PhysicsObject()
        {
        }

        public PhysicsObject(PhysicsBase physics)
        {
        }

        public void addRigidBody(RigidBody body, string node, Matrix4 offset, string name, bool control = false)
        {
            attached.Add(new Attached { node = body, offset = offset });
        }

        public void addCollider(Collider collider, string node, Matrix4 offset, string name)
        {
            attached.Add(new Attached { node = collider, offset = offset });
        }

        public Matrix4 getNodeWorldMatrix(string node) => local;

        public void setLocalMatrix(Matrix4 m)
        {
            local = m;
            resetRigidBodyPosition();
        }

        public void resetRigidBodyPosition()
        {
            foreach (var a in attached)
                a.node.setWorldMatrix(local * a.offset);
        }

        public void setDisplayID(uint id) => displayID = id;

        public void clearPhysics()
        {
            foreach (var a in attached)
                a.node.Dispose();
            attached.Clear();
        }

        public void Dispose()
        {
            clearPhysics();
        }
    }

    /// <summary>
    /// The world: every body and collider created here until it is disposed.
    /// </summary>
    public class PhysicsBase
    {
        internal readonly List<PhysicsNode> nodes = new List<PhysicsNode>();
        int locks;

        T add<T>(T node, Matrix4 mx, ushort group, ushort mask) where T : PhysicsNode
        {
            node.owner = this;
            node.world = mx;
            node.group = group;
            node.mask = mask;
            nodes.Add(node);
            return node;
        }

        public Collider createTriMeshCollider(float[] vtx, ushort[] idx, Matrix4 mx, Vector3 scale, ushort group, ushort mask, int numVert, int numIndx)
        {
            var c = add(new Collider(), mx * Matrix4.scale(scale.x, scale.y, scale.z), group, mask);
            c.vtx = vtx;
            c.idx = idx;
            c.numIndx = numIndx;
            return c;
        }

        public RigidBody createBoxRigidBody(float hx, float hy, float hz, float mass, bool kinematic, Matrix4 mx, ushort group, ushort mask)
        {
            return add(new RigidBody { half = new Vector3(hx, hy, hz) }, mx, group, mask);
        }

        public RigidBody createCapsuleRigidBody(float radius, float height, float mass, bool kinematic, Matrix4 mx, ushort group, ushort mask, float margin)
        {
            return add(new RigidBody { half = new Vector3(radius, height / 2 + radius, radius) }, mx, group, mask);
        }

        public Collider createBoxCollider(float hx, float hy, float hz, Matrix4 mx, ushort group, ushort mask)
        {
            return add(new Collider { half = new Vector3(hx, hy, hz) }, mx, group, mask);
        }

        public Collider createCapsuleCollider(float radius, float height, Matrix4 mx, ushort group, ushort mask, float margin)
        {
            return add(new Collider { half = new Vector3(radius, height / 2 + radius, radius) }, mx, group, mask);
        }

        // The car's body is a box of the given size at the given place; its wheels are not kept.
        public Vehicle createVehicle(float sizeX, float sizeY, float sizeZ, float wheelWidth, float wheelLength, float friction, float wheelRadius, float connectionHeight,
            float engineForce, float brakeForce, float mass, float offsetX, float offsetY, float offsetZ, float x, float y, float z, float restY)
        {
            return new Vehicle(createBoxRigidBody(sizeX / 2, sizeY / 2, sizeZ / 2, mass, false, Matrix4.translate(x, y, z), 16, 0xffff));
        }

        public void lockUpdate() => locks++;
        public void unlockUpdate() => locks--;

        /// <summary>
        /// The nearest node the segment from-to meets whose group is in mask, skipping the caster
        /// (ignore), nodes that do not collide with colType and nodes of the same fellowId.
        /// </summary>
        public bool rayCast(Vector3 from, Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget ignore = null, ushort colType = 0, int fellowId = -1)
        {
            float best = float.MaxValue;
            foreach (var node in nodes)
            {
                if ((node.group & mask) == 0 || (colType != 0 && (node.mask & colType) == 0))
                    continue;
                if ((ignore != null && node.getNotifyTarget() == ignore) || (fellowId >= 0 && node.getFellowId() == fellowId))
                    continue;
                if (!node.intersect(from, to, out float t, out Vector3 normal) || t >= best)
                    continue;
                best = t;
                hit.node = node;
                hit.normal = normal;
                hit.position = from + (to - from) * t;
                hit.distance = (to - from).length() * t;
            }
            return best != float.MaxValue;
        }

        public bool convexSweepTest(float radius, float margin, Vector3 from, Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget ignore, ushort colType, int fellowId)
        {
            return rayCast(from, to, mask, hit, ignore, colType, fellowId);
        }
    }
}
