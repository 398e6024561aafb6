/*
 * Runs per-character movement tasks held in a MapCharacter's moveMacros list: each update call
 * advances one task, and finalize marks it completed. The static add* factories build a task, mark
 * earlier tasks of the same kind as completed, and append the new one. YTweener eases the vertical
 * position and carries riding characters with it. ScaleTweener blends a uniform scale over time,
 * and SimpleXZTweener steps a fixed distance in one direction. XZTweener walks a distance on the
 * XZ plane, choosing its heading in refreshDir and sending each step through WalkImpl, which clips
 * the move against map bounds, limits, slopes and convex sweeps before calling Move.
 */
using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using Mellero.Engine.Easing;
using static Mellero.Engine.CollisionUtil;
using static Mellero.Engine.MapCharacter;
using Vector3 = SharpZalvabexMath.Vector3;

namespace Mellero.Engine
{
    /// <summary>
    /// Base class of all movement tasks. The base update does nothing, and the base finalize only
    /// sets isCompleted, so each subclass supplies its own behaviour by overriding them.
    /// </summary>
    public class MapCharacterMoveMacro
    {
        /// <summary>
        /// The character whose moveMacros list holds this task. Every subclass reads and moves it.
        /// </summary>
        internal MapCharacter owner;
        /// <summary>
        /// Set by finalize. The factories also set it on older tasks of the same kind that a new
        /// task replaces.
        /// </summary>
        internal bool isCompleted = false;
        /// <summary>
        /// Set by XZTweener.update when WalkImpl reports that a step was shortened or blocked.
        /// Nothing in this class resets it.
        /// </summary>
        internal bool isCollided = false;
        /// <summary>
        /// When an XZTweener ends with this flag set and no map is loading, its finishAction clears
        /// the flag and rebuilds the character's rigid body.
        /// </summary>
        internal bool through = false;

        /// <summary>
        /// Bounds in the order [minX, maxX, minZ, maxZ], filled by setLimit and passed to WalkImpl
        /// by XZTweener. Null means the walk is not bounded.
        /// </summary>
        private float[] limits;

        /// <summary>
        /// A 0.01 world-unit tolerance. Moves shorter than this count as negligible, and it is also
        /// the small gap kept above the collider's bottom for ray starts.
        /// </summary>
        private const float PLAY_DISTANCE = 0.01f;

        internal virtual void update()
        {

        }

        /// <summary>
        /// Any override must either call this or set isCompleted itself, as YTweener does.
        /// </summary>
        internal virtual void finalize()
        {
            isCompleted = true;
        }

        /// <summary>
        /// Finalizing first means an XZTweener's finishAction runs before the task leaves the
        /// owner's list.
        /// </summary>
        internal void finalizeAndRemove()
        {
            this.finalize();
            this.owner.moveMacros.Remove(this);
        }

        /// <summary>
        /// YTweener.update maps EaseIn to EaseInCubic and EaseOut to EaseOutCubic. Linear, and any
        /// other value, uses a linear curve.
        /// </summary>
        public enum UsingEasingFunction
        {
            Linear,
            EaseIn,
            EaseOut
        }

        /// <summary>
        /// When toGround is false, gravity is turned off and the rigid body mask refreshed before
        /// the tween starts. finalize sets gravity to the game settings value only when toGround is
        /// true. After this call the list holds the new tween as its only YTweener.
        /// </summary>
        public static MapCharacterMoveMacro addYTweener(MapCharacter character, float time, float startY, float targetY, UsingEasingFunction easingMethod, bool toGround, bool checkCollision)
        {
            if (!toGround)
            {
                character.setGravity(0.0f);
                character.refreshRigidBodyMask();
            }

            YTweener tweener = new YTweener
            {
                owner = character,
                targetHeight = targetY,
                startHeight = startY,
                completeTime = time,
                usingEasingFunction = easingMethod,
                toGround = toGround,
                checkCollision = checkCollision,
            };

            foreach (var e in character.moveMacros)
            {
                if (e is YTweener)
                {
                    e.isCompleted = true;
                }
            }
            character.moveMacros.RemoveAll(x => x is YTweener);
            character.moveMacros.Add(tweener);

            return tweener;
        }

        /// <summary>
        /// The start scale is taken from getScaleY alone, so the tween works on one uniform value
        /// even if the character's scale differed per axis.
        /// </summary>
        public static MapCharacterMoveMacro addScaleTweener(MapCharacter character, float time, float scale)
        {
            float curScale = character.getScaleY();

            // restTime counts down from time. Both are in the units GameMain.getElapsedTime
            // returns.
            var tweener = new ScaleTweener()
            {
                owner = character,
                restTime = time,
                time = time,
                curScale = curScale,
                scale = scale
            };

            foreach (var e in character.moveMacros)
            {
                if (e is ScaleTweener)
                {
                    e.isCompleted = true;
                }
            }
            character.moveMacros.RemoveAll(x => x is ScaleTweener);
            character.moveMacros.Add(tweener);

            return tweener;
        }

        /// <summary>
        /// Eases owner.pos.Y from startHeight to targetHeight over completeTime and moves the rigid
        /// body by the same amount. It can stop early at a ceiling or floor when checkCollision is
        /// set, and it lifts riders when the owner is in liftMode.
        /// </summary>
        internal class YTweener : MapCharacterMoveMacro
        {
            internal float startHeight;
            internal float targetHeight;
            internal float completeTime;
            internal bool toGround = false;
            /// <summary>
            /// Grows by a fixed 0.0166666 on each update, whatever the real frame time, and is
            /// clamped to completeTime.
            /// </summary>
            internal float totalElapasedTime = 0;
            internal UsingEasingFunction usingEasingFunction;
            internal bool checkCollision = false;

