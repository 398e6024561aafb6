/*
 * Wraps one placed map object at runtime: a renderable held in minst (a model, particle effect,
 * billboard, sprite, local light, Live2D or movie), its resource mo, its placement record info and
 * an optional sound. Each operation tests minst's runtime type in a fixed order and forwards to
 * that kind's own API; kinds a method does not list are silently ignored. registerCollision builds
 * physics either on the renderable's physics object or, with no renderable, on a separate dummy
 * object, and unregisterCollision clears whichever was used. finalize unloads the preloaded
 * collision mesh, releases the renderable and the sound, then disposes the base.
 */
using System;
using SharpZalvabexMath;

namespace Mellero.Engine
{
    /// <summary>
    /// The instance passes itself as the final argument to
    /// MapObjectCollisionBuilder.createDatailed, and registerCollision fills isOverrideWalkable and
    /// terrainRef on it before building.
    /// </summary>
    public class MapObjectInstance : MapObjectCollisionNotifyTargetBase
    {
        /// <summary>
        /// Placement record: its rotate.Y is read in degrees and turned into radians, its scale is
        /// multiplied with the local scale, and its pos is added to the local pos.
        /// </summary>
        public Common.Rom.Map.MapObjectRef info;
        /// <summary>
        /// Held as object so one field can carry any renderable kind; null means no renderable,
        /// which sends registerCollision down the dummy-object path and turns the display and
        /// visibility setters into no-ops.
        /// </summary>
        public object minst;

        /// <summary>
        /// Supplies overrideWalkable, the terrain reference and the internal-collision settings;
        /// without a renderable, registerCollision builds nothing when this is null.
        /// </summary>
        public Mellero.Common.Resource.GfxResourceBase mo;
        /// <summary>
        /// May be null; every use goes through the null-conditional operator.
        /// </summary>
        public SoundObject soundObject;

