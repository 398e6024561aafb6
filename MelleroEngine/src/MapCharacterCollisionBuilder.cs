using System;
using System.Collections.Generic;
using System.Linq;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Event.Sheet;
using xna = Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// キャラクターの剛体／コリジョンを組み立てるヘルパ。
    /// </summary>
    public class MapCharacterCollisionBuilder
    {
        /// <summary>
        /// 物理セットアップのうち ThingCollision 以外の剛体／コリジョンと
        /// 六自由度コンストレイントを生成する。
        /// </summary>
        public static void buildPhysicsExceptControl(
            MapCharacter self,
            PhysicsBase phys,
            PhysicsObject po,
            Vector3 scl,
            PhysicsSetup setup,
            ushort colType,
            ushort colMask)
        {
            // A null setup builds nothing and leaves po unchanged.
            if (setup == null)
            {
                return;
            }

            // First pass: creates every rigid body, static body, collider and trigger volume in
            // the setup and registers each on po under its attach bone.
            foreach (CollisionInfo i in setup.list)
            {
                string bone = i.attachnode;
                Matrix4 offset = i.getOffsetMatrix(scl);

                // ThingCollision entries are skipped here. buildPhysicsControl,
                // createRigidBodyImpl and createColliderImpl build those instead.
                if (i.type != CollisionInfo.Type.ThingCollision)
                {
                    Matrix4 bonemx = po.getNodeWorldMatrix(i.attachnode);
                    // The bone matrix goes through scaleIdentity before it is combined with
                    // offset, because offset was already built from scl by getOffsetMatrix.
                    bonemx = bonemx.scaleIdentity();
                    if (i.type == CollisionInfo.Type.Rigidbody ||
                        i.type == CollisionInfo.Type.StaticBody)
                    {
                        // StaticBody and Rigidbody share this path, and only the static flag
                        // differs. colType and colMask are not used directly: each is first turned
                        // into a mask by the entry's getMaskFromName.
                        RigidBody r = i.createRigidBody(phys, bonemx * offset, scl, i.mass, i.type == CollisionInfo.Type.StaticBody, i.getMaskFromName(colType), i.getMaskFromName(colMask));
                        // If creation returns null, the entry is skipped silently and nothing is
                        // added to po.
                        if (r != null)
                        {
                            // The body is kept on po relative to its bone by the same offset that
                            // placed it. The final false differs from the true passed for the
                            // "_root" body in createRigidBodyImpl.
                            po.addRigidBody(r, bone, offset, i.name, false);
                            r.disableDeactivate();
                            r.setNotifyTarget(self);
                            // The fellow id comes from self's rom through CollisionUtil. self is
                            // null-checked here with ?. while setNotifyTarget receives self as is.
                            r.setFellowId(CollisionUtil.getFellowId(self?.rom));
                            // All bodies built in this file use the same red debug color and debug
                            // visibility mask 4.
                            r.setCustomDebugColor(1, 0, 0);
                            r.setDebugVisibilityMask(4);
                            r.setFriction(i.friction);
                            r.setRestitution(i.restitution);
                            // Linear and angular damping are applied only to rigid and static
                            // bodies. The collider branch below sets only friction and
                            // restitution.
                            r.setPositionDamping(i.linearDamping);
                            r.setAngularDamping(i.angularDamping);
                        }
                    }
                    else if (i.type == CollisionInfo.Type.Collider ||
                        i.type == CollisionInfo.Type.TriggerVolume)
                    {
                        // Colliders and trigger volumes take no mass or static flag. Their masks
                        // are derived by getMaskFromName just as for rigid bodies.
                        Collider c = i.createCollider(phys, bonemx * i.getOffsetMatrix(scl), scl, i.getMaskFromName(colType), i.getMaskFromName(colMask));
                        if (c != null)
                        {
                            po.addCollider(c, bone, offset, i.name);
                            c.setNotifyTarget(self);
                            c.setFellowId(CollisionUtil.getFellowId(self?.rom));
                            c.setCustomDebugColor(1, 0, 0);
                            c.setDebugVisibilityMask(4);
                            c.setFriction(i.friction);
                            c.setRestitution(i.restitution);
                        }
                    }
                }
            }

            // 六自由度を使う RigidBody のコンストレイントを作成する
            foreach (CollisionInfo i in setup.list)
            {
                // Second pass: it runs only after the first loop has registered every body of the
                // setup on po. Each Rigidbody entry with useSixDof gets its constraint at that
                // point.
                if (i.type == CollisionInfo.Type.Rigidbody)
                {
                    if (i.useSixDof)
                    {
                        i.createSixDofConstraint(po, scl);
                    }
                }
            }
        }

        /// <summary>
        /// 物理セットアップの ThingCollision のうち、startIndex 番目以降のコリジョンを生成する。
        /// </summary>
        public static void buildPhysicsControl(
            int startIndex,
            MapCharacter self,
            PhysicsObject po,
            Vector3 scl,
            PhysicsSetup setup,
            ushort colType,
            ushort colMask)
        {
            if (setup == null)
            {
                return;
            }
            // Counts only ThingCollision entries, and only while they are being skipped. Once it
            // reaches startIndex it stops changing, so every later ThingCollision is built.
            int i = 0;
            foreach (CollisionInfo cInfo in setup.list)
            {
                string bone = cInfo.attachnode;
                Matrix4 offset = cInfo.getOffsetMatrix(scl);

                // Unlike buildPhysicsExceptControl, this bone matrix is used without
                // scaleIdentity.
                Matrix4 bonemx = po.getNodeWorldMatrix(cInfo.attachnode);

                if (cInfo.type == CollisionInfo.Type.ThingCollision)
                {
                    // Example: with startIndex 2 and ThingCollisions A, B, C, A raises i to 1 and
                    // B raises it to 2; only C gets a collider. With startIndex 0, all are built.
                    if (i < startIndex)
                    {
                        i++;
                        continue;
                    }
                    // The collider is created in self.physics, not in a separately passed physics
                    // object. colType and colMask are passed as given, not through
                    // getMaskFromName.
                    Collider c = cInfo.createCollider(self.physics, bonemx * offset, scl, colType, colMask);
                    if (c != null)
                    {
                        po.addCollider(c, bone, offset, cInfo.name);
                        c.setNotifyTarget(self);
                        c.setFellowId(CollisionUtil.getFellowId(self?.rom));
                        // Friction is forced to 0 here regardless of the entry's friction value.
                        c.setFriction(0);
                        c.setCustomDebugColor(1, 0, 0);
                        c.setDebugVisibilityMask(4);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the single root rigid body for self and returns it. Cases are tried in order:
        /// custom area box (unless forceCapsule), small default box, internal collision, first
        /// ThingCollision of the physics setup. If none produced a body, a capsule is built. Every
        /// path sets mdlToRbOffset and then rbToMdlOffset as its inverse.
        /// </summary>
        internal static RigidBody createRigidBodyImpl(
            PhysicsObject po,
            RomItem grp,
            MapCharacter self,
            ushort colType,
            ushort colMask,
            bool forceCapsule,
            float minY)
        {
            RigidBody r = null;
            // grp must be null or a GfxResourceBase, since this cast throws for any other type.
            GfxResourceBase res = (GfxResourceBase)grp;

            Matrix4 mx = Matrix4.identity();

            string name = "noname";

            // A null area counts as not custom.
            if ((self.collisionStatus.area?.useCustom ?? false)
                && !forceCapsule)
            {
                xna.Vector3 scl = self.getScale();
                var area = self.collisionStatus.area;
                // The model-to-body offset uses the full scale, so it lifts the body by half the
                // area height. The box position and sizes below use the halved scale.
                self.collisionStatus.mdlToRbOffset = Matrix4.translate(0, area.height * scl.Y * 0.5f, 0);
                scl /= 2;
                mx = Matrix4.translate(self.pos.X, self.pos.Y + area.height * scl.Y, self.pos.Z);
                r = self.physics.createBoxRigidBody(area.xWidth * scl.X, area.height * scl.Y, area.zWidth * scl.Z, 1, false, mx, colType, colMask);

                mx = Matrix4.translate(0, area.height * scl.Y, 0);
                // Example: area 1 × 2 × 1 at scale 1 gives the vector (0.5, 1, 0.5), whose length
                // is about 1.22. That makes radius at least about 0.61.
                self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, new Vector3(area.xWidth * scl.X, area.height * scl.Y, area.zWidth * scl.Z).length() / 2);
            }
            else if ((grp == null ||
                (res.gfxResourceId.getResource() == null && !res.useInternalCollision
                    && res.physicsId.getResource() == null))
                && colType != 16)
            {
                // A fixed 0.125 per axis, independent of self's scale. The body sits minY + 0.125
                // above self.pos.
                xna.Vector3 scl = new xna.Vector3(0.25f, 0.25f, 0.25f) / 2;
                self.collisionStatus.mdlToRbOffset = Matrix4.translate(0, minY + scl.Y, 0);
                mx = Matrix4.translate(self.pos.X, self.pos.Y + minY + scl.Y, self.pos.Z);
                r = self.physics.createBoxRigidBody(scl.X, scl.Y, scl.Z, 1, false, mx, colType, colMask);
                mx = Matrix4.translate(0, minY + scl.Y, 0);
            }
            else if (grp is GfxResourceBase)
            {
                GfxResourceBase res2 = (GfxResourceBase)grp;
                PhysicsSetup setup = ((GfxResourceBase)grp).physicsId.getResource() as PhysicsSetup;

                xna.Vector3 scl = self.getScale();

                // Internal collision takes priority over a physics setup on the same resource.
                if (res2.useInternalCollision)
                {
                    var ic = res2.internalCollision;
                    var shape = ic.shape;
                    r = CollisionInfo.createRigidBody(self.physics, Matrix4.identity(),
                        new Vector3(scl.X, scl.Y, scl.Z),
                        1, false, colType, colMask,
                        ic.shape, ic.size, ic.mesh, ic.axis);
                    // The body is created at identity; mx and mdlToRbOffset both become the
                    // internal collision's offset. mx is later used as the attach offset on po.
                    mx = self.collisionStatus.mdlToRbOffset = ic.getOffsetMatrix(new Vector3(scl.X, scl.Y, scl.Z));

                    self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, ic.size.X * scl.X);

                    self.collisionStatus.terrainRef = ic.terrainRef;

                    // Registers the footstep sound of the terrain referenced by the collision, if
                    // one resolves.
                    PushStepSound(ic.terrainRef);
                }
                else if (setup != null && setup.list.Count > 0)
                {
                    self.collisionStatus.terrainRef = setup.terrainRef;

                    PushStepSound(setup.terrainRef);

                    // Only the first ThingCollision is used. If its body cannot be created the
                    // loop stops, and r stays null, so the capsule fallback runs.
                    foreach (CollisionInfo i in setup.list)
                    {
                        if (i.type == CollisionInfo.Type.ThingCollision)
                        {
                            r = i.createRigidBody(self.physics, Matrix4.identity(),
                                new Vector3(scl.X, scl.Y, scl.Z),
                                i.mass, false, colType, colMask);
                            if (r == null)
                            {
                                break;
                            }
                            // The body is placed in the world at self.pos raised by scl.Y. mx is
                            // then reused as the local offset for registration on po.
                            mx = Matrix4.translate(self.pos.X, self.pos.Y + scl.Y, self.pos.Z);
                            r.setWorldMatrix(mx);
                            mx = i.getOffsetMatrix(new Vector3(scl.X, scl.Y, scl.Z));
                            var shape = i.shape;
                            self.collisionStatus.mdlToRbOffset = mx;
                            // This entry's name replaces "noname" when the body is registered
                            // below.
                            name = i.name;

                            self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, i.size.X * scl.X);
                            break;
                        }
                    }
                }
            }
            if (r == null)
            {
                xna.Vector3 scl = self.getScale();

                // Example: scale (1, 2, 1) with radius 0 gives radius 0.25 and capsule height 2 −
                // 0.5 = 1.5, placed minY + 1.5 above the model.
                self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, scl.X / 4);

                float height = scl.Y - self.collisionStatus.radius * 2;

                mx = Matrix4.translate(0, minY + height, 0);
                self.collisionStatus.mdlToRbOffset = mx;

                const int DEFAULT_MARGIN = 1;
                r = self.physics.createCapsuleRigidBody(self.collisionStatus.radius, height, 1, false, mx, colType, colMask, DEFAULT_MARGIN);
            }

            // Stored so positions can be mapped back from the body to the model.
            self.collisionStatus.rbToMdlOffset = Matrix4.inverse(self.collisionStatus.mdlToRbOffset);
            // Every path attaches the body to "_root" using whatever mx the chosen case left as
            // its local offset.
            po.addRigidBody(r, "_root", mx, name, true);
            r.setCustomDebugColor(1, 0, 0);
            r.setDebugVisibilityMask(4);

            return r;
        }

        /// <summary>
        /// fullCreate=true の場合は物理セットアップ内のすべての ThingCollision からコリジョンを生成する。
        /// </summary>
        internal static List<Collider> createColliderImpl(
            RomItem grp,
            MapCharacter self,
            ushort colType,
            ushort colMask,
            bool fullCreate = false)
        {
            // Returns the colliders for self. The case order matches createRigidBodyImpl, but
            // there is no forceCapsule, and offsets go to fixedPhysicsOffset(s) instead of
            // mdlToRbOffset.
            List<Collider> ret = new List<Collider>();

            GfxResourceBase res = (GfxResourceBase)grp;

            if (self.collisionStatus.area?.useCustom ?? false)
            {
                xna.Vector3 scl = self.getScale();
                var area = self.collisionStatus.area;
                scl /= 2;
                self.collisionStatus.fixedPhysicsOffset = Matrix4.translate(0, area.height * scl.Y, 0);
                Matrix4 offset = Matrix4.translate(0, area.height * scl.Y, 0);
                ret.Add(self.physics.createBoxCollider(area.xWidth * scl.X, area.height * scl.Y, area.zWidth * scl.Z, offset, colType, colMask));
                self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, new Vector3(area.xWidth * scl.X, area.height * scl.Y, area.zWidth * scl.Z).length() / 2);
            }
            else if ((grp == null ||
                (res.gfxResourceId.getResource() == null && !res.useInternalCollision
                    && res.physicsId.getResource() == null))
                && self.rom != null)
            {
                xna.Vector3 scl = self.getScale();
                scl /= 2;
                self.collisionStatus.fixedPhysicsOffset = Matrix4.translate(0, scl.Y, 0);
                Matrix4 offset = Matrix4.translate(0, scl.Y, 0);
                ret.Add(self.physics.createBoxCollider(scl.X, scl.Y, scl.Z, offset, colType, colMask));
                // Here radius is overwritten rather than raised with Math.Max. Example: scale (1,
                // 1, 1) halves to (0.5, 0.5, 0.5), giving radius of about 0.43.
                self.collisionStatus.radius = new Vector3(scl.X, scl.Y, scl.Z).length() / 2;
            }
            else if (grp is GfxResourceBase)
            {
                GfxResourceBase res2 = (GfxResourceBase)grp;
                PhysicsSetup setup = ((GfxResourceBase)grp).physicsId.getResource() as PhysicsSetup;

                xna.Vector3 scl = self.getScale();

                if (res2.useInternalCollision)
                {
                    var ic = res2.internalCollision;
                    var collider = CollisionInfo.createCollider(self.physics,
                        Matrix4.identity(),
                        new Vector3(scl.X, scl.Y, scl.Z),
                        colType, colMask,
                        ic.shape, ic.size, ic.mesh, ic.axis);
                    if (collider != null)
                    {
                        ret.Add(collider);
                    }

                    self.collisionStatus.fixedPhysicsOffset = ic.getOffsetMatrix(new Vector3(scl.X, scl.Y, scl.Z));
                    self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, ic.size.X * scl.X);

                    self.collisionStatus.terrainRef = ic.terrainRef;
                    PushStepSound(ic.terrainRef);
                }
                else if (setup != null && setup.list.Count > 0)
                {
                    self.collisionStatus.terrainRef = setup.terrainRef;

                    PushStepSound(setup.terrainRef);

                    if (fullCreate)
                    {
                        // In full mode the offsets list is rebuilt from scratch, keeping one
                        // offset per created collider in the same order as ret.
                        self.collisionStatus.fixedPhysicsOffsets.Clear();
                    }

                    foreach (CollisionInfo i in setup.list)
                    {
                        if (i.type == CollisionInfo.Type.ThingCollision)
                        {
                            Collider c = i.createCollider(self.physics, Matrix4.identity(),
                                new Vector3(scl.X, scl.Y, scl.Z),
                                colType, colMask);
                            // A failed ThingCollision is skipped and the loop goes on, whereas
                            // createRigidBodyImpl stops at the first failure.
                            if (c == null)
                            {
                                continue;
                            }
                            var shape = i.shape;
                            var offset = i.getOffsetMatrix(new Vector3(scl.X, scl.Y, scl.Z));
                            if (!fullCreate)
                            {
                                self.collisionStatus.fixedPhysicsOffset = offset;
                            }
                            else
                            {
                                self.collisionStatus.fixedPhysicsOffsets.Add(offset);
                            }
                            self.collisionStatus.radius = Math.Max(self.collisionStatus.radius, i.size.X * scl.X);
                            c.setFriction(10.0f);
                            c.setCustomDebugColor(1, 0, 0);
                            c.setDebugVisibilityMask(4);
                            ret.Add(c);

                            if (!fullCreate)
                            {
                                // Without fullCreate, only the first ThingCollision that produced
                                // a collider is used.
                                break;
                            }
                        }
                    }
                    // This case returns directly, so the capsule fallback and the final settings
                    // below are not applied. The list can be empty if no ThingCollision yielded a
                    // collider.
                    return ret;
                }
            }

            if (ret.Count == 0)
            {
                xna.Vector3 scl = self.getScale();

                // Example: scale (1, 2, 1) gives height 1 and radius 0.25. fixedPhysicsOffset is
                // raised by 1, and the capsule is placed at self.pos.Y + 0.5.
                float height = scl.Y / 2;
                Matrix4 offset = Matrix4.translate(0, height, 0);
                self.collisionStatus.fixedPhysicsOffset = offset;

                self.collisionStatus.radius = scl.X / 4;

                // Unlike the other cases, this capsule is given a world position built from
                // self.pos rather than a local offset.
                offset = Matrix4.translate(self.pos.X, self.pos.Y + height / 2, self.pos.Z);

                const int DEFAULT_MARGIN = 1;
                ret.Add(self.physics.createCapsuleCollider(self.collisionStatus.radius, height, offset, colType, colMask, DEFAULT_MARGIN));
            }

            // Each path reaching here has added one collider, so ret is not empty. Only the last
            // one gets friction 10 and the debug settings.
            var last = ret.Last();
            last.setFriction(10.0f);
            last.setCustomDebugColor(1, 0, 0);
            last.setDebugVisibilityMask(4);

            return ret;
        }

        /// <summary>
        /// Resolves terrainRef to a MapChip, then its se reference to a SoundResource, and pushes
        /// that to the current map engine. If either lookup fails, nothing is pushed.
        /// </summary>
        private static void PushStepSound(Guid terrainRef)
        {
            Catalog ctx = GameMain.instance.catalog;

            MapChip mapchip = ctx.getItemFromGuid(terrainRef, false) as MapChip;
            if (mapchip == null)
            {
                return;
            }

            SoundResource s = ctx.getItemFromGuid(mapchip.se, false) as SoundResource;
            if (s != null)
            {
                GameMain.instance.mapScene.mapEngine.PushStepSound(s);
            }
        }

        /// <summary>
        /// 内部コリジョンの寸法から車両を生成し、その車体剛体を返す。
        /// </summary>
        internal static RigidBody createVehicle(
            MapCharacter self,
            GfxResourceBase.InternalCollision i,
            out Vehicle v)
        {
            // Example: size (4, 2, 8) gives width 2, height 1 and length 1. The value passed after
            // height is then position.Y − 2.
            var width = i.size.Z / 4;
            var height = i.size.Y / 2;
            var length = i.size.X / 4;
            // Friction comes from the game's player action settings, not from the collision data.
            var friction = GameMain.instance.catalog.getGameSettings(true).actionSettings.player.friction;
            const float RestY = 10;
            v = self.physics.createVehicle(i.size.X, i.size.Y, i.size.Z,
                width, length, friction, height, -width + i.position.Y,
                100, 100, 1, i.position.X, i.position.Y, i.position.Z,
                self.pos.X, self.pos.Y, self.pos.Z, RestY);

            // The vehicle itself goes out through v; the caller receives its rigid body.
            return v.getRigidBody();
        }
    }
}