            /// <summary>
            /// Snaps Y to targetHeight, which the collision branch may already have rewritten to
            /// the hit surface, so the tween always ends exactly on its target.
            /// </summary>
            internal override void finalize()
            {
                this.isCompleted = true;
                this.owner.pos.Y = targetHeight;
                this.owner.setPosDirty(new Microsoft.Xna.Framework.Vector3(0,1,0));
                if (toGround)
                {
                    this.owner.setGravity(Catalog.sInstance.getGameSettings().controlSettings.gravity);
                }
            }
            internal override void update()
            {
                // With completeTime 0.5, about 30 updates are needed. Because 0.0166666 is
                // slightly under 1/60, the ratio may reach 1 one update later.
                totalElapasedTime += 0.0166666f;
                // Clamping keeps timeRatio at or below 1, so the easing never overshoots. A
                // completeTime of zero or less gives a ratio of 1.
                if (totalElapasedTime > completeTime) totalElapasedTime = completeTime;
                float timeRatio = completeTime > 0 ? totalElapasedTime / completeTime : 1;
                // The easing object is built again on every update from the current
                // usingEasingFunction value.
                IEasing easing;
                switch (usingEasingFunction)
                {
                    case UsingEasingFunction.EaseIn:
                        easing = new EaseInCubic();
                        break;
                    case UsingEasingFunction.EaseOut:
                        easing = new EaseOutCubic();
                        break;
                    default:
                        easing = new Linear();
                        break;
                }
                // The previous Y is kept so that moveY is this update's change. That change drives
                // the rigid body, the collision ray and the riders.
                float pos = owner.pos.Y;
                // Y is assigned from the curve rather than incremented, so any other change made
                // to Y during the tween is overwritten on the next update.
                owner.pos.Y = EasingFunction.GetEasingResult(easing, timeRatio, 1, startHeight, targetHeight);
                float moveY = owner.pos.Y - pos;
                RigidBody rbody = owner.getRigidbody();
                if (rbody != null)
                {
                    // The translation is multiplied on the left of the body's world matrix, so the
                    // body shifts by moveY in world space and stays in step with pos.Y.
                    SharpZalvabexMath.Matrix4 m = SharpZalvabexMath.Matrix4.translate(0.0f, moveY, 0.0f) * rbody.getWorldMatrix();
                    rbody.setWorldMatrix(m);

                    // 天上にのぼったら終わる
                    if (checkCollision)
                    {
                        // The ray starts halfway up the collider and reaches past the new position
                        // by the same half-height in the direction of travel. For example, with
                        // minY 0, maxY 2, pos.Y 5 and moveY 0.2, the ray runs from y 6 to y 7.2.
                        var chr = owner;
                        var colMask = chr.collisionStatus.lastColMask;
                        var from = Util.ToZalvabexVector(chr.pos);
                        var chrRadius = (chr.collisionStatus.maxY - chr.collisionStatus.minY) / 2;
                        from.y += chrRadius;
                        var to = from;
                        to.y += (moveY + (moveY > 0? chrRadius : -chrRadius));
                        RayCastHit hit = new RayCastHit();
                        // On a hit, the new target puts the collider's top (when rising) or bottom
                        // (when falling) on the hit point. For example, a hit at y 7 with maxY 2
                        // gives a target of 5. The update does not return after this finalize, so
                        // the ground and rider steps below still run.
                        if (rbody.getPhysicsBase().rayCast(from, to, colMask, hit, chr, chr.collisionStatus.lastColType, CollisionUtil.getFellowId(chr.rom))){
                            if (moveY > 0)
                            {
                                this.targetHeight = hit.position.y - chr.collisionStatus.maxY;
                            }
                            else
                            {
                                this.targetHeight = hit.position.y - chr.collisionStatus.minY;
                            }
                            finalize();
                        }
                    }
                }

                // isOverGround receives the new and the previous Y, and the rigid body is rebuilt
                // whenever it reports true.
                if (owner.isOverGround(owner.pos.Y, pos))
                {
                    owner.refreshRigidBody();
                }
                // Each riding character with a rigid body is moved by the same moveY, both its
                // body and its pos.Y. lastMoveYByRift records the amount. Riders without a rigid
                // body are left where they are.
                if (owner.liftMode)
                {
                    foreach(var r in owner.collisionStatus.ridedChrList)
                    {
                        rbody = r.chr.getRigidbody();
                        if (rbody != null)
                        {
                            SharpZalvabexMath.Matrix4 m = SharpZalvabexMath.Matrix4.translate(0.0f, moveY, 0.0f) * rbody.getWorldMatrix();
                            rbody.setWorldMatrix(m);

                            r.chr.collisionStatus.lastMoveYByRift = moveY;
                            r.chr.pos.Y += moveY;
                            r.chr.updateColliderPositions();

                        }
                    }
                }
                // Reaching a ratio of 1 ends the tween. finalize then snaps Y exactly to
                // targetHeight, whatever value the easing call returned.
                if (timeRatio >= 1)
                {
                    finalize();
                }
            }
        }

        /// <summary>
        /// Blends a uniform scale from curScale to scale as restTime runs down by the real elapsed
        /// time.
        /// </summary>
        internal class ScaleTweener : MapCharacterMoveMacro
        {
            public float restTime;
            public float time;
            public float curScale;
            public float scale;

            internal override void update()
            {
                // Uses the real elapsed time, unlike YTweener's fixed step.
                restTime -= GameMain.getElapsedTime();
                // A zero or negative time ends the tween on its first update. This also keeps the
                // division below from using a zero time.
                if (restTime <= 0)
                {
                    this.finalize();
                    return;
                }

                // timeRatio falls from 1 to 0. For example, with curScale 1, scale 2, time 1 and
                // restTime 0.25, the ratio is 0.25 and s = 0.25 + 1.5 = 1.75.
                float timeRatio = restTime / time;
                float s = curScale * timeRatio + scale * (1.0f - timeRatio);

                this.owner.setScale(s,s,s);
            }

            /// <summary>
            /// Sets the exact target scale, because the last blended frame usually stops short of
            /// it.
            /// </summary>
            internal override void finalize()
            {
                this.owner.setScale(this.scale,this.scale, this.scale);
                base.finalize();
            }

        }

        /// <summary>
        /// Moves the owner in a straight line on the XZ plane by speed per update until walkCount
        /// is used up. It calls setPosition directly rather than going through WalkImpl.
        /// </summary>
        internal class SimpleXZTweener : MapCharacterMoveMacro
        {
            internal float walkCount;
            internal float speed = 1;
            internal float targetDirRad;

            internal System.Action finishHandler;
            internal override void update()
            {
                if(walkCount > 0.000001f)
                {
                    // Sin gives X and cos gives Z, so 0 rad points along +Z and π/2 along +X. This
                    // matches the Atan2(dx, dz) headings used elsewhere in this class.
                    var vel = new Microsoft.Xna.Framework.Vector3((float)System.Math.Sin(targetDirRad) * speed, 0.0f, (float)System.Math.Cos(targetDirRad) * speed);
                    // The last step is cut to what remains. With speed 0.3 and walkCount 1, the
                    // steps are 0.3, 0.3, 0.3 and 0.1. The handler fires on the following update,
                    // once walkCount is near zero.
                    if(walkCount < vel.Length())
                    {
                        vel.Normalize();
                        vel *= walkCount;
                    }
                    walkCount -= vel.Length();
                    owner.setPosition(owner.pos + vel);
                }
                else
                {
                    // The handler runs before finalize marks the task completed.
                    finishHandler?.Invoke();
                    finalize();
                }
            }
        }


