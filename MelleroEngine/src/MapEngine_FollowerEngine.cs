/*
 * Records the hero's path as a log of evenly spaced poses, newest first, and places each follower
 * on the pose a set distance back along it, so the train walks the hero's route.
 * RefreshFollowerPosition adds poses when the hero moves, then calls UpdateFollowerLogIndex, which
 * moves each follower's index toward its target by at most its move step per call. The log is
 * trimmed only above MAX_POSLOG entries and never behind the last follower plus a margin.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common.GameData;

namespace Mellero.Engine
{
    public partial class MapEngine
    {
        public class FollowerEngine
        {
            protected List<PosLog> posLogList = new List<PosLog>();
            public MapScene owner;

            public const int CLEAR_LOG_MARGIN = 2;
            public const int MAX_POSLOG = 1024 * 4;
            /// <summary>
            /// Threshold passed to isJumping when deciding whether new poses are flagged as flying.
            /// </summary>
            public const float GATHER_INVISIBLE_THRESHOLD = 0.1f;

            public virtual void RefreshFollowerPosition(bool isVisible, List<Follower> followers)
            {
                var currentHeroPos = owner.hero.getZalvabexPosition();

                var m = owner;
                int addCount = 0;
                // riderExist holds when a character the hero collides with lists the hero as a
                // rider. Poses taken then are flagged fast-forward, which GetIndexByTotalStep
                // treats as immediate targets.
                var riderExist = m.hero.collisionStatus.hitChrList.Exists(x => x.collisionStatus.ridedChrList.Exists(v => v.chr == m.hero));
                var jumping = m.hero.isJumping(GATHER_INVISIBLE_THRESHOLD, null, false, m.hero.collisionStatus.radius);

                // New poses are added only when the hero's position differs from the newest pose.
                if (posLogList.Count == 0 ||
                    currentHeroPos.x != posLogList[0].pos.X ||
                    currentHeroPos.y != posLogList[0].pos.Y ||
                    currentHeroPos.z != posLogList[0].pos.Z)
                {
                    // Just off the ground (airborne at 0.01 but not at 0.2), the height is snapped
                    // to the ground when within 0.2 above it, so small bumps stay out of the log.
                    if (!m.hero.isJumping(0.2f) && m.hero.isJumping(0.01f))
                    {
                        float ground = m.hero.getGroundHeight(-1);

                        if ((currentHeroPos.y > ground) && ((currentHeroPos.y - ground) < 0.2f))
                        {
                            currentHeroPos.y = ground;
                        }
                    }

                    // Vertical movement from a lift is taken out and then cleared, so followers do
                    // not copy it.
                    currentHeroPos.y -= m.hero.collisionStatus.lastMoveYByRift;
                    m.hero.collisionStatus.lastMoveYByRift = 0;

                    var div = 1;

                    var step = 0.0f;
                    var sDistX = 0.0f;
                    var sDistY = 0.0f;
                    var sDistZ = 0.0f;
                    var totalStep = posLogList.Count == 0 ? 1.0f : 0.0f;
                    var flying = false;
                    var fastFoward = false;

                    if (posLogList.Count > 0)
                    {
                        sDistX = currentHeroPos.x - posLogList[0].pos.X;
                        sDistY = currentHeroPos.y - posLogList[0].pos.Y;
                        sDistZ = currentHeroPos.z - posLogList[0].pos.Z;

                        flying = posLogList[0].isFlying;
                        fastFoward = posLogList[0].isFastFoward;
                        // Horizontal distance decides the number of segments; moves under 0.01
                        // horizontally use the height change instead.
                        step = (float)System.Math.Sqrt(System.Math.Pow(System.Math.Abs(sDistX), 2) + System.Math.Pow(System.Math.Abs(sDistZ), 2));

                        if (step < 0.01f)
                            step = System.Math.Abs(sDistY);

                        totalStep = step;
                        // Movement is split into segments of about 0.005. Example: a 0.05 move
                        // gives div 10, that is ten poses each with diff 0.005, inserted oldest
                        // first so the newest ends at index 0.
                        div = System.Math.Max(1, (int)(step * 200));

                        sDistX /= div;
                        sDistY /= div;
                        sDistZ /= div;

                        step /= div;
                    }

                    // The very first pose is always logged, since totalStep starts at 1. Later
                    // moves of 0.01 or less add nothing and only refresh the newest pose's flags.
                    if (totalStep > 0.01f)
                    {
                        for (int i = div - 1; i >= 0; --i)
                        {
                            var newLog = new PosLog()
                            {
                                dir = m.hero.getTgtDir(),
                                pos = new Vector3(currentHeroPos.x - sDistX * i, currentHeroPos.y - sDistY * i, currentHeroPos.z - sDistZ * i),
                                diff = step,
                                rot = m.hero.getRotation(),
                                isFlying = flying | jumping && !m.hero.fixHeight ,
                                isFastFoward = fastFoward | riderExist && !m.hero.fixHeight ,
                            };
                            posLogList.Insert(0, newLog);
                            ++addCount;
                        }
                    }

                    if (posLogList.Count > 0)
                    {
                        posLogList[0].isFlying = jumping && !m.hero.fixHeight;
                        posLogList[0].isFastFoward = riderExist && !m.hero.fixHeight;
                    }
                }

                UpdateFollowerLogIndex(followers, isVisible, addCount);

                // Poses up to the last follower's index plus the margin are kept, and trimming
                // starts only above MAX_POSLOG.
                var clearLimit = followers.Count == 0 ? 0 : followers[followers.Count - 1].prevLogIndex;

                while (posLogList.Count > clearLimit + CLEAR_LOG_MARGIN && posLogList.Count > MAX_POSLOG)
                {
                    posLogList.RemoveAt(posLogList.Count - 1);
                }
            }

            /// <summary>
            /// Gives the n-th follower a target distance of n times FollowerDistance back along the
            /// log, or 0 when followers are hidden so they gather at the hero, and moves it there.
            /// A pushedCount of 0 marks a call with no new poses, which GetIndexByTotalStep treats
            /// as the hero standing still.
            /// </summary>
            public virtual void UpdateFollowerLogIndex(List<Follower> followers, bool isVisible, int pushedCount = 0)
            {
                if (posLogList.Count == 0)
                {
                    return;
                }

                var followerDistance = owner.owner.catalog.getGameSettings(true).FollowerDistance;
                var followerAllDistance = followerDistance;

                foreach (Follower item in followers)
                {
                    if (item.mapChr != null)
                    {
                        int byEntryIndex = GetIndexByTotalStep(isVisible ? followerAllDistance : 0.0f, item.prevLogIndex, item.mapChr.mMoveStep, pushedCount == 0);
                        followerAllDistance += followerDistance;

                        var chosenPosLog = posLogList[byEntryIndex];

                        // A pose is applied only when the follower is off the chosen pose, or
                        // while the log has two entries or fewer.
                        var doPush = chosenPosLog.pos.X - item.mapChr.pos.X != 0 ||
                            chosenPosLog.pos.Y - item.mapChr.pos.Y != 0 ||
                            chosenPosLog.pos.Z - item.mapChr.pos.Z != 0 || posLogList.Count <= 2;

                        if (doPush)
                        {
                            item.SetPose(chosenPosLog.pos, chosenPosLog.dir, chosenPosLog.rot);
                            item.prevLogIndex = byEntryIndex;
                        }
                    }
                }
            }

            /// <summary>
            /// Finds the target index: the first pose where the summed diffs reach step, or an
            /// earlier flagged pose (flying when stopped, flying at or past prev when moving, or
            /// fast-forward). It then walks from prev toward the target, adding diffs, until at
            /// least moveStep is covered. Example: prev 10, target 30, diffs of 0.005 and moveStep
            /// 0.02 move four poses, to 14. A prev past the end returns the last index.
            /// </summary>
            public virtual int GetIndexByTotalStep(float step, int prev, float moveStep, bool stopped)
            {
                if (prev >= posLogList.Count)
                {
                    return posLogList.Count - 1;
                }

                var sum = 0.0f;
                var to = posLogList.Count - 1;

                for (var i = 0; i < posLogList.Count; i++)
                {
                    var item = posLogList[i];
                    sum += item.diff;

                    if (sum >= step
                        || (item.isFlying & stopped
                            || (item.isFlying && !stopped && i >= prev)
                            || item.isFastFoward))
                    {
                        to = i;
                        break;
                    }
                }

                if (to == prev)
                {
                    return to;
                }

                var dir = 1;
                if (to < prev) dir = -1;

                var j = prev;
                sum = 0.0f;
                while (sum < moveStep)
                {
                    if (to == j) break;
                    j += dir;
                    sum += posLogList[j].diff;
                }

                return j;
            }

            public virtual void ClearPosLogList()
            {
                posLogList.Clear();
            }

            /// <summary>
            /// Returns the zero vector when the log is empty.
            /// </summary>
            public virtual Vector3 GetPosLogFront()
            {
                Vector3 pos = Vector3.Zero;
                if (posLogList.Count > 0)
                {
                    pos = posLogList[0].pos;
                }
                return pos;
            }

            /// <summary>
            /// Reapplies joint information from party data to each party follower that has a
            /// character; members the party no longer has are skipped.
            /// </summary>
            public void RefreshHeroJoint(List<Follower> followers)
            {
                foreach (var item in followers)
                {
                    if (item.mapChr != null && item.entry.type == Followers.Entry.FollowerType.PARTY)
                    {
                        var memberInfo = owner.owner.data.party.GetMember(item.entry.partyIndex);
                        if (memberInfo != null)
                        {
                            item.mapChr.setJointInfoFromGameData(owner.owner.catalog, memberInfo, owner.owner.data.party);
                        }
                    }
                }
            }

            /// <summary>
            /// One logged hero pose. diff is the distance from the next older pose, and the two
            /// flags mark poses taken while airborne or while riding.
            /// </summary>
            protected class PosLog
            {
                public Vector3 dir;
                public Vector3 pos;
                public float diff;
                public Vector3 rot;
                public bool isFlying;
                public bool isFastFoward;
            }
        }
    }
}
