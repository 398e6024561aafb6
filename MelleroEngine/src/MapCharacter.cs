using System;
using System.Collections.Generic;
using System.Linq;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using xna = Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// A character on the map: the hero, a follower or a placed event. pos is its place on the
    /// map grid (X/Z the cell plane, Y the height); the rigid body, when it has physics, follows
    /// pos. Directions 0 to 3 are up (-Z), down (+Z), left (-X) and right (+X).
    /// </summary>
    public class MapCharacter : MapCharacterColliderHandler
    {
        public enum DirectionMethods
        {
            NORMAL,
            FIX,
            PHYSICS,
        }

        [Flags]
        public enum HideCauses
        {
            NONE = 0,
            BY_EVENT = 1,
            BY_FOLLOWERS = 2,
            BY_INVINSIBLE = 4,
        }

        public enum ScreenScopeStatus
        {
            OutScreen,
            EnterScreen,
            InScreen,
        }

        public enum ResetReason
        {
            Destroy,
        }

        /// <summary>
        /// A character riding on this one.
        /// </summary>
        public class RidedInfo
        {
            public MapCharacter chr;
        }

        /// <summary>
        /// What the character touches this frame and the shape of its body.
        /// </summary>
        public class CollisionStatus
        {
            public bool playerCollidable;
            public bool eventCollidable;
            public bool waterCollidable;
            public Event.Sheet.CollisionArea area;
            public float radius = 0.25f;
            public float minY;
            public float maxY = 1;
            public float lastMoveYByRift;
            public Matrix4 mdlToRbOffset = Matrix4.identity();
            public Matrix4 rbToMdlOffset = Matrix4.identity();
            public Matrix4 fixedPhysicsOffset = Matrix4.identity();
            public List<Matrix4> fixedPhysicsOffsets = new List<Matrix4>();
            public ushort lastColType;
            public ushort lastColMask = (ushort)CollisionType.MAP_ALL;
            public bool lastHasThroughTask;
            public Guid terrainRef;
            // Touching this character's side, overlapping it, in front of it (with and without
            // the height check), and already damaged by it.
            public List<MapCharacter> hitChrList = new List<MapCharacter>();
            public List<MapCharacter> overrappedChrList = new List<MapCharacter>();
            public List<MapCharacter> talkableChrList = new List<MapCharacter>();
            public List<MapCharacter> ignoreHeightTalkableChrList = new List<MapCharacter>();
            public List<MapCharacter> damageProcessedChrList = new List<MapCharacter>();
            public List<RidedInfo> ridedChrList = new List<RidedInfo>();
        }

        // Cells a second a character walks until its sheet or the system sets a speed.
        const float DEFAULT_WALK_SPEED = 3;

        public MapScene owner;
        public Event rom;
        public Map.EventRef evRef;
        public MapCharacter parent;
        public Guid guId;
        public string Name = "";
        public xna.Vector3 pos;
        public CollisionStatus collisionStatus = new CollisionStatus();
        public MapCharacterBattleStatus battleStatus = new MapCharacterBattleStatus();
        public List<MapCharacterMoveMacro> moveMacros = new List<MapCharacterMoveMacro>();
        public PhysicsBase physics;

        public Dictionary<Condition, EffectDrawerBase> ConditionEffectDrawerDic = new Dictionary<Condition, EffectDrawerBase>();
        public float opacityMultiplier = 1;
        public MapImpactColorParamEffectParam conditionColor;
        public HideCauses hide;
        public DirectionMethods dirMethod;
        public ScreenScopeStatus screenScopeStatus = ScreenScopeStatus.InScreen;
        public bool fixHeight;
        public bool fixPos;
        public bool expand;
        public bool liftMode;
        public bool isHitCheck;
        public bool ignoreControlRigidbody;
        public bool isCommonEvent;
        public bool IsDynamicGenerated;
        public bool DestroyReserved;
        public bool isDestroyed;
        public int currentPage = -1;
        public Guid moveScript;
        public float mMoveStep = DEFAULT_WALK_SPEED / 60;
        public float restInvalidDamageTime;
        public double sheetCheckTime;
        public string currentMotion;
        public string nowMotion;
        public string walkMoton = "walk";
        // The plugin script that the event names, made and started by the map scene.
        public BakinObject plugin;
        // How far the character sees (ahead of it) and hears (all round), set by its script.
        public float scanRange;
        public float hearingRange;

        bool isFace;
        bool isHeroSymbol;
        float gravity;
        int restWalkCount;
        int fellowId = -1;
        xna.Vector3 scale = new xna.Vector3(1, 1, 1);
        xna.Vector3 rotation;
        // The facing now and the facing it turns to, as directions on the X/Z plane.
        xna.Vector3 curDir = new xna.Vector3(0, 0, 1);
        xna.Vector3 tgtDir = new xna.Vector3(0, 0, 1);
        GfxResourceBase graphic;
        // What shows the graphic: a billboard for a 2D character, a model or a particle.
        public object drawable;
        PhysicsObject physicsObject;
        RigidBody rigidBody;

        public override MapCharacter MapChr => this;
        public override Guid TerrainRef => collisionStatus.terrainRef;

        public bool IsEvent => rom != null;

        public MapCharacter(Event rom, bool isFace) : this(rom, null, null, isFace)
        {
        }

        public MapCharacter(Event rom, Map.EventRef evRef, MapScene owner, bool isFace = false, bool isDynamicGenerated = false, bool isCommonEvent = false)
        {
            this.rom = rom;
            this.evRef = evRef;
            this.owner = owner;
            this.isFace = isFace;
            this.IsDynamicGenerated = isDynamicGenerated;
            this.isCommonEvent = isCommonEvent;
            guId = evRef?.UniqueGuid ?? rom?.guId ?? Guid.Empty;
            Name = rom?.name ?? "";
            gravity = Catalog.sInstance?.getGameSettings()?.controlSettings.gravity ?? 0;
            if (rom != null)
            {
                // A placement's guIdCast may be an id of its own (DataConverter gives old ones a new
                // Guid) rather than a cast: then the event's cast shows.
                var cast = Catalog.sInstance?.getItemFromGuid(evRef?.guIdCast ?? Guid.Empty) as Cast ?? Catalog.sInstance?.getItemFromGuid(rom.CastGuid) as Cast;
                // A character with a cast takes part in field battles.
                if (cast != null)
                {
                    battleStatus.Initialize(cast);
                    isHitCheck = true;
                }
            }
        }

        /// <summary>
        /// Makes a character handed out by MapScene.getDynamicMapCharacter into a fresh instance
        /// of rom with its own guid.
        /// </summary>
        public void InitializeDynamicParam(Event rom, MapScene owner, Guid guid)
        {
            this.rom = rom;
            this.owner = owner;
            guId = guid;
            Name = rom.name;
            IsDynamicGenerated = true;
            DestroyReserved = isDestroyed = false;
            currentPage = -1;
            hide = HideCauses.NONE;
        }

        // --- position, scale, rotation and facing ---

        public void setPosition(float x, float y, float z)
        {
            setPosition(new xna.Vector3(x, y, z));
        }

        public void setPosition(xna.Vector3 p)
        {
            pos = p;
            setPosDirty(new xna.Vector3(1, 1, 1));
        }

        public xna.Vector3 getPosition()
        {
            return pos;
        }

        public Vector3 getZalvabexPosition()
        {
            return Util.ToZalvabexVector(pos);
        }

        /// <summary>
        /// Puts the rigid body where pos says, on the axes that are not zero in mask.
        /// </summary>
        public void setPosDirty(xna.Vector3 mask)
        {
            updateColliderPositions();
        }

        public void updateColliderPositions()
        {
            physicsObject?.setLocalMatrix(Matrix4.translate(pos.X, pos.Y, pos.Z));
            var m = Matrix4.translate(pos.X, pos.Y, pos.Z) * Matrix4.scale(scale.X, scale.Y, scale.Z);
            (drawable as MapBillboard)?.setL2W(m);
            (drawable as SharpBrimeTix.ModelInstance)?.getPhysicsObject().setLocalMatrix(m * Matrix4.rotateY(getDirectionRadian()));
        }

        public void setScale(float x, float y, float z)
        {
            scale = new xna.Vector3(x, y, z);
        }

        public xna.Vector3 getScale()
        {
            return scale;
        }

        public float getScaleY()
        {
            return scale.Y;
        }

        /// <summary>
        /// Rotation in degrees; the Y angle is also the facing.
        /// </summary>
        public void setRotation(xna.Vector3 rot)
        {
            rotation = rot;
            var rad = rot.Y * (float)Math.PI / 180;
            curDir = tgtDir = new xna.Vector3((float)Math.Sin(rad), 0, (float)Math.Cos(rad));
        }

        public xna.Vector3 getRotation()
        {
            return new xna.Vector3(rotation.X, getDirectionRadian() * 180 / (float)Math.PI, rotation.Z);
        }

        public void setCurDir(xna.Vector3 dir)
        {
            curDir = dir;
        }

        public xna.Vector3 getCurDir()
        {
            return curDir;
        }

        public void setTgtDir(xna.Vector3 dir)
        {
            tgtDir = dir;
        }

        public xna.Vector3 getTgtDir()
        {
            return tgtDir;
        }

        public float getDirectionRadian()
        {
            return (float)Math.Atan2(tgtDir.X, tgtDir.Z);
        }

        /// <summary>
        /// The facing in degrees; current is the facing now instead of the one turned to.
        /// </summary>
        public float getDirectionDegree(bool current)
        {
            var dir = current ? curDir : tgtDir;
            return (float)(Math.Atan2(dir.X, dir.Z) * 180 / Math.PI);
        }

        public static float convertDirectionToRadian(int direction)
        {
            switch (direction)
            {
                case 0: return (float)Math.PI;
                case 2: return -(float)Math.PI / 2;
                case 3: return (float)Math.PI / 2;
                default: return 0;
            }
        }

        /// <summary>
        /// Faces direction 0 to 3; a negative direction keeps the facing. immediate also turns the
        /// current facing at once.
        /// </summary>
        public void setDirection(int direction, bool immediate, bool force)
        {
            if (direction < 0 || (dirMethod == DirectionMethods.FIX && !force))
                return;
            setDirectionFromRadian(convertDirectionToRadian(direction), immediate, force);
        }

        public void setDirectionFromRadian(float rad, bool immediate, bool force)
        {
            if (dirMethod == DirectionMethods.FIX && !force)
                return;
            tgtDir = new xna.Vector3((float)Math.Sin(rad), 0, (float)Math.Cos(rad));
            if (immediate)
                curDir = tgtDir;
        }

        /// <summary>
        /// The camera's Y angle does not turn characters; the facing turns to its target.
        /// </summary>
        public void updatePosAngle(float yAngle)
        {
            curDir = tgtDir;
            updateColliderPositions();
        }

        // --- moving ---

        /// <summary>
        /// Moves by (x, z) on the grid and by height up; changeDir turns the character to the move.
        /// A cell the map does not let it walk onto stops the move, and so does a collidable
        /// character standing where it would end, both then recording the hit.
        /// </summary>
        public void Move(float x, float z, bool changeDir, float height)
        {
            var next = pos + new xna.Vector3(x, height, z);
            if (x != 0 || z != 0)
            {
                if (changeDir && dirMethod == DirectionMethods.NORMAL)
                    setDirectionFromRadian((float)Math.Atan2(x, z), false, false);
                var drawer = owner?.mapDrawer;
                if (drawer != null && !fixHeight && ((int)Math.Floor(next.X) != (int)Math.Floor(pos.X) || (int)Math.Floor(next.Z) != (int)Math.Floor(pos.Z))
                    && !drawer.canWalk((int)Math.Floor(pos.X), (int)Math.Floor(pos.Z), (int)Math.Floor(next.X), (int)Math.Floor(next.Z)))
                    return;
                var blocker = owner?.mapCharList.FirstOrDefault(c => c != this && blocks(c, next));
                if (blocker != null)
                {
                    addUnique(collisionStatus.hitChrList, blocker);
                    addUnique(blocker.collisionStatus.hitChrList, this);
                    return;
                }
                // The physics stand-in has no gravity: a walker stands on the ground of its cell.
                if (drawer != null && !fixHeight && drawer.mapRom.InnerOfData(next.X, next.Z))
                    next.Y = drawer.getAdjustedHeight(next.X, next.Z);
            }
            setPosition(next);
        }

        bool blocks(MapCharacter other, xna.Vector3 next)
        {
            if (other.hide != HideCauses.NONE || other.DestroyReserved || other.isFace || other.rom == null && rom == null)
                return false;
            if (!isBlockedBy(other))
                return false;
            var reach = collisionStatus.radius + other.collisionStatus.radius;
            var now = new xna.Vector2(pos.X - other.pos.X, pos.Z - other.pos.Z).Length();
            var then = new xna.Vector2(next.X - other.pos.X, next.Z - other.pos.Z).Length();
            return then < reach && then < now && Math.Abs(next.Y - other.pos.Y) < 1;
        }

        // The hero is blocked by events that collide with the player; events by other characters
        // that collide with events.
        bool isBlockedBy(MapCharacter other)
        {
            if (owner?.hero == this || other == owner?.hero)
                return other.collisionStatus.playerCollidable && collisionStatus.playerCollidable;
            return other.collisionStatus.eventCollidable && collisionStatus.eventCollidable;
        }

        static void addUnique(List<MapCharacter> list, MapCharacter chr)
        {
            if (!list.Contains(chr))
                list.Add(chr);
        }

        public void WalkByAddForce(xna.Vector3 move, bool changeDir, float brake)
        {
            Move(move.X * mMoveStep, move.Z * mMoveStep, changeDir, 0);
        }

        // Driving a car: the steering turns the facing each step and the accelerator drives along it.
        public void setSteeringValue(float value)
        {
            setDirectionFromRadian(getDirectionRadian() + value / 60, true, false);
        }

        public void addAccelValue(float value)
        {
            var rad = getDirectionRadian();
            Move((float)Math.Sin(rad) * value * mMoveStep, (float)Math.Cos(rad) * value * mMoveStep, false, 0);
        }

        public void UpdateTransform(MapData drawer)
        {
            curDir = tgtDir;
            updateColliderPositions();
        }

        /// <summary>
        /// speed is in cells a second; 0 keeps the speed.
        /// </summary>
        public void ChangeSpeed(float speed)
        {
            if (speed > 0)
                mMoveStep = speed / 60;
        }

        /// <summary>
        /// percent of the game's default walking speed.
        /// </summary>
        public void ChangeSpeedByPercent(int percent)
        {
            mMoveStep = Catalog.sInstance.getGameSettings().npcDefaultWalkSpeed * percent / 100f;
        }

        public void UpdateRestWalkCnt(int count)
        {
            restWalkCount += count;
        }

        public void ClearMoveMacros()
        {
            foreach (var macro in moveMacros.ToArray())
                macro.finalize();
            moveMacros.Clear();
        }

        /// <summary>
        /// One fixed step: turns to the facing it was given, runs the move tasks, drops the
        /// finished ones and counts down the time without damage.
        /// </summary>
        public void FixedUpdate()
        {
            curDir = tgtDir;
            foreach (var macro in moveMacros.ToArray())
            {
                if (!macro.isCompleted)
                    macro.update();
            }
            moveMacros.RemoveAll(x => x.isCompleted);
            if (restInvalidDamageTime > 0)
                restInvalidDamageTime = Math.Max(0, restInvalidDamageTime - GameMain.getElapsedTime());
        }

        // --- motions and graphics ---

        public void playMotion(string name, float blendTime, bool force = false, bool once = false)
        {
            if (string.IsNullOrEmpty(name))
                return;
            currentMotion = nowMotion = name;
            (drawable as MapBillboard)?.play(name, force);
            (drawable as SharpBrimeTix.ModelInstance)?.playMotion(name, blendTime, !once);
        }

        public void PlayWalkMotion(float blendTime, bool force, bool once = false)
        {
            playMotion(walkMoton, blendTime, force, once);
        }

        /// <summary>
        /// The walk motion named by a guid of the game's motions; Empty keeps "walk".
        /// </summary>
        public void SetWalkMotion(Guid motion)
        {
            var item = Catalog.sInstance?.getItemFromGuid(motion);
            walkMoton = item?.name ?? "walk";
        }

        public bool isChangeMotionAvailable()
        {
            return !DestroyReserved;
        }

        /// <summary>
        /// Shows grp; returns true when the graphic changed (the body is then rebuilt).
        /// </summary>
        public bool ChangeGraphic(GfxResourceBase grp, MapData drawer)
        {
            if (grp == graphic)
                return false;
            graphic = grp;
            releaseDrawable();
            drawable = isFace ? null : EventEngine.loadGraphicImpl(grp, owner?.map);
            var displayID = drawer?.displayID ?? GameMain.sDefaultDisplayID;
            (drawable as MapBillboard)?.setDisplayID(displayID);
            (drawable as SharpBrimeTix.ModelInstance)?.setDisplayID(displayID);
            (drawable as SharpBrimeTix.ParticleInstance)?.setDisplayID(displayID);
            playMotion(currentMotion, 0, true);
            refreshRigidBody();
            updateColliderPositions();
            return true;
        }

        void releaseDrawable()
        {
            (drawable as MapBillboard)?.finalize();
            (drawable as SharpBrimeTix.ModelInstance)?.Dispose();
            (drawable as SharpBrimeTix.ParticleInstance)?.Release();
            drawable = null;
        }

        public GfxResourceBase getGraphic()
        {
            return graphic;
        }

        public void setHeroSymbol(bool flag)
        {
            isHeroSymbol = flag;
        }

        public void setJointInfoFromGameData(Catalog catalog, Hero hero, Party party)
        {
            if (hero != null)
                Name = hero.rom.name;
        }

        // --- condition effects ---

        public EffectDrawerBase getConditionEffectDrawer(Condition condition)
        {
            return ConditionEffectDrawerDic.TryGetValue(condition, out var drawer) ? drawer : null;
        }

        /// <summary>
        /// Shows the condition's effect on the character; a condition without one shows none.
        /// </summary>
        public void addEffectDrawer(Condition condition)
        {
            if (ConditionEffectDrawerDic.ContainsKey(condition))
                return;
            var effect = Catalog.sInstance.getItemFromGuid(condition.effect);
            if (effect == null)
                return;
            var drawer = EffectDrawerBase.createAndLoad(effect, Catalog.sInstance, this);
            drawer.Loop = true;
            drawer.initialize();
            ConditionEffectDrawerDic.Add(condition, drawer);
        }

        public void removeEffectDrawer(Condition condition)
        {
            getConditionEffectDrawer(condition)?.finalize();
            ConditionEffectDrawerDic.Remove(condition);
        }

        public void updateEffectDrawer()
        {
            foreach (var drawer in ConditionEffectDrawerDic.Values)
                drawer.update();
        }

        public void drawConditionEffect(Matrix4 pp, Matrix4 vv)
        {
            foreach (var drawer in ConditionEffectDrawerDic.Values)
                drawer.draw(pp, vv);
        }

        public void setOpacityMultiplier(float opacity)
        {
            opacityMultiplier = opacity;
        }

        // The stamp colour a condition gives; null gives the graphic's own colours.
        public void ChangeColorForConditionEffect(MapImpactColorParamEffectParam color)
        {
            conditionColor = color;
        }

        // --- physics ---

        public void setPhysics(PhysicsBase p)
        {
            physics = p;
            refreshRigidBody();
        }

        public RigidBody getRigidbody()
        {
            return rigidBody;
        }

        public PhysicsObject getPhysicsObject()
        {
            return physicsObject;
        }

        public float getRadius()
        {
            return collisionStatus.radius;
        }

        public void setGravity(float g)
        {
            gravity = g;
            rigidBody?.setGravity(new Vector3(0, -g, 0));
        }

        public void setFellowId(int id)
        {
            fellowId = id;
            rigidBody?.setFellowId(id);
        }

        /// <summary>
        /// Rebuilds the body from the graphic and the collision settings; without physics there
        /// is none.
        /// </summary>
        public void refreshRigidBody()
        {
            if (physics == null || isFace)
                return;
            // Characters without an event are the player's: they meet the map and the events. An
            // event meets the map, and the player and other events as its page says.
            if (rom == null)
            {
                collisionStatus.lastColType = (ushort)CollisionType.PLAYER;
                collisionStatus.lastColMask = (ushort)(CollisionType.MAP_ALL | CollisionType.EVENT);
            }
            else
            {
                collisionStatus.lastColType = (ushort)CollisionType.EVENT;
                collisionStatus.lastColMask = (ushort)((ushort)CollisionType.MAP_ALL | (collisionStatus.playerCollidable ? (ushort)CollisionType.PLAYER : 0) | (collisionStatus.eventCollidable ? (ushort)CollisionType.EVENT : 0));
            }
            physicsObject = physicsObject ?? new PhysicsObject(physics);
            physicsObject.clearPhysics();
            rigidBody = MapCharacterCollisionBuilder.createRigidBodyImpl(physicsObject, graphic, this, collisionStatus.lastColType, collisionStatus.lastColMask, false, collisionStatus.minY);
            rigidBody?.setNotifyTarget(this);
            rigidBody?.setFellowId(fellowId);
            updateColliderPositions();
        }

        public void refreshRigidBodyMask()
        {
            refreshRigidBody();
        }

        /// <summary>
        /// In the air: more than threshold (default 0.1) above the ground under it.
        /// </summary>
        public bool isJumping(float threshold = -1, RayCastHit hit = null, bool checkVelocity = true, float radius = 0)
        {
            if (fixHeight || physics == null)
                return false;
            var from = getZalvabexPosition();
            from.y += collisionStatus.minY + 0.01f;
            var to = from;
            to.y -= threshold < 0 ? 0.1f : threshold;
            return !physics.rayCast(from, to, collisionStatus.lastColMask, hit ?? new RayCastHit(), this, collisionStatus.lastColType);
        }

        /// <summary>
        /// The height of the ground under the character; its own height when there is none within
        /// maxDistance (default 10).
        /// </summary>
        public float getGroundHeight(float maxDistance)
        {
            var from = getZalvabexPosition();
            from.y += collisionStatus.maxY;
            var to = from;
            to.y -= collisionStatus.maxY + (maxDistance < 0 ? 10 : maxDistance);
            var hit = new RayCastHit();
            if (physics != null && physics.rayCast(from, to, (ushort)CollisionType.MAP_ALL, hit, this, collisionStatus.lastColType))
                return hit.position.y;
            return pos.Y;
        }

        /// <summary>
        /// Where a ray from the character, height above its feet, along direction first meets
        /// something not in the ignored groups; null when it meets nothing.
        /// </summary>
        public xna.Vector3? rayCast(xna.Vector3 direction, ushort ignoreAttrib, float height)
        {
            var from = getZalvabexPosition();
            from.y += height;
            var hit = new RayCastHit();
            if (physics == null || !physics.rayCast(from, from + Util.ToZalvabexVector(direction), (ushort)~ignoreAttrib, hit, this, collisionStatus.lastColType))
                return null;
            return new xna.Vector3(hit.position.x, hit.position.y, hit.position.z);
        }

        /// <summary>
        /// Whether moving from height y to prevY crossed the ground level of the cell under it.
        /// </summary>
        public bool isOverGround(float y, float prevY)
        {
            var ground = owner?.map?.getTerrainHeight((int)pos.X, (int)pos.Z) / (float)(owner?.map?.mapHeightScaleFactor ?? 1) ?? 0;
            return (y >= ground) != (prevY >= ground);
        }

        public bool isVehicle()
        {
            // No graphic of the data is driven as a car.
            return false;
        }

        /// <summary>
        /// The character a ray along direction from the hero first meets, within one cell.
        /// </summary>
        public MapCharacter getMapCharacterWithRayCast(xna.Vector3 direction)
        {
            return owner?.mapCharList.Where(c => c != this && c.hide == HideCauses.NONE)
                .FirstOrDefault(c => (c.pos - (pos + direction)).Length() < c.collisionStatus.radius + 0.5f);
        }

        // --- events ---

        public Event.Sheet getCurrentSheet()
        {
            return rom != null && currentPage >= 0 && currentPage < rom.sheetList.Count ? rom.sheetList[currentPage] : null;
        }

        /// <summary>
        /// The runner key of a sheet: the sheet's script, told apart per character.
        /// </summary>
        public Guid GetScriptId(Catalog catalog, int page)
        {
            var script = rom.sheetList[page].script;
            var a = script.ToByteArray();
            var b = guId.ToByteArray();
            for (int i = 0; i < a.Length; i++)
                a[i] ^= b[i];
            return new Guid(a);
        }

        public Script GetScript(Catalog catalog, int page)
        {
            if (rom == null || page < 0 || page >= rom.sheetList.Count)
                return null;
            return catalog.getItemFromGuid(rom.sheetList[page].script) as Script;
        }

        public Script getCurrentScript(Catalog catalog)
        {
            return GetScript(catalog, currentPage);
        }

        /// <summary>
        /// Creates the event guid as a character in front of this one (a shot), moving as
        /// moveType and then stopType: ONCE walks it one unit straight ahead, and STOP leaves it
        /// standing where that walk ends.
        /// </summary>
        public MapCharacter CreateEvent(Guid guid, Script.Command.MoveType moveType, Script.Command.MoveType stopType, bool fixDir, float height, string parentName, Action<MapCharacter> created)
        {
            if (owner == null)
                return null;
            var ev = new Map.EventRef { guId = guid, pos = pos + tgtDir * 0.5f, rotate = new xna.Vector3(0, getDirectionRadian() * 180 / (float)Math.PI, 0) };
            ev.pos.Y += height;
            var chr = owner.mapEngine.CreateMapCharacter(owner, owner.owner.catalog, ev, true, default(Guid), this);
            if (chr != null)
            {
                if (moveType == Script.Command.MoveType.ONCE)
                    MapCharacterMoveMacro.addXZTweener(chr, (int)Script.Command.MoveType.Forward, false, fixDir, owner.mapDrawer);
                GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, parentName, "Create Event : " + chr.Name);
                created?.Invoke(chr);
            }
            return chr;
        }

        public void setRestInvalidDamageTime(float time)
        {
            restInvalidDamageTime = time;
        }

        /// <summary>
        /// Removes the character from the map at the end of the frame; until then it counts as
        /// destroyed, so nothing in this frame fights or pays for it again.
        /// </summary>
        public void kill()
        {
            DestroyReserved = isDestroyed = true;
        }

        /// <summary>
        /// Calls one hook of the plugin script. A script whose hook throws is logged and marked,
        /// and is called no more.
        /// </summary>
        internal void callPlugin(Action<BakinObject> hook)
        {
            if (plugin == null || plugin.hasError)
                return;
            try
            {
                hook(plugin);
            }
            catch (Exception e)
            {
                plugin.hasError = true;
                GameMain.PushLog(DebugDialog.LogEntry.LogType.INFO, plugin.sourceName, e.ToString());
            }
        }

        public void Reset(ResetReason reason)
        {
            ClearMoveMacros();
            if (reason == ResetReason.Destroy)
            {
                callPlugin(x => x.Destroy());
                plugin = null;
                isDestroyed = true;
                releaseDrawable();
                physicsObject?.clearPhysics();
                physicsObject = null;
                rigidBody = null;
            }
        }
    }
}