        /// <summary>
        /// Walks the owner a given distance along a heading chosen by refreshDir. Progress is
        /// measured from the character's actual horizontal displacement, and each step goes through
        /// WalkImpl with its collision handling.
        /// </summary>
        internal class XZTweener : MapCharacterMoveMacro
        {
            /// <summary>
            /// Position seen on the previous update. A zero vector means there is no sample yet, so
            /// the first update subtracts nothing from walkCount.
            /// </summary>
            private SharpZalvabexMath.Vector3 lastPosition = SharpZalvabexMath.Vector3.zero;
            /// <summary>
            /// The character that started the move. Approach and Escape aim at it instead of the
            /// hero when the mover is the hero.
            /// </summary>
            internal MapCharacter triggerChr;
            /// <summary>
            /// Either a plain direction code or a MoveType value. refreshDir copies it to dir
            /// before any replacement.
            /// </summary>
            internal int moveType;
            internal bool fixDir;
            /// <summary>
            /// Skips WalkImpl's slope and dive handling and turns on the step-up search in update.
            /// </summary>
            internal bool ignoreHeight = false;
            /// <summary>
            /// When set, the heading blends from startDirRad to targetDirRad as walkCount shrinks
            /// relative to totalWalk.
            /// </summary>
            internal bool interpolate = false;
            internal float targetDirRad = 0.0f;
            internal float totalWalk;
            internal bool shouldKeepMotion;
            internal float startDirRad;
            /// <summary>
            /// Remaining distance. It goes down by the measured horizontal displacement between
            /// updates, not by the step that was requested.
            /// </summary>
            internal float walkCount;

            internal Mellero.Common.Rom.MapData drawer;

            private int dir;
            private float dirRad;

            /// <summary>
            /// True for moveType 4 through 6. For those, refreshDir runs again each time stepCount
            /// passes one whole unit.
            /// </summary>
            private bool needRefreshDirByStep;
            /// <summary>
            /// Distance covered inside the current unit. When needRefreshDirByStep is set, steps
            /// are cut so that it lands exactly on 1.
            /// </summary>
            private float stepCount;
            private bool turn180degree = false;

            internal bool abortOnFail = false;

            internal System.Action finishAction;

            /// <summary>
            /// Per-update step distance saved up until it reaches 0.01, so that very small steps
            /// are combined into one move.
            /// </summary>
            private double accuMoveStep;
            internal bool fourDir;

            /// <summary>
            /// finishAction runs on every ending path, including a destroyed owner and
            /// finalizeAndRemove.
            /// </summary>
            internal override void finalize()
            {
                this.finishAction?.Invoke();
                base.finalize();
            }

            /// <summary>
            /// Works out targetDirRad from moveType. Rad keeps the given angle. Random, Approach,
            /// Escape and Forward are resolved only when the owner has a scene, and every other
            /// case goes through convertDirectionToRadian. It then shifts startDirRad so that
            /// interpolation takes the short way round.
            /// </summary>
            internal void refreshDir()
            {
                this.dir = this.moveType;
                var me = owner;
                bool onlyDirRad = true;

                // ここでDirection4版とDirection8版がでてしまう可能性を考慮してある
                if (moveType == (int)Mellero.Common.Rom.Script.Command.MoveType.Rad)
                {
                    onlyDirRad = false;
                }
                else if (moveType >= (int)Mellero.Common.Rom.Script.Command.MoveType.Random && this.owner.owner != null)
                {
                    switch ((Mellero.Common.Rom.Script.Command.MoveType)moveType)
                    {
                        case Mellero.Common.Rom.Script.Command.MoveType.Random:
                            // dir is replaced by GetRandom(4, 0) and converted to an angle further
                            // down.
                            dir = this.owner.owner.GetRandom(4, 0);
                            break;
                        case Mellero.Common.Rom.Script.Command.MoveType.Approach:
                            // Atan2 of (owner − player) gives the heading from the player toward
                            // the owner, and adding π reverses it to face the player. For example,
                            // a player directly along +Z gives atan2(0, −1) = π, plus π is 2π,
                            // which is the same heading as 0, pointing along +Z.
                            var player = this.owner.owner.GetHero();
                            if (player == me) player = this.triggerChr;
                            if (fourDir)
                            {
                                this.dir = ScriptRunner.calcDir(player, me, false);
                            }
                            else
                            {
                                this.targetDirRad = (float)(System.Math.Atan2(owner.pos.X - player.pos.X, owner.pos.Z - player.pos.Z) + Math.PI);
                                onlyDirRad = false;
                            }
                            break;
                        case Mellero.Common.Rom.Script.Command.MoveType.Escape:
                            var player2 = this.owner.owner.GetHero();
                            if (player2 == me) player2 = this.triggerChr;
                            if (fourDir)
                            {
                                this.dir = ScriptRunner.calcDir(player2, me, true);
                            }
                            else
                            {
                                // Adding 2π leaves the heading unchanged: it points from the
                                // player through the owner, away from the player.
                                this.targetDirRad = (float)(System.Math.Atan2(owner.pos.X - player2.pos.X, owner.pos.Z - player2.pos.Z) + Math.PI * 2);
                                onlyDirRad = false;
                            }
                            break;
                        case Mellero.Common.Rom.Script.Command.MoveType.Forward:
                            // Keeps the character's current facing.
                            this.targetDirRad = me.getDirectionRadian();
                            onlyDirRad = false;
                            break;
                        default:
                            break;
                    }
                }

                if (onlyDirRad)
                {
                    this.targetDirRad = convertDirectionToRadian(dir);
                }

                // If the two angles are more than π apart, startDirRad moves by 2π toward the
                // target. For example, a start of 0.1 and a target of 6.0 become 6.383 and 6.0, a
                // gap of 0.383.
                if (Math.Abs(startDirRad - targetDirRad) > Math.PI)
                {
                    if (startDirRad < targetDirRad)
                    {
                        startDirRad += (float)(Math.PI * 2);
                    }
                    else
                    {
                        startDirRad -= (float)(Math.PI * 2);
                    }
                }
                // A gap of π or more that remains makes the turn run downward. For example, a
                // start of 0 and a target of π become a start of 2π, so the blend goes from 2π
                // down to π.
                turn180degree = Math.Abs(startDirRad - targetDirRad) >= Math.PI;
                if (turn180degree && startDirRad < targetDirRad) startDirRad += (float)(Math.PI * 2);

                needRefreshDirByStep = moveType >= 4 && moveType <= 6;
            }