        /// <summary>
        /// Yields null both when minst is null and when it holds any other kind.
        /// </summary>
        public SharpBrimeTix.ModelInstance minst_model
        {
            get
            {
                if (minst is SharpBrimeTix.ModelInstance)
                {
                    return minst as SharpBrimeTix.ModelInstance;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Stays null until registerCollision takes the no-renderable path, so only such objects
        /// feed a position to their sound in update.
        /// </summary>
        public Vector3? lastPosition;
        /// <summary>
        /// One scroll value per slot, 32 slots each, started at zero by the constructor.
        /// </summary>
        public float[] uscroll;
        public float[] vscroll;

        /// <summary>
        /// Local offsets on top of info; rotate's components go to Matrix4.rotateX/Y/Z unconverted,
        /// unlike info.rotate.Y, which is converted from degrees.
        /// </summary>
        public Vector3 pos;
        public Vector3 rotate;
        public Vector3 scale;

        public ushort pickupID;

        /// <summary>
        /// Takes a Y angle in radians and returns the parent node matrix; registerCollision invokes
        /// it for models and for the no-renderable path, so it must be assigned before then or the
        /// call throws NullReferenceException.
        /// </summary>
        internal System.Func<float, Matrix4> calcParentNodeMatrix;

        public MapObjectInstance()
        {
            uscroll = new float[32];
            vscroll = new float[32];

            for (int i = 0; i < 32; i++)
            {
                uscroll[i] = 0.0f;
                vscroll[i] = 0.0f;
            }
        }

        /// <summary>
        /// Does nothing until lastPosition has a value; the position handed over is the one stored
        /// at collision registration, not recomputed each frame.
        /// </summary>
        public void update(float inElapsed)
        {
            if (lastPosition != null)
            {
                soundObject?.Update(inElapsed, this.lastPosition.Value.x, this.lastPosition.Value.y, this.lastPosition.Value.z);
            }
        }

        /// <summary>
        /// Only the sound and particle effects pause; other renderable kinds keep running.
        /// </summary>
        public void pause()
        {
            soundObject?.Pause();
            if (minst is SharpBrimeTix.ParticleInstance)
            {
                (minst as SharpBrimeTix.ParticleInstance).pause(true);
            }
        }

        /// <summary>
        /// Mirrors pause, calling the particle's pause with false.
        /// </summary>
        public void resume()
        {
            soundObject?.Resume();
            if (minst is SharpBrimeTix.ParticleInstance)
            {
                (minst as SharpBrimeTix.ParticleInstance).pause(false);
            }
        }

        /// <summary>
        /// Returns quietly for anything but a model; otherwise plays the matching motion name and
        /// sets the model's building-light flag to the same state.
        /// </summary>
        public void updateBuildingLight(bool on)
        {
            var minst_model = this.minst as SharpBrimeTix.ModelInstance;
            if (minst_model is null)
            {
                return;
            }
            string lightOnMotion = "lightOn";
            string lightOffMotion = "lightOff";
            if (on)
            {

                minst_model.playMotion(lightOnMotion, 0.0f);
                minst_model.buildingLightOn(true);
            }
            else
            {
                minst_model.playMotion(lightOffMotion, 0.0f);
                minst_model.buildingLightOn(false);
            }
        }

        /// <summary>
        /// Gives the renderable and, for models, particles and billboards, its physics object the
        /// same display ID; for a model the physics object may be null and is then skipped.
        /// </summary>
        public void setDisplayID(uint displayID)
        {
            if (minst != null)
            {
                if (minst is SharpBrimeTix.ModelInstance)
                {
                    (minst as SharpBrimeTix.ModelInstance).setDisplayID(displayID);

                    (minst as SharpBrimeTix.ModelInstance).getPhysicsObject()?.setDisplayID(displayID);
                }
                else if (minst is SharpBrimeTix.ParticleInstance)
                {
                    (minst as SharpBrimeTix.ParticleInstance).setDisplayID(displayID);

                    (minst as SharpBrimeTix.ParticleInstance).getPhysicsObject().setDisplayID(displayID);
                }
                else if (minst is MapBillboard)
                {
                    (minst as MapBillboard).setDisplayID(displayID);

                    (minst as MapBillboard).getBillboardChar().getPhysicsObject().setDisplayID(displayID);
                }
                else if (minst is MapSprite)
                {
                    (minst as MapSprite).setDisplayID(displayID);
                }
                else if (minst is SharpBrimeTix.LocalLight)
                {
                    (minst as SharpBrimeTix.LocalLight).setDisplayID(displayID);
                }
                else if (minst is MapLive2D)
                {
                    (minst as MapLive2D).setDisplayID(displayID);
                }
                else if (minst is MapMovie)
                {
                    (minst as MapMovie).setDisplayID(displayID);
                }
            }
        }

        /// <summary>
        /// Changes only the renderable; physics objects are left as they are.
        /// </summary>
        public void setVisibility(bool visible)
        {
            if (minst != null)
            {
                if (minst is SharpBrimeTix.ModelInstance)
                {
                    (minst as SharpBrimeTix.ModelInstance).setVisibility(visible);
                }
                else if (minst is SharpBrimeTix.ParticleInstance)
                {
                    (minst as SharpBrimeTix.ParticleInstance).setVisibility(visible);
                }
                else if (minst is MapBillboard)
                {
                    (minst as MapBillboard).setVisibility(visible);
                }
                else if (minst is MapSprite)
                {
                    (minst as MapSprite).setVisibility(visible);
                }
                else if (minst is MapLive2D)
                {
                    (minst as MapLive2D).setVisibility(visible);
                }
                else if (minst is MapMovie)
                {
                    (minst as MapMovie).setVisibility(visible);
                }
            }
        }

        /// <summary>
        /// Order matters: the collision mesh is unloaded first, the renderable is released through
        /// its own teardown call, the sound is disposed, and base.Dispose runs last.
        /// dummyPhysicsObject is not touched here; only unregisterCollision releases it.
        /// </summary>
        public void finalize()
        {
            if (preloadedCollisionMesh != null)
            {
                preloadedCollisionMesh.unload();
                preloadedCollisionMesh = null;
            }

            if (minst != null)
            {
                if (minst is SharpBrimeTix.ModelInstance)
                {
                    (minst as SharpBrimeTix.ModelInstance).Dispose();
                }
                else if (minst is SharpBrimeTix.ParticleInstance)
                {
                    (minst as SharpBrimeTix.ParticleInstance).Release();
                }
                else if (minst is MapBillboard)
                {
                    (minst as MapBillboard).finalize();
                }
                else if (minst is MapSprite)
                {
                    (minst as MapSprite).finalize();
                }
                else if (minst is SharpBrimeTix.LocalLight)
                {
                    (minst as SharpBrimeTix.LocalLight).Dispose();
                }
                else if (minst is MapLive2D)
                {
                    (minst as MapLive2D).finalize();
                }
                else if (minst is MapMovie)
                {
                    (minst as MapMovie).finalize();
                }
                // Clearing the reference makes a repeated finalize skip the release and turns
                // later display and visibility calls into no-ops.
                minst = null;
            }
            soundObject?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Returns before locking when there is no physics world; after lockUpdate, every exit
        /// path, including the early returns, calls unlockUpdate.
        /// </summary>
        public void registerCollision()
        {
            var physics = GameMain.instance.gameView.getPhysics();
            if (physics == null){ return;}
            var mapObjectInstance = this;
            var mapObjectRef = this.info;

            // Holds physics updates back while the colliders are built so no step sees a
            // half-built set.
            physics.lockUpdate();

            if (minst != null)
            {
                // mo may be null here, giving walkable false and an empty terrain Guid.
                this.isOverrideWalkable = mapObjectInstance.mo?.overrideWalkable ?? false;
                this.terrainRef = mapObjectInstance.mo?.GetTerrainRef() ?? Guid.Empty;

                SharpBrimeTix.ModelInstance sub = (minst as SharpBrimeTix.ModelInstance);
                if (sub != null)
                {
                    // Degrees to radians, e.g. info.rotate.Y = 90 gives 90 / 180 × π ≈ 1.5708.
                    var angle = (float)(mapObjectRef.rotate.Y / 180.0f * Math.PI);
                    // The collider scale comes from the parent node matrix times the local scale,
                    // read back with getScale; info.scale is not multiplied in directly on this
                    // branch.
                    Vector3 tslocalscale = (mapObjectInstance.calcParentNodeMatrix(angle) * Matrix4.scale(mapObjectInstance.scale.x, mapObjectInstance.scale.y, mapObjectInstance.scale.z)).getScale();
                    MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, tslocalscale, sub.getPhysicsObject(), mapObjectInstance);
                }
                else
                {
                    SharpBrimeTix.ParticleInstance p = (minst as SharpBrimeTix.ParticleInstance);
                    if (p != null)
                    {
                        // Particles always get a unit scale.
                        MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, new Vector3(1, 1, 1), p.getPhysicsObject(), mapObjectInstance);
                    }
                    else
                    {
                        MapBillboard mb = (minst as MapBillboard);
                        if (mb != null)
                        {
                            // Per-axis product of placement and local scale, e.g. info.scale
                            // (2,1,1) with scale (1.5,1,1) gives (3,1,1).
                            MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, new Vector3(mapObjectRef.scale.X * mapObjectInstance.scale.x, mapObjectRef.scale.Y * mapObjectInstance.scale.y, mapObjectRef.scale.Z * mapObjectInstance.scale.z), mb.getBillboardChar().getPhysicsObject(), mapObjectInstance);
                        }
                        else
                        {
                            MapSprite sb = (minst as MapSprite);
                            if (sb != null)
                            {
                                MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, new Vector3(mapObjectRef.scale.X * mapObjectInstance.scale.x, mapObjectRef.scale.Y * mapObjectInstance.scale.y, mapObjectRef.scale.Z * mapObjectInstance.scale.z), sb.getPhysicsObject(), mapObjectInstance);
                            }
                            else
                            {
                                MapLive2D l2d = (minst as MapLive2D);
                                // A Live2D object gets no collider; only when minst is not Live2D
                                // is the movie case tried, so a local light also ends here with
                                // nothing built.
                                if (l2d == null)
                                {
                                    MapMovie mov = (minst as MapMovie);
                                    if (mov != null)
                                    {
                                        MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, new Vector3(mapObjectRef.scale.X * mapObjectInstance.scale.x, mapObjectRef.scale.Y * mapObjectInstance.scale.y, mapObjectRef.scale.Z * mapObjectInstance.scale.z), mov.getPhysicsObject(), mapObjectInstance);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing is built without a resource, or when it neither uses internal collision
                // nor has a physics resource.
                if (mapObjectInstance.mo is null) {
                    physics.unlockUpdate();
                    return;
                }

                if (!mapObjectInstance.mo.useInternalCollision && mapObjectInstance.mo.physicsId.getResource(null) == null) {
                    physics.unlockUpdate();
                    return;
                }

                this.isOverrideWalkable = mapObjectInstance.mo.overrideWalkable;
                this.terrainRef = mapObjectInstance.mo.GetTerrainRef();
                var mapObjectBase = (Common.Rom.Map.MapObjectBase)mapObjectRef;
                // World position used later by update, e.g. info.pos (10,0,5) plus pos (1,2,0)
                // gives (11,2,5).
                this.lastPosition = new Vector3(mapObjectBase.pos.X + mapObjectInstance.pos.x, mapObjectBase.pos.Y + mapObjectInstance.pos.y, mapObjectBase.pos.Z + mapObjectInstance.pos.z);

                //移動, rotateY, rotateX, rotateZ, scale

                var angle = (float)(mapObjectRef.rotate.Y / 180.0f * Math.PI);
                // Built as parent node matrix, then translation, then Y, X and Z rotation, then
                // scale, multiplied in that order.
                Matrix4 worldMatrix = mapObjectInstance.calcParentNodeMatrix(angle)
                      * Matrix4.translate(mapObjectInstance.pos.x, mapObjectInstance.pos.y, mapObjectInstance.pos.z)
                      * Matrix4.rotateY(mapObjectInstance.rotate.y) * Matrix4.rotateX(mapObjectInstance.rotate.x) * Matrix4.rotateZ(mapObjectInstance.rotate.z)
                      * Matrix4.scale(mapObjectInstance.scale.x, mapObjectInstance.scale.y, mapObjectInstance.scale.z);

                // Stored in the field so unregisterCollision can later clear and dispose it.
                SharpZalvabexPhysics.PhysicsObject pho = dummyPhysicsObject = new SharpZalvabexPhysics.PhysicsObject();
                MapObjectCollisionBuilder.createDatailed(physics, mapObjectInstance.mo, new Vector3(mapObjectRef.scale.X * mapObjectInstance.scale.x, mapObjectRef.scale.Y * mapObjectInstance.scale.y, mapObjectRef.scale.Z * mapObjectInstance.scale.z), pho, mapObjectInstance, worldMatrix, 0, 0, true);
            }

            physics.unlockUpdate();
        }

        /// <summary>
        /// Clears physics on whichever object registerCollision used: the renderable's physics
        /// object, or the dummy. Sprite and movie physics objects may be null and are then skipped;
        /// Live2D has nothing to clear.
        /// </summary>
        public void unregisterCollision()
        {
            if (minst != null)
            {
                SharpBrimeTix.ModelInstance sub = (minst as SharpBrimeTix.ModelInstance);
                if (sub != null)
                {
                    sub.getPhysicsObject().clearPhysics();
                }
                else
                {
                    SharpBrimeTix.ParticleInstance p = (minst as SharpBrimeTix.ParticleInstance);
                    if (p != null)
                    {
                        p.getPhysicsObject().clearPhysics();
                    }
                    else
                    {
                        MapBillboard mb = (minst as MapBillboard);
                        if (mb != null)
                        {
                            mb.getBillboardChar().getPhysicsObject().clearPhysics();
                        }
                        else
                        {
                            MapSprite sb = (minst as MapSprite);
                            if (sb != null)
                            {
                                sb.getPhysicsObject()?.clearPhysics();
                            }
                            else
                            {
                                MapLive2D l2d = (minst as MapLive2D);
                                if (l2d == null)
                                {
                                    MapMovie mov = (minst as MapMovie);
                                    if (mov != null)
                                    {
                                        mov.getPhysicsObject()?.clearPhysics();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only set by the no-renderable path of registerCollision; nulling it lets a repeated
            // call skip this block.
            if (this.dummyPhysicsObject != null)
            {
                this.dummyPhysicsObject.clearPhysics();
                this.dummyPhysicsObject.Dispose();
                this.dummyPhysicsObject = null;
            }
        }

        /// <summary>
        /// Loaded in preloadMeshCollider and kept until finalize unloads it.
        /// </summary>
        private SharpBrimeTix.ModelData preloadedCollisionMesh;

        /// <summary>
        /// mo must be non-null here since it is read directly; when the mesh reference is null or
        /// its resource is not a Model, the field stays null and nothing is loaded.
        /// </summary>
        internal void preloadMeshCollider()
        {
            if (mo.useInternalCollision)
            {
                preloadedCollisionMesh = (mo.internalCollision.mesh?.getResource(null) as Common.Resource.Model)?.m_mdl;
                preloadedCollisionMesh?.load();
            }
        }

        /// <summary>
        /// Physics carrier for objects without a renderable; created by registerCollision, released
        /// by unregisterCollision.
        /// </summary>
        private SharpZalvabexPhysics.PhysicsObject dummyPhysicsObject = null;
    }
}