            /// <summary>
            /// Each update measures how far the owner really moved, then takes one WalkImpl step
            /// toward the heading. It finishes on the first update that finds walkCount at or below
            /// zero.
            /// </summary>
            internal override void update()
            {
                var me = this.owner;
                // A destroyed owner ends the walk at once, and finishAction still runs.
                if (me.DestroyReserved || me.isDestroyed)
                {
                    finalize();
                    return;
                }

                // Only horizontal displacement counts, because y is zeroed. diff stays at
                // float.MaxValue on the first update, so the stall check further down cannot fire
                // then.
                var pos = me.getZalvabexPosition();
                float diff = float.MaxValue;
                if (lastPosition.length() != 0)
                {
                    var lastDiff = lastPosition - pos;
                    lastDiff.y = 0;
                    diff = lastDiff.length();
                    walkCount -= diff;
                }
                lastPosition = pos;

                if (walkCount > 0)
                {
                    if (interpolate)
                    {
                        // rate falls from 1 to 0. For example, with a start of 0, a target of π/2
                        // and a quarter of totalWalk left, dirRad = 0.75·π/2 ≈ 1.178.
                        float rate = walkCount / totalWalk;
                        var curDirRad = startDirRad * rate + targetDirRad * (1.0f - rate);
                        dirRad = curDirRad;
                    }
                    else
                    {
                        dirRad = targetDirRad;
                    }

                    // With fixDir set, the facing is held at FIX during this step. Every return
                    // path below puts back the saved method.
                    var oldMethod = me.dirMethod;
                    if (fixDir)
                    {
                        me.dirMethod = MapCharacter.DirectionMethods.FIX;
                    }
                    var WALK_MIN_STEP = 0.01f;
                    // Game speed is capped at 1, so slow motion shrinks steps but a faster speed
                    // does not grow them. For example, with mMoveStep 0.004, a move happens every
                    // third update, at 0.012. WalkImpl is called with applyTimeScale false so the
                    // speed is not applied twice.
                    accuMoveStep += me.mMoveStep * System.Math.Min(1, GameMain.sGameSpeed);
                    if (accuMoveStep < WALK_MIN_STEP)
                    {
                        me.dirMethod = oldMethod;
                        return;
                    }
                    float moveStep = (float)accuMoveStep;
                    accuMoveStep = 0;

                    // The step is cut to the distance left. A remainder under PLAY_DISTANCE also
                    // zeroes walkCount, so this last short step is taken and the next update
                    // finishes.
                    if (moveStep > walkCount)
                    {
                        moveStep = walkCount;
                        if (walkCount < Mellero.Engine.MapCharacterMoveMacro.PLAY_DISTANCE) walkCount = 0;
                    }
                    // For example, with stepCount 0.9 and a step of 0.3, the step becomes 0.1, so
                    // the unit ends exactly at 1 and refreshDir runs on the boundary.
                    if(stepCount + moveStep > 1 && needRefreshDirByStep)
                    {
                        moveStep = 1f- stepCount;
                    }
                    // tmpX and tmpZ keep the unit heading for the forward rays used in the step-up
                    // search below.
                    float x = (float)Math.Sin(dirRad);
                    var tmpX = x;
                    float z = (float)Math.Cos(dirRad);
                    var tmpZ = z;
                    var mask = me.collisionStatus.lastColMask;


                    // Dive checks are on and the time scale is off. WalkImpl returns false
                    // whenever the move was shortened, turned or blocked, even if part of it was
                    // made.
                    bool ret = WalkImpl(x * moveStep, z * moveStep, me, owner?.owner?.map, ignoreHeight, fixDir, mask, owner?.owner, true, limits, me.collisionStatus.lastColType, false);
                    if (!shouldKeepMotion)
                    {
                        me.PlayWalkMotion(0.2f, true);
                    }
                    stepCount += moveStep;

                    // Each whole unit walked reports one walk count and, for moveType 4 through 6,
                    // picks a new heading. Finishing reports one more.
                    if (stepCount >= 1)
                    {
                        if (needRefreshDirByStep) refreshDir();
                        me.UpdateRestWalkCnt(1);
                        stepCount -= 1;
                    }

                    // Without ignoreHeight, a failed step only ends the walk when abortOnFail is
                    // set, by zeroing walkCount.
                    if (!ret)
                    {
                        isCollided = true;

                        // Step-up search. An upward ray, starting at the rigid body's offset
                        // height, finds the ceiling within 50 units. That distance limits how high
                        // the forward probes may go.
                        if (ignoreHeight)
                        {
                            RigidBody rbody = me.getRigidbody();
                            PhysicsBase pBase = rbody?.getPhysicsBase();
                            if (pBase == null)
                            {
                                if (abortOnFail) walkCount = 0;  // 失敗したらあきらめる
                                me.dirMethod = oldMethod;
                                return;
                            }
                            var popHeight = 50.0f;

                            var chr = me;
                            var colMask = chr.collisionStatus.lastColMask;
                            var from = Util.ToZalvabexVector(chr.pos);
                            from.y += chr.collisionStatus.mdlToRbOffset.m31;
                            var to = from + new Vector3(0, popHeight, 0);
                            RayCastHit hit = new RayCastHit();
                            if (pBase.rayCast(from, to, colMask, hit))
                            {
                                popHeight = hit.distance;
                            }

                            // Forward rays one unit long are cast from heights of 1, 1.5, 2 and so
                            // on. The first height with a clear path becomes needed. If the rays
                            // at 1.0 and 1.5 hit and the one at 2.0 is clear, needed is 2.0. A
                            // ceiling closer than 1 skips the loop.
                            float needed = -1;
                            for(float searchY = 1; searchY <= popHeight; searchY += 0.5f)
                            {
                                from = Util.ToZalvabexVector(chr.pos);
                                from.y += searchY;
                                to = from + SharpZalvabexMath.Vector3.normalize(Util.ToZalvabexVector(new Microsoft.Xna.Framework.Vector3(tmpX, 0f, tmpZ)));
                                if(!pBase.rayCast(from, to, colMask, hit))
                                {
                                    needed = searchY;
                                    break;
                                }
                            }
                            // A clear path found only at the ceiling height counts as no path.
                            if (needed == popHeight) needed = -1;

                            // With no opening found, an upward ray of maxStepHeight + 0.1 is cast
                            // from just above the collider's bottom. Only if it hits is Move
                            // called, with zero X and Z and mMoveStep in the slot WalkImpl uses
                            // for height.
                            if(needed < 0)
                            {
                                var y = chr.collisionStatus.minY + PLAY_DISTANCE;
                                var startPos = Util.ToZalvabexVector(chr.pos);
                                startPos.y += y;
                                RayCastHit h = new RayCastHit();
                                var end = startPos + new Vector3(0, Catalog.sInstance.getGameSettings().maxStepHeight + 0.1f, 0);
                                if (pBase.rayCast(startPos, end, colMask, h))
                                {
                                    me.Move(0, 0, false, me.mMoveStep);
                                    rbody.setLinearVelocity(new Vector3(0, 0, 0), new Vector3(0,1,0));
                                }
                                else
                                {
                                    if (abortOnFail) walkCount = 0;  // 失敗したらあきらめる
                                }
                            }
                            else
                            {
                                me.Move(0, 0, false, me.mMoveStep);
                                rbody.setLinearVelocity(new Vector3(0, 0, 0), new Vector3(0, 1, 0));
                            }
                        }
                        else
                        {
                            if (abortOnFail) walkCount = 0;  // 失敗したらあきらめる
                        }
                    }
                    else
                    {
                        // The step succeeded, but the owner moved less than half a step since the
                        // last update. A ray at foot level, reaching radius + 0.1 ahead, checks
                        // for a low obstacle before the same step-up search runs.
                        if (ignoreHeight && diff < moveStep * 0.5f)
                        {
                            RigidBody rbody = me.getRigidbody();
                            PhysicsBase pBase = rbody?.getPhysicsBase();
                            if (pBase != null)
                            {
                                var y = me.collisionStatus.minY + PLAY_DISTANCE;
                                var startPos = Util.ToZalvabexVector(me.pos);
                                startPos.y += y;
                                var endPos = startPos + SharpZalvabexMath.Vector3.normalize(Util.ToZalvabexVector(new Microsoft.Xna.Framework.Vector3(tmpX, 0f, tmpZ))) * (me.getRadius() + 0.1f);
                                RayCastHit h = new RayCastHit();
                                if (pBase.rayCast(startPos, endPos, me.collisionStatus.lastColMask, h))
                                {
                                    var popHeight = 50.0f;

                                    var chr = me;
                                    var colMask = me.collisionStatus.lastColMask;
                                    var from = Util.ToZalvabexVector(chr.pos);
                                    from.y += chr.collisionStatus.mdlToRbOffset.m31;
                                    var to = from + new Vector3(0, popHeight, 0);
                                    RayCastHit hit = new RayCastHit();
                                    if (pBase.rayCast(from, to, colMask, hit))
                                    {
                                        popHeight = hit.distance;
                                    }

                                    float needed = -1;
                                    for (float searchY = 1; searchY <= popHeight; searchY += 0.5f)
                                    {
                                        from = Util.ToZalvabexVector(chr.pos);
                                        from.y += searchY;
                                        to = from + SharpZalvabexMath.Vector3.normalize(Util.ToZalvabexVector(new Microsoft.Xna.Framework.Vector3(tmpX, 0f, tmpZ)));
                                        if (!pBase.rayCast(from, to, colMask, hit))
                                        {
                                            // Here the opening height is one probe spacing, 0.5,
                                            // above the first clear ray. needed is only tested for
                                            // being non-negative, so this only changes its value.
                                            needed = searchY + 0.5f;
                                            break;
                                        }
                                    }
                                    if (needed == popHeight) needed = -1;

                                    if (needed >= 0)
                                    {
                                        me.Move(0, 0, false, me.mMoveStep);
                                        rbody.setLinearVelocity(new Vector3(0, 0, 0), new Vector3(0, 1, 0));
                                    }

                                }
                            }
                        }
                    }
                    // walkCount is still positive here, so the walk goes on next update.
                    me.dirMethod = oldMethod;
                    return;
                }
                me.UpdateRestWalkCnt(1);
                finalize();
            }

            /// <summary>
            /// Moves chr by (moveX, moveZ) after a series of checks. It applies the time scale,
            /// tests map data and limits, adjusts for dive and slopes, and sweeps a convex shape
            /// straight and at ±45° and ±60°. After a final dive check and a clamp to the limits,
            /// it calls Move. The return value is false when the requested move was changed or
            /// refused. In those cases tmpFixDir also stops Move from turning the character.
            /// </summary>
            public static bool WalkImpl(float moveX, float moveZ, MapCharacter chr, Mellero.Common.Rom.Map map, bool ignoreHeight, bool fixDir, ushort mask, MapScene ms = null, bool disableDive = true, float[] limits = null, ushort colType = 0, bool applyTimeScale = true)
            {
                bool result = true;
                var height = 0.0f;
                var tmpFixDir = false;
                // The time scale can only shrink a move. Speeds of 1 or more leave it as it is.
                if (applyTimeScale && GameMain.sGameSpeed < 1)
                {
                    moveX *= GameMain.sGameSpeed;
                    moveZ *= GameMain.sGameSpeed;
                }
                var nextX = chr.pos.X + moveX;
                var nextZ = chr.pos.Z + moveZ;
                bool canMove = true;
                // The map-data bounds test runs only for water-collidable characters on a map that
                // exists and does not allow walking outside its data.
                if (map == null || !map.allowWalkOuter)
                {
                    if (chr.collisionStatus.waterCollidable)
                    {
                        if (map != null && !map.InnerOfData(nextX, nextZ))
                        {
                            canMove = false;
                        }
                    }
                }

                // A first target outside the limits refuses the whole move. Later adjusted moves
                // are clamped instead.
                if (limits != null)
                {
                    if(nextX < limits[0] || nextX > limits[1] || nextZ < limits[2] || nextZ > limits[3])
                    {
                        canMove = false;
                    }
                }
                result = canMove;

                // Without a MapScene, the move reaches Move after the bounds checks alone.
                if (canMove && ms != null)
                {
                    var moveVec = new Vector3(moveX, 0, moveZ);
                    if (!chr.fixHeight && !ignoreHeight)
                    {
                        moveVec = new Vector3(moveX, 0, moveZ);
                        if (disableDive)
                        {
                            // checkMoveVector's result is capped to the requested length. A change
                            // of more than PLAY_DISTANCE marks the move as deviated and fixes the
                            // facing. If less than PLAY_DISTANCE of movement remains, the move is
                            // dropped.
                            var moveDiff = MapEngine.checkMoveVector(moveVec, chr, chr.getRadius());
                            if (moveDiff.length() > moveVec.length()) moveDiff = SharpZalvabexMath.Vector3.normalize(moveDiff) * moveVec.length();
                            moveX = moveDiff.x;
                            moveZ = moveDiff.z;
                            if ((moveVec - moveDiff).length() > PLAY_DISTANCE)
                            {
                                result = false;
                                tmpFixDir = true;
                                if (moveDiff.length() < PLAY_DISTANCE)
                                {
                                    canMove = false;
                                }
                            }
                            moveVec = new Vector3(moveX, 0, moveZ);
                        }
                        // Slope correction is skipped while jumping or while the "landing" motion
                        // plays.
                        if (canMove && !chr.isJumping(-1, null, false))
                        {
                            if (chr.currentMotion != "landing")
                            {
                                RayCastHit hit = new RayCastHit();
                                // The probe point sits one radius ahead in the direction of
                                // travel, just above the collider's bottom. The ray runs down to
                                // it from maxStepHeight above.
                                var nPos = chr.getZalvabexPosition() + SharpZalvabexMath.Vector3.normalize(moveVec) * chr.getRadius();
                                nPos.y += chr.collisionStatus.minY + PLAY_DISTANCE;
                                // 坂道補正
                                if (Catalog.sInstance.getGameSettings().maxStepHeight > 0 &&
                                    chr.physics.rayCast(nPos + new Vector3(0, Catalog.sInstance.getGameSettings().maxStepHeight, 0),
                                                        nPos,
                                                        mask,
                                                        hit,
                                                        chr,
                                                        colType,
                                                        CollisionUtil.getFellowId(chr.rom)))
                                {
                                    // height is the rise of the hit surface above the feet. For
                                    // example, with pos.Y 0, minY 0 and a hit at 0.2, height is
                                    // 0.2. At or below PLAY_DISTANCE, the raw difference, which
                                    // can be zero or negative, goes to Move unchanged.
                                    if (!chr.fixHeight || chr.pos.Y < hit.position.y )
                                    {
                                        height = hit.position.y - chr.pos.Y - chr.collisionStatus.minY;
                                        if (height > PLAY_DISTANCE)
                                        {
                                            var rbody = chr.getRigidbody();
                                            if(rbody != null)
                                            {
                                                var v = rbody.getLinearVelocity();
                                                // Downward velocity is cancelled before climbing,
                                                // and a fixPos character also loses its horizontal
                                                // velocity.
                                                if (v.y < 0)
                                                {
                                                    if (chr.fixPos)
                                                    {
                                                        v.x = 0;
                                                        v.z = 0;
                                                    }
                                                    v.y = 0;
                                                    rbody.setLinearVelocity(v);
                                                }
                                            }

                                            var moveLength = moveVec.length();
                                            // The move is tilted upward but keeps its length. For
                                            // example, a move of (0.1, 0, 0) with height 0.2
                                            // becomes about (0.0447, 0.0894, 0), so steep rises
                                            // slow horizontal progress.
                                            moveVec = SharpZalvabexMath.Vector3.normalize(new Vector3(moveX, height, moveZ)) * moveLength;
                                            moveX = moveVec.x;
                                            height = moveVec.y;
                                            moveZ = moveVec.z;
                                        }

                                        // A character hit by the slope ray is added to both
                                        // characters' hitChrList. A character whose rom sets
                                        // BulletDelCollisionMap is killed when the ray hits
                                        // terrain or a slope.
                                        var ntg = hit.node.getNotifyTarget();
                                        var hitChr = (ntg as MapCharacterColliderHandler)?.MapChr;
                                        if (hitChr != null)
                                        {
                                            chr.collisionStatus.hitChrList.Add(hitChr);
                                            hitChr.collisionStatus.hitChrList.Add(chr);
                                        }
                                        if (chr.rom?.BulletDelCollisionMap ?? false)
                                        {
                                            if(ntg is MapClusterBuilder.MapTerrainPhysicsNotifyTarget ||
                                               ntg is MapClusterBuilder.MapSlopePhysicsNotifyTarget)
                                            {
                                                chr.kill();
                                            }
                                        }
                                    }

                                }

                            }
                        }

                    }

                    if (moveVec.length() > PLAY_DISTANCE)
                    {
                        // The margin is a sixth of the move, at most PLAY_DISTANCE. For example, a
                        // move of 0.03 gives a margin of 0.005.
                        var moveMargin = System.Math.Min(moveVec.length() / 6, PLAY_DISTANCE);

                        // Sweeps a convex shape of radius minus margin along moveVec turned by
                        // rot, starting above step height. A hit pushes the character hit and
                        // shortens the move to stop short of the contact. No hit sets the move to
                        // the whole turned vector. Each call starts again from moveVec, not from
                        // the previous attempt.
                        bool checkSlide(double rot)
                        {
                            var radius = chr.getRadius() - moveMargin;
                            var heightMargin = 0.1f;
                            var rgd = chr.getRigidbody();
                            var rotatedVec = moveVec;
                            if (rot != 0)
                            {
                                rotatedVec.x = (float)(Math.Cos(rot) * moveVec.x - Math.Sin(rot) * moveVec.z);
                                rotatedVec.z = (float)(Math.Sin(rot) * moveVec.x + Math.Cos(rot) * moveVec.z);
                            }
                            var checkOffset = SharpZalvabexMath.Vector3.normalize(rotatedVec) * moveMargin;
                            var frm = Util.ToZalvabexVector(chr.pos);
                            var stepHeight = Catalog.sInstance.getGameSettings().maxStepHeight + moveMargin + heightMargin;
                            frm.y += chr.collisionStatus.minY + stepHeight;
                            var to = frm + rotatedVec + checkOffset;
                            var hit = new RayCastHit();
                            // While riders exist, the character and its riders share one fellow id
                            // for the sweep: the character's own id, or int.MaxValue if it has
                            // none. Each then gets its rom's id back afterwards.
                            Func<RayCastHit, bool> convexTestImpl = h =>
                            {
                                int fellowId = CollisionUtil.getFellowId(chr.rom);
                                if (chr.collisionStatus.ridedChrList.Count > 0)
                                {
                                    if (fellowId == -1)
                                    {
                                        fellowId = int.MaxValue;
                                        chr.setFellowId(fellowId);
                                    }
                                    chr.collisionStatus.ridedChrList.ForEach(c => c.chr.setFellowId(fellowId));
                                }
                                bool hitResult;
                                if (rgd == null)
                                {
                                    // Without a rigid body the sweep always reports no hit.
                                    hitResult = false;
                                }
                                else
                                {
                                    hitResult = rgd.getPhysicsBase().convexSweepTest(radius, 0.1f, frm, to, mask, h, chr, colType, fellowId);
                                }
                                if (chr.collisionStatus.ridedChrList.Count > 0)
                                {
                                    chr.collisionStatus.ridedChrList.ForEach(c => c.chr.setFellowId(CollisionUtil.getFellowId(c.chr.rom)));
                                    chr.setFellowId(CollisionUtil.getFellowId(chr.rom));
                                }
                                return hitResult;
                            };
                            var res = convexTestImpl(hit);

                            // Extra sweeps at other heights. The nearest hit across all of them
                            // wins. They assign the shared "frm" and "to" that the closure reads.
                            void checkAt(Vector3 from)
                            {
                                from.y += chr.collisionStatus.minY + moveMargin;
                                frm = from;
                                to = from + rotatedVec + checkOffset;
                                var testHit = new RayCastHit();
                                var testRes = convexTestImpl(testHit);
                                if (testRes)
                                {
                                    if (!res || hit.distance > testHit.distance)
                                    {
                                        hit = testHit;
                                        res = testRes;
                                    }
                                }
                            }

                            if (chr.fixHeight)
                            {
                                checkAt(Util.ToZalvabexVector(chr.pos) + new Vector3(0, chr.collisionStatus.minY + moveMargin + heightMargin, 0));
                            }
                            // With minY 0, maxStepHeight 0.3 and a margin of 0.01, stepHeight is
                            // 0.41 and checkY takes 0.62, 0.72, 0.82 and 0.92. It stops above 1,
                            // or earlier when maxY is not above checkY + 0.11.
                            for (var checkY = chr.collisionStatus.minY + stepHeight + moveMargin + heightMargin * 2; checkY <= 1 && chr.collisionStatus.maxY > checkY + heightMargin + moveMargin; checkY += heightMargin)
                            {
                                checkAt(Util.ToZalvabexVector(chr.pos) + new Vector3(0, checkY, 0));
                            }

                            if (res)
                            {
                                var ntg = hit.node.getNotifyTarget();
                                var hitChr = (ntg as MapCharacterColliderHandler)?.MapChr;
                                // Characters that are not fixed in position are shoved along the
                                // move. fixHeight ones get 50 times the vector, others 250 times
                                // plus a unit upward push.
                                if (hitChr != null && !hitChr.fixPos && hitChr.getRigidbody() != null)
                                {
                                    if (hitChr.fixHeight)
                                    {
                                        hitChr.getRigidbody().applyCentralForce(rotatedVec * 50f);
                                    }
                                    else
                                    {
                                        hitChr.getRigidbody().applyCentralForce(rotatedVec * 250f + new Vector3(0, 1, 0));
                                    }
                                }
                                // For example, a hit at distance 0.5, radius 0.29 and margin 0.01
                                // leave 0.18, which a move of 0.1 caps at 0.1. Any value whose
                                // magnitude exceeds the move length, negative ones included,
                                // becomes the full length.
                                float distance = hit.distance - radius - moveMargin * 3;
                                if (Math.Abs(distance) > rotatedVec.length())
                                {
                                    distance = rotatedVec.length();
                                }
                                rotatedVec = SharpZalvabexMath.Vector3.normalize(rotatedVec);
                                moveX = rotatedVec.x * distance;
                                moveZ = rotatedVec.z * distance;
                                result = false;
                                tmpFixDir = true;
                                if (hitChr != null)
                                {
                                    chr.collisionStatus.hitChrList.Add(hitChr);
                                    hitChr.collisionStatus.hitChrList.Add(chr);
                                }
                                if ((chr.rom?.BulletDelCollisionMap ?? false) &&
                                    (ntg is MapClusterBuilder.MapTerrainPhysicsNotifyTarget ||
                                     ntg is MapClusterBuilder.MapSlopePhysicsNotifyTarget))
                                {
                                    chr.kill();
                                }
                            }
                            else
                            {
                                moveX = rotatedVec.x;
                                moveZ = rotatedVec.z;
                            }
                            return res;
                        }

                        // The attempts go straight, then +45°, −45°, +60° and −60°. They stop at
                        // the first one that either has no hit or leaves a squared move of at
                        // least moveMargin, which is a length of 0.1 when the margin is 0.01. If
                        // all five hit and leave less, the move is dropped.
                        if (checkSlide(0) &&
                            moveX * moveX + moveZ * moveZ < moveMargin &&
                            checkSlide(Math.PI * 0.25) &&
                            moveX * moveX + moveZ * moveZ < moveMargin &&
                            checkSlide(-Math.PI * 0.25) &&
                            moveX * moveX + moveZ * moveZ < moveMargin &&
                            checkSlide(Math.PI * 60.0 / 180.0) &&
                            moveX * moveX + moveZ * moveZ < moveMargin &&
                            checkSlide(-Math.PI * 60.0 / 180.0) &&
                            moveX * moveX + moveZ * moveZ < moveMargin)
                        {
                            canMove = false;
                        }

                        if (canMove)
                        {
                            // The final move, with its slope height, goes through the dive check
                            // once more.
                            if (disableDive && !chr.fixHeight && !ignoreHeight)
                            {
                                var mDiff = MapEngine.checkMoveVector(new Vector3(moveX, height, moveZ), chr, chr.getRadius());
                                moveX = mDiff.x; moveZ = mDiff.z;
                            }
                        }
                    }
                }


                // The adjusted move is clamped to land on the limits. For example, with maxX 10,
                // pos.X 9.95 and moveX 0.1, moveX becomes 0.05.
                if(canMove && limits != null)
                {
                    nextX = chr.pos.X + moveX;
                    nextZ = chr.pos.Z + moveZ;
                    if(nextX < limits[0])
                    {
                        moveX = limits[0] - chr.pos.X;
                    }
                    else if(nextX > limits[1])
                    {
                        moveX = limits[1] - chr.pos.X;
                    }
                    if(nextZ < limits[2])
                    {
                        moveZ = limits[2] - chr.pos.Z;
                    }
                    else if(nextZ > limits[3])
                    {
                        moveZ = limits[3] - chr.pos.Z;
                    }
                }

                if (canMove)
                {
                    // The character turns toward the move only when neither the caller nor an
                    // earlier adjustment fixed the facing.
                    chr.Move(moveX, moveZ, !(fixDir || tmpFixDir), height);
                }
                return result;
            }


        }

        /// <summary>
        /// Other move tasks are left untouched. The walk covers one unit at the given speed per
        /// update.
        /// </summary>
        public static MapCharacterMoveMacro addSimpleXZTweener(MapCharacter chr, int dir, float speed, System.Action finishHandler = null)
        {
            var ret = new SimpleXZTweener()
            {
                owner = chr,
                targetDirRad = convertDirectionToRadian(dir),
                walkCount = 1f,
                speed = speed,
                finishHandler = finishHandler
            };
            chr.moveMacros.Add(ret);

            return ret;
        }
        /// <summary>
        /// Earlier XZTweeners are marked completed but stay in the list. refreshDir runs before the
        /// new task is added, with startDirRad left at 0.
        /// </summary>
        public static MapCharacterMoveMacro addXZTweener(MapCharacter chr, int dir, bool shouldKeepMotion, bool fixDir, Mellero.Common.Rom.MapData drawer)
        {
            var ret = new XZTweener()
            {
                owner = chr,
                moveType = dir,
                fixDir = fixDir,
                shouldKeepMotion = shouldKeepMotion,
                totalWalk = 1.0f,
                walkCount = 1.0f,
                drawer = drawer
            };

            foreach (var macro in chr.moveMacros)
            {
                if (macro is XZTweener)
                {
                    macro.isCompleted = true;
                }
            }
            ret.refreshDir();
            chr.moveMacros.Add(ret);

            return ret;
        }

        /// <summary>
        /// y is the target Z coordinate. For example, going from (0, 0) to (3, 4) gives a walk of 5
        /// and a heading of atan2(3, 4) ≈ 0.6435, which refreshDir keeps because the type is Rad.
        /// </summary>
        public static MapCharacterMoveMacro addXZTweener(MapCharacter chr, float x, float y, Mellero.Common.Rom.MapData drawer, System.Action finishHandler = null)
        {
            Microsoft.Xna.Framework.Vector2 diff = new Microsoft.Xna.Framework.Vector2(x - chr.pos.X, y - chr.pos.Z);
            var ret = new XZTweener()
            {
                owner = chr,
                moveType = (int)Mellero.Common.Rom.Script.Command.MoveType.Rad,
                targetDirRad = (float)(System.Math.Atan2(diff.X, diff.Y)),
                fixDir = true,
                shouldKeepMotion = true,
                totalWalk = diff.Length(),
                walkCount = diff.Length(),
                drawer = drawer,
                abortOnFail = true,
                finishAction = finishHandler
            };

            foreach (var macro in chr.moveMacros)
            {
                if (macro is XZTweener)
                {
                    macro.isCompleted = true;
                }
            }
            ret.refreshDir();
            chr.moveMacros.Add(ret);
            // After the task is added, the rigid body's velocity is set to zero with the (1, 0, 1)
            // vector.
            chr.getRigidbody()?.setLinearVelocity(new Vector3(0, 0, 0), new Vector3(1, 0, 1));


            return ret;
        }

        /// <summary>
        /// Full form used with every option. self becomes triggerChr. The finishAction skips
        /// everything for a character marked for destruction, otherwise plays "wait" unless motion
        /// is kept, and ends through mode.
        /// </summary>
        public static MapCharacterMoveMacro addXZTweener(MapCharacter self, MapCharacter chr, int dir, bool fixDir, bool abortOnFail, bool through, bool ignoreHeight, bool shouldKeepMotion, float targetDirRad, float totalWalk, bool interpolate, float startDirRad, bool fourDir)
        {
            XZTweener ret = null;
            // ret is assigned before the task first updates, so the finishAction closure reads
            // this task's own through flag.
            ret = new XZTweener()
            {
                triggerChr = self,
                owner = chr,
                moveType = dir,
                fixDir = fixDir,
                abortOnFail = abortOnFail,
                through = through,
                ignoreHeight = ignoreHeight,
                shouldKeepMotion = shouldKeepMotion,
                targetDirRad = targetDirRad,
                totalWalk = totalWalk,
                walkCount = totalWalk,
                interpolate = interpolate,
                startDirRad = startDirRad,
                drawer = chr?.owner?.mapDrawer,
                finishAction = () => {
                    if (chr.DestroyReserved) return;
                    if (!shouldKeepMotion)
                    {
                        chr.playMotion("wait", 0.2f);
                    }
                    if (ret.through && !MapScene.IsMapLoading())
                    {
                        ret.through = false;
                        chr.refreshRigidBody();
                    }
                },
                fourDir = fourDir
            };

            foreach (var macro in chr.moveMacros)
            {
                if (macro is XZTweener)
                {
                    macro.isCompleted = true;
                }
            }
            ret.refreshDir();
            chr.moveMacros.Add(ret);
            // The rigid body is rebuilt when through is requested, unless the collision status
            // already records a through task.
            if(through && !chr.collisionStatus.lastHasThroughTask) chr.refreshRigidBody();
            chr.getRigidbody()?.setLinearVelocity(new Vector3(0, 0, 0), new Vector3(1, 0, 1));

            return ret;
        }


        /// <summary>
        /// The stored order is [minX, maxX, minZ, maxZ]. The up and down bounds apply to Z in
        /// WalkImpl.
        /// </summary>
        internal void setLimit(float limitLeft, float limitRight, float limitUp, float limitDown)
        {
            this.limits = new float[] { limitLeft, limitRight, limitUp, limitDown };
        }

        private string name1;
        private string name2;
        private int line;
        internal void SetDebugInfo(string name1, string name2, int cur)
        {
            this.name1 = name1;
            this.name2 = name2;
            this.line = cur;
        }
    }
}
