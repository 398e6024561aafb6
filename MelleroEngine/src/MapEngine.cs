/*
 * Drives the player side of a map scene. Each frame, UpdatePlayer applies condition timers and
 * terrain effects, latches jump and talk presses and handles shots. Each fixed update, FixedUpdate
 * moves followers, jumps, moves the hero by car-style or camera-relative control and updates every
 * map character. Followers mirror the saved follower list in the game data and are rebuilt through
 * a start, push, end sort sequence. Walking also counts down to random encounters, which pick
 * enemies by weight and swap in battle music that ResumeMapBGM later restores. Field battles turn
 * collisions between characters into damage, experience, money and bullet removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Script.Command;

namespace Mellero.Engine
{
    public partial class MapEngine
    {
        public const int MAX_FOLLOWERS = 64;

        /// <summary>
        /// Set at the end of createFollowers from whether the party has a Trainer. endFollowerSort
        /// reads it to keep the buffered follower for party index 0 instead of destroying it.
        /// </summary>
        private bool trainerExist;

        /// <summary>
        /// Reads and writes the saved flag in the game data directly. RefreshHeroGraphic reads that
        /// same flag to choose the hero's graphic, so the order of writing this and refreshing the
        /// hero matters.
        /// </summary>
        public bool followerVisible
        {
            get { return owner.owner.data.start.followers.visible; }
            set { owner.owner.data.start.followers.visible = value; }
        }

        /// <summary>
        /// Follower characters in train order behind the hero. The first displayable saved entry is
        /// shown by the hero itself and never gets an entry here.
        /// </summary>
        public List<Follower> followers = new List<Follower>();
        /// <summary>
        /// Holds followers between startFollowerSort and endFollowerSort, so pushFollower can reuse
        /// their characters and log positions instead of building new ones. Whatever is left at the
        /// end is destroyed or re-added.
        /// </summary>
        internal List<Follower> followersSortingBuffer = new List<Follower>();
        public EventEngine eventEngine = new EventEngine();
        public FollowerEngine followerEngine = new FollowerEngine();
        /// <summary>
        /// Copied from the party's maxDisplayMemberCount in createFollowers. Fresh trains get
        /// followers for party indexes 1 up to this value minus one, and pushFollower refuses new
        /// followers once the list holds this many.
        /// </summary>
        private int maxDisplayCount;
        /// <summary>
        /// Set when followers are switched off through setFollowersVisible. The hero graphic
        /// refresh is then deferred until no follower is left fully unhidden.
        /// </summary>
        private bool refreshWhenAllHide;

        /// <summary>
        /// Pairs a saved follower entry with the map character that displays it. The character is
        /// null when the entry names a party slot beyond the current party, so most members check
        /// for null before using it.
        /// </summary>
        public class Follower
        {
            public MapCharacter mapChr;
            public Mellero.Common.GameData.Followers.Entry entry = new Mellero.Common.GameData.Followers.Entry();

            /// <summary>
            /// Index into FollowerEngine's position log that this follower currently stands on.
            /// Index 0 is the newest pose, so any value above 0 means the follower still trails the
            /// hero's latest position.
            /// </summary>
            public int prevLogIndex = 0;

            /// <summary>
            /// Builds a follower for party slot index. When the party has no member at that index,
            /// no character is created and only the entry is filled, so mapChr stays null while the
            /// entry can still be saved.
            /// </summary>
            public Follower(MapScene s, int index, PhysicsBase physics)
            {
                if (s.owner.data.party.MemberCount > index)
                {
                    mapChr = new MapCharacter(null, false);
                    mapChr.Name = "Player";
                    // Party followers get the engine's physics and the hero symbol, unlike graphic
                    // followers, which are built without physics.
                    mapChr.setPhysics(physics);
                    mapChr.ignoreControlRigidbody = true;
                    mapChr.owner = s;
                    var graphic = s.owner.catalog.getItemFromGuid(s.owner.data.party.getMemberGraphic(index)) as GfxResourceBase;
                    mapChr.ChangeGraphic(graphic, s.mapDrawer);
                    // Joint information comes from the party member's game data, so
                    // equipment-driven attachments show on the follower as on the hero.
                    mapChr.setJointInfoFromGameData(s.owner.catalog, s.owner.data.party.GetMember(index), s.owner.data.party);
                    mapChr.setHeroSymbol(true);
                    mapChr.fixHeight = true;
                    // Registering in the scene's mapCharList is what makes the character part of
                    // the scene. recreate and finalize look for it there when removing it.
                    s.mapCharList.Add(mapChr);
                }

                entry.partyIndex = index;
                entry.type = Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY;
            }

            /// <summary>
            /// Builds a follower from a catalog item. A Cast is resolved to its graphic and
            /// anything else is used as the graphic directly. An unknown guid leaves the character
            /// without a graphic but still registered in the scene.
            /// </summary>
            public Follower(MapScene s, System.Guid guid, PhysicsBase physics)
            {
                mapChr = new MapCharacter(null, false);
                mapChr.Name = "Player";
                mapChr.owner = s;
                mapChr.fixHeight = true;
                mapChr.ignoreControlRigidbody = true;

                var rom = s.owner.catalog.getItemFromGuid(guid);

                if (rom != null && rom is Cast)
                {
                    rom = s.owner.catalog.getItemFromGuid(((Cast)rom).graphic);
                }

                if (rom != null)
                {
                    mapChr.ChangeGraphic(rom as GfxResourceBase, s.mapDrawer);
                }

                entry.graphic = guid;
                entry.type = Mellero.Common.GameData.Followers.Entry.FollowerType.GRAPHIC;

                s.mapCharList.Add(mapChr);
            }

            /// <summary>
            /// Rebuilds a follower from a saved entry. recreate chooses between the graphic and the
            /// party form, so the character stays null when neither applies.
            /// </summary>
            public Follower(MapScene s, Mellero.Common.GameData.Followers.Entry entry, PhysicsBase physics)
            {
                this.entry = entry;
                recreate(s, physics);
            }

            internal void setPosition(float x, float y, float z)
            {
                if (mapChr != null)
                {
                    mapChr.setPosition(x, y, z);
                }
            }

            /// <summary>
            /// Destroys this follower's character if it is registered in scene s and builds a new
            /// one in s from the entry, carrying over position and facing. Facing defaults to +Z
            /// unless the old character was registered in s. A non-empty graphic guid takes
            /// priority over partyIndex. Returns false when nothing could be built.
            /// </summary>
            internal bool recreate(MapScene s, PhysicsBase physics)
            {
                Vector3 dir = new Vector3(0.0f, 0.0f, 1.0f);
                // Position is read before the old character is destroyed. With no old character
                // the new one starts at the origin, and callers such as createFollowers place it
                // afterwards.
                var pos = mapChr == null ? Vector3.Zero : mapChr.pos;
                if (s.mapCharList.Contains(mapChr))
                {
                    dir = mapChr.getCurDir();

                    // Resetting with Destroy and removing it from mapCharList are both needed, so
                    // the scene stops updating and drawing the old character.
                    mapChr.Reset(MapCharacter.ResetReason.Destroy);
                    s.mapCharList.Remove(mapChr);
                    mapChr = null;
                }

                if (entry.graphic != System.Guid.Empty)
                {
                    mapChr = new MapCharacter(null, false);
                    mapChr.Name = "Player";
                    mapChr.owner = s;


                    var graphcast = s.owner.catalog.getItemFromGuid(entry.graphic);


                    // A Cast guid stands for a character whose own graphic guid is looked up in a
                    // second step. Any other item is handed to ChangeGraphic as a graphic
                    // directly.
                    if (graphcast != null && graphcast is Cast)
                    {
                        graphcast = s.owner.catalog.getItemFromGuid(((Cast)graphcast).graphic);
                    }

                    if (graphcast != null)
                    {
                        mapChr.ChangeGraphic(graphcast as GfxResourceBase, s.mapDrawer);
                    }

                    s.mapCharList.Add(mapChr);
                    mapChr.setCurDir(dir);
                    mapChr.setTgtDir(dir);
                    mapChr.fixHeight = true;

                    mapChr.setPosition(pos);

                    return true;
                }
                else
                {
                    // A negative partyIndex, or one at or past the party's member count, builds
                    // nothing, and the method returns false.
                    if (entry.partyIndex >= 0 && s.owner.data.party.MemberCount > entry.partyIndex)
                    {
                        mapChr = new MapCharacter(null, false);
                        mapChr.Name = "Player";
                        mapChr.setPhysics(physics);
                        mapChr.ignoreControlRigidbody = true;
                        mapChr.owner = s;
                        var graphic = s.owner.catalog.getItemFromGuid(s.owner.data.party.getMemberGraphic(entry.partyIndex)) as GfxResourceBase;
                        mapChr.ChangeGraphic(graphic, s.mapDrawer);
                        mapChr.setJointInfoFromGameData(s.owner.catalog, s.owner.data.party.GetMember(entry.partyIndex), s.owner.data.party);
                        mapChr.setHeroSymbol(true);
                        s.mapCharList.Add(mapChr);
                        mapChr.setCurDir(dir);
                        mapChr.setTgtDir(dir);
                        mapChr.fixHeight = true;

                        mapChr.setPosition(pos);

                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Removes the character from the scene that owns it, which may be a previous map
            /// rather than the current one, and then drops the reference. With no character, it
            /// only clears the field.
            /// </summary>
            internal void finalize()
            {
                var oldMap = mapChr != null ? mapChr.owner : null;
                if (oldMap != null)
                {
                    if (oldMap.mapCharList.Contains(mapChr))
                    {
                        mapChr.Reset(MapCharacter.ResetReason.Destroy);
                        oldMap.mapCharList.Remove(mapChr);
                    }
                }
                mapChr = null;
            }

            /// <summary>
            /// Only the BY_FOLLOWERS bit of the hide flags changes. A character hidden for another
            /// cause stays hidden when this shows it.
            /// </summary>
            internal void setVisibility(bool visibility)
            {
                if (mapChr != null)
                {
                    if (visibility)
                        mapChr.hide &= ~MapCharacter.HideCauses.BY_FOLLOWERS;
                    else
                        mapChr.hide |= MapCharacter.HideCauses.BY_FOLLOWERS;
                }
            }

            /// <summary>
            /// Copies the hero's current motion, blended over 0.2, and its move step, so followers
            /// animate and move at the hero's pace. GetIndexByTotalStep uses mMoveStep as the most
            /// log distance a follower covers per call.
            /// </summary>
            internal void updateMotion(MapCharacter hero)
            {
                if (mapChr == null)
                    return;

                if (hero.nowMotion != null)
                    mapChr.playMotion(hero.nowMotion, 0.2f, false, false);

                mapChr.mMoveStep = hero.mMoveStep;
            }

            /// <summary>
            /// Applies a logged pose from FollowerEngine. Writing pos directly and then calling
            /// updatePosAngle with the owning scene's yAngle pushes the new pose to the character.
            /// mapChr must not be null; UpdateFollowerLogIndex checks that before calling.
            /// </summary>
            public void SetPose(Vector3 pos, Vector3 dir, Vector3 rot)
            {
                mapChr.pos = pos;
                mapChr.setTgtDir(dir);
                mapChr.setRotation(rot);
                mapChr.updatePosAngle(mapChr.owner.yAngle);
            }
        }

        /// <summary>
        /// Called from CreateHeroChr after the hero exists, with the spawn point. There are three
        /// cases. With no saved entries, a fresh train is built from the party. With saved entries
        /// but no live followers, followers are rebuilt from the entries, as after loading. With
        /// live followers, as after a map change, each one is moved into the new scene. The first
        /// saved entry belongs to the hero and gets no follower in either building case.
        /// </summary>
        void createFollowers(float x, float y, float z, PhysicsBase physics)
        {
            var fl = owner.owner.data.start.followers;
            // The display limit is refreshed on every call, so a changed party setting takes
            // effect at the next hero creation.
            maxDisplayCount = owner.owner.data.party.maxDisplayMemberCount;

            if (fl.list.Count == 0)
            {
                // Entry 0 stands for the hero slot. For i = 1 the list already holds one entry, so
                // addFollowerImpl gives the follower order 1, matching the position its entry
                // takes once appended.
                fl.list.Add(new Mellero.Common.GameData.Followers.Entry() { partyIndex = 0, order = 0, type = Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY });
                for (int i = 1; i < maxDisplayCount; i++)
                {
                    // When the party has fewer than maxDisplayCount members, the extra followers
                    // have no character, but their entries are still saved.
                    Follower follower = new Follower(owner, i, physics);
                    follower.setPosition(x, y, z);
                    addFollowerImpl(follower);
                    fl.list.Add(follower.entry);
                }
            }
            else
            {
                if (this.followers.Count == 0)
                {
                    // Skip(1) leaves out the hero's entry, and each rebuilt follower keeps the
                    // order stored in its entry.
                    foreach (var entry in fl.list.Skip(1))
                    {
                        Follower follower = new Follower(owner, entry, physics);
                        follower.setPosition(x, y, z);
                        addFollowerImpl(follower, entry.order);
                    }
                }
                else
                {
                    foreach (var follower in this.followers.ToArray())
                    {
                        // A follower without a character has no position to carry over, so
                        // recreate builds it at the origin and it is moved to the spawn point
                        // here. Followers that had a character keep their old coordinates.
                        var needSetPosition = follower.mapChr == null ? true : false;

                        follower.recreate(owner, physics);

                        if (needSetPosition)
                        {
                            follower.setPosition(x, y, z);
                        }
                    }

                    // A follower count different from the saved list minus the hero's entry means
                    // entries and followers disagree. updateConditionEffect(true) forces a rebuild
                    // through the sort sequence.
                    if (this.followers.Count != fl.list.Count - 1)
                    {
                        updateConditionEffect(true);
                    }
                }
            }

            // Applies the saved visibility without writing it back (setToCurrent false), then
            // records whether the party has a trainer for later sorts.
            setFollowersVisible(fl.visible, false);
            trainerExist = owner.owner.data.party.Trainer != null;
        }

        /// <summary>
        /// Runs each fixed update. It copies the hero's animation to each follower, moves followers
        /// along the hero's position log, then recomputes visibility. Followers are hidden in view
        /// camera mode and whenever the hero is hidden by an event or by invincibility, without
        /// changing the saved flag.
        /// </summary>
        internal void updateFollowers()
        {
            MapScene m = owner;
            foreach (Follower f in followers)
            {
                f.updateMotion(m.hero);
            }
            followerEngine.RefreshFollowerPosition(followerVisible, followers);

            setFollowersVisible(!isViewMode() && followerVisible, false, (m.hero.hide & (MapCharacter.HideCauses.BY_EVENT | MapCharacter.HideCauses.BY_INVINSIBLE)) != 0);
        }

        private bool isViewMode()
        {
            return owner.CurrentCameraMode == Mellero.Common.Rom.Map.CameraControlMode.VIEW;
        }

        /// <summary>
        /// Decides visibility per follower in train order. Starting from the newest logged hero
        /// position, a follower within 0.1 of the previously shown position is hidden, so followers
        /// gathered on one spot show as one character. Otherwise it is shown when flag is set or
        /// when it still trails behind, unless forceHide is set. With setToCurrent, the flag is
        /// also stored and a hero graphic refresh is arranged.
        /// </summary>
        public void setFollowersVisible(bool flag, bool setToCurrent = true, bool forceHide = false)
        {
            Vector3 prev = followerEngine.GetPosLogFront();

            for (int i = 0; i < followers.Count; i++)
            {
                if (followers[i].mapChr != null && (prev - followers[i].mapChr.getPosition()).Length() < 0.1f)
                {
                    followers[i].setVisibility(false);
                }
                else
                {
                    // prevLogIndex above 0 keeps a follower visible while it is still walking in
                    // after followers were switched off. Once it reaches index 0 it stands on the
                    // hero's logged spot, and the 0.1 check hides it.
                    followers[i].setVisibility((flag || followers[i].prevLogIndex > 0) && !forceHide);
                    if (followers[i].mapChr != null)
                    {
                        prev = followers[i].mapChr.getPosition();
                    }
                }
            }
            // Deferred refresh: once no follower with a character is fully unhidden, the hero's
            // graphic is recomputed. By then the saved flag has already been switched off by the
            // branch below.
            if (refreshWhenAllHide &&
                !followers.Exists(x => (x.mapChr != null && x.mapChr.hide == 0)))
            {
                refreshWhenAllHide = false;
                RefreshHeroGraphic();
            }

            if (setToCurrent)
            {
                // Switching followers off only schedules the hero refresh, so the hero keeps its
                // look until the followers have gathered in. Switching them on stores the flag
                // before RefreshHeroGraphic, because that method reads the same saved flag to
                // choose the front member.
                if (followerVisible != flag)
                {
                    if (!flag)
                    {
                        refreshWhenAllHide = true;
                    }
                    else
                    {
                        followerVisible = flag;
                        RefreshHeroGraphic();
                    }
                }
                followerVisible = flag;
            }
        }

        public bool getFollowersVisible()
        {
            return followerVisible;
        }

        /// <summary>
        /// Begins a rebuild: live followers move to the sorting buffer and the saved entry list is
        /// emptied. Callers then call pushFollower once per entry in the new order and finish with
        /// endFollowerSort, which disposes of followers nobody reclaimed.
        /// </summary>
        public void startFollowerSort()
        {
            followersSortingBuffer.AddRange(followers);
            followers.Clear();

            owner.owner.data.start.followers.list.Clear();
        }

        /// <summary>
        /// Appends a party entry to the saved list and attaches a follower for it. A buffered
        /// follower for the same party index is reused when there is one.
        /// </summary>
        public void pushFollower(int partyIndex, int order = -1)
        {
            // At the display limit the entry is not saved either, so it is left out of the saved
            // list.
            if (followers.Count >= maxDisplayCount) return;

            Follower followerChr = null;

            // A negative order means the entry goes at the end: order becomes the saved list's
            // current count.
            if (order < 0)
            {
                order = owner.owner.data.start.followers.list.Count;
            }

            owner.owner.data.start.followers.list.Add(new Mellero.Common.GameData.Followers.Entry() { partyIndex = partyIndex, order = order, type = Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY });

            // Counts displayable entries: graphic entries plus party entries within the current
            // party. When the new entry is the first of these, it is the train front that the hero
            // shows, so no follower is attached. Example: pushing party 0, then party 1, then a
            // graphic gives counts 1, 2 and 3, so only the last two get followers.
            if (owner.owner.data.start.followers.list.Count(x => x.type != Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY || x.partyIndex < owner.owner.data.party.MemberCount) <= 1)
            {
                return;
            }

            // Reusing a buffered follower keeps its character and its prevLogIndex, so it does not
            // jump to a new spot in the train.
            foreach (Follower item in followersSortingBuffer)
            {
                if (item.entry.type == Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY && item.entry.partyIndex == partyIndex)
                {
                    followerChr = item;
                    break;
                }
            }

            if (followerChr != null)
            {
                addFollowerImpl(followerChr, order);
                followersSortingBuffer.Remove(followerChr);
            }
            else
            {
                // New party followers use the engine's physics field, set in the constructor.
                Follower f = new Follower(owner, partyIndex, physics);
                addFollowerImpl(f, order);
            }
        }

        /// <summary>
        /// Same as the party variant, but for graphic entries. A buffered follower matches when its
        /// entry is not of PARTY type and has the same graphic guid.
        /// </summary>
        public void pushFollower(System.Guid guid, int order = -1)
        {
            if (followers.Count >= maxDisplayCount) return;

            if (order < 0)
            {
                order = owner.owner.data.start.followers.list.Count;
            }

            owner.owner.data.start.followers.list.Add(new Mellero.Common.GameData.Followers.Entry() { graphic = guid, order = order, type = Mellero.Common.GameData.Followers.Entry.FollowerType.GRAPHIC });

            // The same displayable-entry count as the party variant decides whether this entry is
            // the train front shown by the hero.
            if (owner.owner.data.start.followers.list.Count(x => x.type != Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY || x.partyIndex < owner.owner.data.party.MemberCount) <= 1)
            {
                return;
            }

            Follower followerChr = null;
            foreach (Follower item in followersSortingBuffer)
            {
                if (item.entry.type != Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY && item.entry.graphic == guid)
                {
                    followerChr = item;
                    break;
                }
            }

            if (followerChr != null)
            {
                addFollowerImpl(followerChr, order);
                followersSortingBuffer.Remove(followerChr);
            }
            else
            {
                Follower f = new Follower(owner, guid, physics);
                addFollowerImpl(f, order);
            }
        }

        /// <summary>
        /// Sets the follower's entry order and appends it to followers. The saved list is left to
        /// the callers. Without an order, the saved list's current count is used.
        /// </summary>
        private void addFollowerImpl(Follower pushedChr, int order = -1)
        {
            if (order < 0)
            {
                order = owner.owner.data.start.followers.list.Count;
            }

            pushedChr.entry.order = order;

            followers.Add(pushedChr);
        }

        /// <summary>
        /// Finishes a rebuild. Unclaimed buffered followers are destroyed, except one for party
        /// index 0 while the party has a trainer, which is appended at the end of the train. The
        /// hero graphic is refreshed because the train front may have changed.
        /// </summary>
        public void endFollowerSort(bool immediateComplete = false)
        {
            foreach (Follower item in followersSortingBuffer)
            {
                if (item.entry.partyIndex == 0 && trainerExist)
                {
                    addFollowerImpl(item);
                }
                else
                {
                    item.finalize();
                }
            }

            followersSortingBuffer.Clear();
            RefreshHeroGraphic();

            // With immediateComplete, the log-index step runs 1024 times in one call. Each run
            // moves a follower at most its mMoveStep along the log, so followers cover that many
            // steps' worth of distance at once instead of one step per fixed update.
            if (immediateComplete)
            {
                for (int i = 0; i < 1024; i++)
                {
                    followerEngine.UpdateFollowerLogIndex(followers, followerVisible);
                }
            }
        }

        private void RefreshHeroGraphic()
        {
            owner.mapEngine.RefreshHeroGraphic(owner.hero, owner.owner.catalog, owner.mapDrawer, owner.owner.data.party);
        }

        /// <summary>
        /// Setting the scene also hands it to both sub-engines, which reach the scene and the game
        /// data through their own owner field. It has to be set before either sub-engine is used.
        /// </summary>
        public MapScene owner
        {
            get { return _owner; }
            set { eventEngine.owner = followerEngine.owner = _owner = value; }
        }
        private MapScene _owner;


        /// <summary>
        /// Screen color saved when an encounter starts. UpdatePlayer restores it once the battle
        /// has ended.
        /// </summary>
        Color nowScreenColor;
        /// <summary>
        /// Map music saved by PlayBattleBGM. ResumeMapBGM or PlayBattleWinBGM swap it back in.
        /// </summary>
        Audio.SoundDef nowBgmSound;
        SoundResource nowBgsSound;

        /// <summary>
        /// Footstep sounds loaded for this map. Each sound is loaded twice, once with each value of
        /// LoadSound's flag, and added twice. procFootstepSound passes an alternating flag to
        /// GetSeId, and ClearStepSounds unloads every entry.
        /// </summary>
        List<SoundResource> stepSoundPool = new List<SoundResource>();

        private BattleEnemyInfo[] nowEnemies;
        /// <summary>
        /// Accumulated footstep distance: a sound plays each time its whole part changes. The value
        /// -1 marks a stop, so the next footstep call only resets it to 0.
        /// </summary>
        private float stepCount = 0;
        /// <summary>
        /// Holds +1 or -1 and multiplies the acceleration added in car control. It flips while
        /// BACK_GEAR reads as held.
        /// </summary>
        private float isBackGearMode = 1;
        private bool cursorVisible = true;

        /// <summary>
        /// Distance left before the next encounter roll. procEncount reduces it by movement, and
        /// genEncountStep draws it anew.
        /// </summary>
        public float restStep;
        /// <summary>
        /// Hero position plus 0.5 on each axis, from the previous fixed update.
        /// checkEncountAndRunNotCollidableEvent uses it to measure movement, and procPlayerForCar
        /// reads it in car steering mode.
        /// </summary>
        Vector3 lastPlayerPos;

        /// <summary>
        /// The stored positions add 0.5 per axis and so does this, so the offset cancels and the
        /// result is plain movement since the stored position. Height is dropped unless the game
        /// settings count it toward encounter steps.
        /// </summary>
        public Vector3 GetPlayerPosDiff(Vector3 lastPlayerPos)
        {
            var diff =  new Vector3(owner.hero.pos.X + 0.5f, owner.hero.pos.Y + 0.5f, owner.hero.pos.Z + 0.5f) - lastPlayerPos;
            if (!owner.owner.catalog.getGameSettings(true).EncountStepIncludeHeight)
            {
                diff.Y = 0;
            }
            return diff;
        }

        /// <summary>
        /// When set, updateCondition treats that frame's movement as zero walking and clears the
        /// flag.
        /// </summary>
        internal bool ChangeMap;
        /// <summary>
        /// Integer map cell the hero stood on at the last terrain check. The value -1 makes the
        /// next check see a change, which clearCurrentChip relies on.
        /// </summary>
        int currentMapChipX = -1;
        int currentMapChipZ = -1;

        /// <summary>
        /// One shot state per action button, created on first use in procAction.
        /// </summary>
        ShotInfo[] shotInfos = new ShotInfo[Input.actionCnt];

        /// <summary>
        /// Hero position plus 0.5 per axis at the previous updateCondition call, used to measure
        /// walked distance for condition timers.
        /// </summary>
        Vector3 prevPlayerPos;

        /// <summary>
        /// Lift tracking for updateCondition, which runs from UpdatePlayer. The fixed-update
        /// encounter path keeps its own pair below, so each path measures lift movement since its
        /// own last call.
        /// </summary>
        MapCharacter prevLiftMapCharacter;
        Vector3 prevliftMapCharacterPos;

        MapCharacter fixedPrevLiftMapCharacter;
        Vector3 fixedPrevLiftMapCharacterPos;

        /// <summary>
        /// Extra horizontal movement caused by a rotating lift. updateCondition adds it to the lift
        /// displacement and zeroes it.
        /// </summary>
        public Vector3 liftSpinMove;

        /// <summary>
        /// Counterpart of liftSpinMove for checkEncountAndRunNotCollidableEvent, which adds it and
        /// zeroes it on each call.
        /// </summary>
        public Vector3 currentListSpinMove;

        /// <summary>
        /// Whether the steering axis was neutral on the previous car update. The digital turn keys
        /// only steer when the axis was neutral then and is neutral now.
        /// </summary>
        private bool recentAxisIsNeutral = true;

        /// <summary>
        /// Compared with the squared stick length in free movement. A deflection of 0.4 gives 0.16
        /// and is ignored, while 0.5 gives 0.25 and moves.
        /// </summary>
        private const float DEAD_ZONE = 0.18f;

        /// <summary>
        /// Used for the invincibility after a hit, and for a deleted bullet, when the character has
        /// no event rom to supply InvincibleTime.
        /// </summary>
        public const float DEFAULT_INVINCIBLE_TIME = 0.5f;

        /// <summary>
        /// The physics instance is attached to the hero, to party followers and to the map events
        /// this engine creates.
        /// </summary>
        public MapEngine(PhysicsBase p)
        {
            physics = p;
        }

        internal bool IsCursorVisible()
        {
            return cursorVisible;
        }

        /// <summary>
        /// Draws a fresh encounter distance, then creates a character for each visible event
        /// reference. References are read until getEvent returns null, and invisible ones get no
        /// character.
        /// </summary>
        internal void LoadMapEvents()
        {
            var m = owner;
            var catalog = m.owner.catalog;
            genEncountStep();
            int i = 0;
            while (true)
            {
                Mellero.Common.Rom.Map.EventRef er = m.map.getEvent(i++);
                if (er == null) { break; }
                if (er.Visibility &&
                    CreateMapCharacter(m, catalog, er, false) == null) { continue; }
            }
        }

        /// <summary>
        /// Unloads every pooled entry, including both entries added for each sound, and empties the
        /// pool.
        /// </summary>
        internal void ClearStepSounds()
        {
            foreach (var item in stepSoundPool)
            {
                Audio.UnloadSound(item);
            }

            stepSoundPool.Clear();
        }

        /// <summary>
        /// Collects footstep sounds from two sources: each terrain chip variation's sound, and, for
        /// each placed map object, the sound of the terrain its collision refers to. That terrain
        /// comes from the object's internal collision or from its physics setup. Objects whose
        /// terrain cannot be resolved are skipped. A sound already in the pool is not loaded again.
        /// </summary>
        internal void PreloadStepSounds()
        {
            foreach (var item in owner.mapDrawer.terrain.chipSetInfo.chipVariations)
            {
                var info = item as ChipInfo;

                if (info != null)
                {
                    var se = owner.getCatalog().getItemFromGuid(info.info.se) as SoundResource;
                    if (se != null && !stepSoundPool.Contains(se))
                    {
                        Audio.LoadSound(se, false);
                        stepSoundPool.Add(se);
                        Audio.LoadSound(se, true);
                        stepSoundPool.Add(se);
                    }
                }

            }

            foreach (var item in owner.mapDrawer.MapObjects)
            {
                if (item.mo != null)
                {
                    SoundResource se = null;
                    if (item.mo.useInternalCollision)
                    {
                        var chipInfo = owner.owner.catalog.getItemFromGuid(item.mo.internalCollision.terrainRef) as Mellero.Common.Resource.MapChip;
                        if (chipInfo == null)
                        {
                            continue;
                        }

                        se = owner.getCatalog().getItemFromGuid(chipInfo.se) as SoundResource;
                    }
                    else
                    {
                        var physicsSetup = item.mo.physicsId.getResource(null) as PhysicsSetup;
                        if (physicsSetup == null)
                        {
                            continue;
                        }

                        var chipInfo = owner.owner.catalog.getItemFromGuid(physicsSetup.terrainRef) as Mellero.Common.Resource.MapChip;
                        if (chipInfo == null)
                        {
                            continue;
                        }

                        se = owner.getCatalog().getItemFromGuid(chipInfo.se) as SoundResource;
                    }

                    if (se != null && !stepSoundPool.Contains(se))
                    {
                        Audio.LoadSound(se, false);
                        stepSoundPool.Add(se);
                        Audio.LoadSound(se, true);
                        stepSoundPool.Add(se);
                    }
                }
            }
        }

        /// <summary>
        /// Loads one more footstep sound on demand, with the same two-load pattern as
        /// PreloadStepSounds. Null and already pooled sounds are ignored.
        /// </summary>
        internal void PushStepSound(SoundResource se)
        {
            if (se == null)
                return;

            if (stepSoundPool.Contains(se))
            {
                return;
            }

            Audio.LoadSound(se, false);
            stepSoundPool.Add(se);
            Audio.LoadSound(se, true);
            stepSoundPool.Add(se);
        }
        /// <summary>
        /// Creates the map character for an event reference and registers it with scene s.
        /// Dynamically generated characters come from the scene's dynamic pool, play the event's
        /// shot sound and get a new instance guid unless one is given. The placement comes from the
        /// reference, or from saved event status for references that save their position. Returns
        /// null when the event is missing from the catalog or the pool yields no character.
        /// </summary>
        internal MapCharacter CreateMapCharacter(MapScene s, Catalog catalog, Mellero.Common.Rom.Map.EventRef evRef, bool isDynamicGenerate = false, System.Guid guid = default(System.Guid), MapCharacter parent = null)
        {
            var rom = catalog.getItemFromGuid(evRef.guId) as Event;
            if (rom == null) { return null; }

            MapCharacter chr;
            if (isDynamicGenerate)
            {
                chr = s.getDynamicMapCharacter(rom);
                if (chr == null) { return null; }

                if (rom.BulletShotSE != Guid.Empty)
                {
                    Audio.PlaySound(Audio.LoadSound(catalog.getItemFromGuid(rom.BulletShotSE) as SoundResource));
                }
                // A default guid means the caller has no instance id to reuse, so a new one is
                // generated.
                chr.InitializeDynamicParam(rom, s, guid == default(System.Guid) ? System.Guid.NewGuid() : guid);
            }
            else
            {
                chr = new MapCharacter(rom, evRef, s);
            }

            if (physics != null)
            {
                chr.setPhysics(physics);
            }

            var pos = evRef.pos;
            var rotation = evRef.rotate;
            // With savePosition, existing saved state overrides the placement, and missing state
            // is created from the reference. Without it, leftover saved state is removed so it
            // cannot apply later.
            if (evRef.savePosition)
            {
                if (owner.owner.data.system.eventStatus.ContainsKey(evRef.UniqueGuid))
                {
                    pos = owner.owner.data.system.eventStatus[evRef.UniqueGuid].pos;
                    // The saved rotation is nullable, and a missing one keeps the reference's
                    // rotation while the saved position still applies.
                    if (owner.owner.data.system.eventStatus[evRef.UniqueGuid].rotate != null)
                    {
                        rotation = owner.owner.data.system.eventStatus[evRef.UniqueGuid].rotate.Value;
                    }
                }
                else
                {
                    owner.owner.data.system.eventStatus.Add(evRef.UniqueGuid, new EventState(pos, rotation));
                }
            }
            else if (owner.owner.data.system.eventStatus.ContainsKey(evRef.UniqueGuid))
            {
                owner.owner.data.system.eventStatus.Remove(evRef.UniqueGuid);
            }
            chr.setPosition(pos.X, pos.Y, pos.Z);
            chr.setScale(evRef.scale.X, evRef.scale.Y, evRef.scale.Z);
            chr.setRotation(rotation);
            chr.fixHeight = evRef.floated;
            // parent links a generated character to the character that created it. procDamageImpl
            // follows these links to pay kill rewards.
            chr.parent = parent;
            s.mapCharList.Add(chr);

            // Characters that take part in hit checks are counted in the scene's
            // hitCheckEventCount.
            if (chr.isHitCheck)
            {
                s.hitCheckEventCount++;
            }

            eventEngine.checkAllSheet(chr, true);

            // Bullets marked to appear floating, and floated events not created from a source
            // event, get zero gravity so they keep their placed height.
            if (rom.BulletAppearFloating || (!eventEngine.isCreateFromSourceEvent(rom) && evRef.floated))
            {
                chr.setGravity(0);
            }

            var rb = chr.getPhysicsObject();
            if (rb != null)
            {
                // The rigid body is reset after position, scale, rotation and gravity are all set,
                // so it starts from the final placement.
                rb.resetRigidBodyPosition();
            }
            return chr;
        }

        public bool CheckAllCondition(MapCharacter mapChr, IEnumerable<Mellero.Common.Rom.Event.Condition> condList)
        {
            return eventEngine.CheckAllCondition(mapChr, condList);
        }

        public static bool checkCondition(double a, double b, ConditionType conditionType)
        {
            return EventEngine.checkCondition(a, b, conditionType);
        }

        public ScriptRunner AddEvent(MapScene s, Event inEvent, RomItem parentRom)
        {
            return eventEngine.AddEvent(s, inEvent, parentRom);
        }

        /// <summary>
        /// Builds a display-only character for an event reference, with no event rom, no physics
        /// and zero gravity. It is not added to mapCharList, so the caller decides where it lives.
        /// </summary>
        internal MapCharacter CreateFaceCharacter(MapScene s, Catalog catalog, Mellero.Common.Rom.Map.EventRef evRef)
        {
            MapCharacter chr = new MapCharacter(null, evRef, s, true);
            chr.setPosition(evRef.pos.X, evRef.pos.Y, evRef.pos.Z);
            chr.setScale(evRef.scale.X, evRef.scale.Y, evRef.scale.Z);
            chr.setRotation(evRef.rotate);
            chr.setGravity(0);

            return chr;
        }

        /// <summary>
        /// Draws the next encounter distance from the current battle setting's step range via
        /// GetRandom.
        /// </summary>
        public void genEncountStep()
        {
            restStep = owner.GetRandom(owner.battleSetting.encountMaxSteps, owner.battleSetting.encountMinSteps);
        }

        /// <summary>
        /// Forgets the last terrain cell, so the next updateCondition applies terrain conditions
        /// again even if the hero has not changed cells.
        /// </summary>
        internal void clearCurrentChip()
        {
            currentMapChipX = currentMapChipZ = -1;
        }

        /// <summary>
        /// Per-frame player step. Conditions and map records are updated first, then jump and talk
        /// presses are latched for the next FixedUpdate and shots are processed. When a battle has
        /// a result and its scene is no longer drawn, the map state is restored.
        /// </summary>
        internal void UpdatePlayer()
        {
            MapScene m = owner;
            var gameSetting = owner.owner.catalog.getGameSettings(true);
            MapCharacter hero = m.hero;
            if (hero == null)
            {
                return;
            }

            // updateConditionEffect runs before updateCondition, so effect drawers reflect the
            // conditions held at the start of this frame.
            updateConditionEffect();
            updateCondition();
            updateMapProperty();

            if (owner.menuWindow.IsClosing() && owner.owner.data.party.verifyJoint(owner.owner.catalog))
            {
                owner.RefreshHeroMapChr(false);
            }

            if (owner.playerLocked <= 0)
            {
                // Trigger presses are only latched here. FixedUpdate consumes them and clears both
                // flags at its end, so a press seen between fixed updates still acts once.
                if (Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.JUMP, Input.GameState.WALK))
                {
                    jumpReserved = true;
                }

                if (!owner.isWindowVisible() &&
                     Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.DECIDE, Input.GameState.WALK))
                {
                    talkReserved = true;
                }
            }

            procAction(hero, gameSetting);

            // Once the battle has a result and no longer draws its scene, a game-over loss plays
            // the KO motion and the hero leaves walk motions. Music, screen color and map mode
            // come back after the battle effect finishes, or at once for an advanced game over.
            if (owner.isBattle && owner.battleSequenceManager.GetBattleResult() != Mellero.Engine.BattleEnum.BattleResultState.NonFinish &&
                !owner.battleSequenceManager.IsDrawingBattleScene)
            {
                if (owner.battleSequenceManager.GetBattleResult() == Mellero.Engine.BattleEnum.BattleResultState.Lose_GameOver && hero != null) { hero.playMotion("KO", 0.4f); }
                ChangeFromWalkToWaitMotion();

                if (owner.battleSequenceManager.GetBattleResult() == Mellero.Engine.BattleEnum.BattleResultState.Lose_Advanced_GameOver ||
                    !owner.battleSequenceManager.IsPlayingBattleEffect)
                {
                    ResumeMapBGM();
                    owner.SetScreenColor(nowScreenColor);
                    owner.EndBattleMode();
                    if (owner.isWindowVisible())
                    {
                        // The mouse cursor is unlocked again when a window is open as the battle
                        // ends.
                        Input.LockMouseCorsor(false);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed-rate step. Followers move first, then jumping runs when the player is unlocked and
        /// jumping is allowed, then the hero moves by control mode. Last comes every map
        /// character's own FixedUpdate, unless a battle runs or all events are excluded. Car
        /// control is chosen by the saved control mode, and free movement only runs in the NORMAL
        /// camera mode.
        /// </summary>
        internal void FixedUpdate(MapData map, float yangle)
        {
            MapScene m = owner;
            var gameSetting = owner.owner.catalog.getGameSettings(true);
            MapCharacter hero = m.hero;

            updateFollowers();
            owner.calcLpfTargetPos();

            if (owner.playerLocked <= 0)
            {
                if (owner.getCatalog().getGameSettings(true).hideCursorOnMoving)
                {
                    // While the player can move and the setting asks for it, the mouse cursor is
                    // locked; a locked player always unlocks it.
                    Input.LockMouseCorsor(true);
                }

                if (owner.owner.data.system.jumpAvailable)
                {
                    procJump(hero, gameSetting);
                }
            }
            else
            {
                Input.LockMouseCorsor(false);
            }

            if (owner.owner.data.start.controlMode == GameSettings.ControlMode.CAR)
            {
                procPlayerForCar();
            }
            else if (owner.CurrentCameraMode == Mellero.Common.Rom.Map.CameraControlMode.NORMAL)
            {
                procPlayerForFreeMove();
            }

            if (!owner.isBattle && !owner.IsExcludedAllEvents())
            {
                foreach (var chr in owner.mapCharList)
                {
                    chr.FixedUpdate();
                }
            }

            // Latched presses are cleared here, so each press acts in a single fixed update.
            jumpReserved = false;
            talkReserved = false;
        }

        /// <summary>
        /// Runs once per UpdatePlayer, outside battles, map-change frames and open windows. It
        /// measures horizontal walking since the last call, minus movement caused by a lift the
        /// hero rides, and feeds that distance and the frame time to the condition timers of active
        /// and reserve members. When the hero enters a new map cell, it also applies the conditions
        /// attached to the terrain underneath.
        /// </summary>
        private void updateCondition()
        {
            if (owner.isBattle || owner.IsMapChangedFrame || owner.isWindowVisible())
            {
                return;
            }

            // The lift is the first lift-mode character whose riders include the hero.
            var heroLiftList = owner.mapCharList.FirstOrDefault(c => c.liftMode && c.collisionStatus.ridedChrList.Exists(r => r.chr == owner.hero));
            var liftDist = Vector3.Zero;

            // Lift displacement only counts while the hero stays on the same lift. On the first
            // frame on a new lift, its position is only recorded. Example: the lift moved 0.3 in X
            // and the hero moved 0.3 with it, so heroMoveDist is 0 and no walking is counted.
            if (heroLiftList == prevLiftMapCharacter)
            {
                if (heroLiftList != null)
                {
                    liftDist = heroLiftList.pos - prevliftMapCharacterPos;
                    prevliftMapCharacterPos = heroLiftList.pos;
                    liftDist += liftSpinMove;
                    liftDist.Y = 0;
                }
            }
            else
            {
                prevLiftMapCharacter = heroLiftList;
                prevliftMapCharacterPos = prevLiftMapCharacter == null ? Vector3.Zero : prevLiftMapCharacter.pos;
            }
            liftSpinMove = Vector3.Zero;

            // Despite its name, moveDist is the elapsed frame time and is passed as inTime; the
            // walked length is heroMoveLength.
            float moveDist = GameMain.getElapsedTime();
            var party = owner.owner.data.party;

            var heroMoveDist = GetPlayerPosDiff(prevPlayerPos) - liftDist;
            heroMoveDist.Y = 0;
            var heroMoveLength = heroMoveDist.Length();
            // More than 1.5 in one frame is treated as a teleport, like a map change, and counts
            // as no walking.
            if (heroMoveLength > 1.5f || ChangeMap)
            {
                heroMoveLength = 0;
                ChangeMap = false;
            }


            // Active players and reserves are processed separately; the reserve flag limits which
            // kinds of recovery and damage apply.
            updateCondition(moveDist, heroMoveLength, party.Players, false);
            updateCondition(moveDist, heroMoveLength, party.Reserves, true);

            var m = owner;
            prevPlayerPos = new Vector3(m.hero.pos.X + 0.5f, m.hero.pos.Y + 0.5f, m.hero.pos.Z + 0.5f);

            var catalog = m.owner.catalog;
            // The cell is the integer part of X and Z, and terrain conditions are applied only on
            // the frame the cell changes.
            var terrainChanged = currentMapChipX != (int)m.hero.pos.X || currentMapChipZ != (int)m.hero.pos.Z;

            currentMapChipX = (int)m.hero.pos.X;
            currentMapChipZ = (int)m.hero.pos.Z;

            if (!terrainChanged)
            {
                return;
            }

            var terrain = (Mellero.Common.Resource.MapChip)null;
            var rayCastHit = new RayCastHit();
            // Terrain is looked up only when the hero is standing on something. The collider under
            // the hero decides the source: the map grid for terrain and slopes, the terrain
            // reference of a map object, or the terrain reference of a character collider.
            if (!owner.hero.isJumping(-1, rayCastHit))
            {
                var notifyTarget = rayCastHit.node?.getNotifyTarget();
                if (notifyTarget is MapClusterBuilder.MapTerrainPhysicsNotifyTarget ||
                    notifyTarget is MapClusterBuilder.MapSlopePhysicsNotifyTarget)
                {
                    terrain = m.mapDrawer.getTerrainInfo(m.map.getTerrainAttrib((int)m.hero.pos.X, (int)m.hero.pos.Z, Mellero.Common.Rom.Map.AttribDir.CENTER));
                }
                else if (notifyTarget is MapObjectCollisionNotifyTargetBase)
                {
                    terrain = owner.owner.catalog.getItemFromGuid(
                        ((MapObjectCollisionNotifyTargetBase)notifyTarget).terrainRef) as Mellero.Common.Resource.MapChip;
                }
                else if (notifyTarget is MapCharacterColliderHandler)
                {
                    terrain = owner.owner.catalog.getItemFromGuid(
                        ((MapCharacterColliderHandler)notifyTarget).TerrainRef) as Mellero.Common.Resource.MapChip;
                }
            }

            if (terrain == null) { return; }
            var conditions = terrain.GetConditionAttrGuids(catalog);
            var isUpdate = false;
            // Each non-empty condition is set on every player who is not dead, and equipment
            // release is flagged for a check. A game-over check follows when anything was set.
            foreach (var item in conditions)
            {
                if (item != System.Guid.Empty)
                {
                    foreach (var player in owner.owner.data.party.Players.Where(player => !player.IsDeadCondition()))
                    {
                        player.SetCondition(catalog, item, true);
                    }
                    owner.checkReleaseEquipments = true;
                    isUpdate = true;
                }
            }

            if (isUpdate)
            {
                checkGameover();
            }
        }

        /// <summary>
        /// Records the 3x3 block of cells around the hero as seen, skipping cells outside the map.
        /// Example: at X 0, the cells at X -1 are skipped. It also records events the hero touches
        /// by ray casting 0.75 out in the eight compass directions.
        /// </summary>
        private void updateMapProperty()
        {
            if (owner.isBattle || owner.IsMapChangedFrame || owner.isWindowVisible())
            {
                return;
            }

            var x = (int)owner.hero.pos.X;
            var y = (int)owner.hero.pos.Z;

            var inspectSize = 1;
            for (var i = -inspectSize; i < inspectSize + 1; i++)
            {
                for (var j = -inspectSize; j < inspectSize + 1; j++)
                {
                    var newX = x + i;
                    var newY = y + j;
                    if (newX >= 0 && newY >= 0 && newX < owner.map.Width && newY < owner.map.Height)
                    {
                        owner.owner.data.party.SaveMapChipVisibles(owner.map, newX, newY);
                    }
                }
            }

            var adj = 0.75f;

            CheckHitted(new Vector3(adj, 0, 0));
            CheckHitted(new Vector3(-adj, 0, 0));
            CheckHitted(new Vector3(0, 0, adj));
            CheckHitted(new Vector3(0, 0, -adj));
            CheckHitted(new Vector3(adj, 0, adj));
            CheckHitted(new Vector3(-adj, 0, adj));
            CheckHitted(new Vector3(adj, 0, -adj));
            CheckHitted(new Vector3(-adj, 0, -adj));
        }

        /// <summary>
        /// Only characters that are events are recorded, per map, through the party data.
        /// </summary>
        private void CheckHitted(Vector3 direciton)
        {
            var hitted = owner.hero.getMapCharacterWithRayCast(direciton);

            if (hitted == null)
            {
                return;
            }

            if (!hitted.IsEvent)
            {
                return;
            }

            owner.owner.data.party.SaveHittedEventGuids(owner.map, hitted.guId);
        }

        /// <summary>
        /// Adjusts a move vector near drop-offs. From the ground under the character, it casts
        /// short downward probes at steps of 0.1 out to radius, first along X, then along Z, then
        /// along the move direction. A probe is a gap when it finds nothing from maxStepHeight
        /// above the last ground height down to maxStepHeight below it. After more than five gaps
        /// in a row, that component is replaced by a push back toward the start. Without physics,
        /// or without ground under the character, vec comes back unchanged.
        /// </summary>
        internal static SharpZalvabexMath.Vector3 checkMoveVector(SharpZalvabexMath.Vector3 vec, MapCharacter chr, float radius)
        {
            ushort calcMask = 15;

            if (!chr.collisionStatus.waterCollidable)
            {
                // Characters that cannot collide with water have the water type taken out of the
                // mask, so their probes pass through water to what lies below.
                calcMask &= CollisionUtil.getInvertedImpl(CollisionType.MAP_WATER);
            }
            if (chr.rom == null)
            {
                calcMask |= 32;
            }


            // maxStepHeight plus 0.01 is both the height each probe starts above the ground and
            // half its downward length.
            float maxStepHeight = (float)Mellero.Common.Catalog.sInstance.getGameSettings(true).maxStepHeight + 0.01f;
            RayCastHit rayHit = new RayCastHit();
            SharpZalvabexMath.Vector3 pos = chr.getZalvabexPosition();
            // The first probe starts that far above the bottom of the collision shape and reaches
            // as far below it, to find the ground the character stands on.
            pos.y += chr.collisionStatus.minY + maxStepHeight;
            SharpZalvabexMath.Vector3 rayDistVec = new SharpZalvabexMath.Vector3(0, -maxStepHeight * 2, 0);

            if (chr.physics == null)
            {
                return vec;
            }

            if (!chr.physics.rayCast(pos, pos + rayDistVec, calcMask, rayHit, chr, chr.collisionStatus.lastColType))
            {
                return vec;
            }
            pos = rayHit.position;

            // Probes go toward the sign of each component, and a zero component probes the
            // negative side.
            float moveX = vec.x > 0 ? radius : -radius;

            float moveZ = vec.z > 0 ? radius : -radius;

            int hitCount = 5;
            int hit = 0;

            var hitY = pos.y;
            var distanceBetweenParallax = 0.1f;
            // The loop continues past t = 1 while gaps keep coming, so a run of gaps starting near
            // the edge can still reach six. Example: gaps from t = 0.5 reach six at t = 1.0,
            // giving vec.x = -moveX * (2 - 1.0 - 0.5) = -0.5 * moveX.
            for (var t = 0.0f; t < 1.05f || hit > 0; t += distanceBetweenParallax)
            {
                var xNow = pos;
                xNow.y = hitY;
                xNow.y += maxStepHeight;
                xNow.x += moveX * t;

                var xNowUnder = xNow;
                xNowUnder.y -= maxStepHeight * 2;

                if (!chr.physics.rayCast(xNow, xNowUnder, calcMask, rayHit))
                {
                    hit++;
                    if (hit > hitCount)
                    {
                        vec.x = -moveX * (2 - t - (hit - 1) * distanceBetweenParallax);
                        break;
                    }
                }
                else
                {
                    // Following the found ground height lets the probes climb or descend slopes
                    // and steps up to maxStepHeight at a time.
                    hitY = rayHit.position.y;
                    hit = 0;
                }
            }

            hit = 0;
            hitY = pos.y;
            for (var t = 0.0f; t < 1.05f || hit > 0; t += distanceBetweenParallax)
            {
                var zNow = pos;
                zNow.y = hitY;
                zNow.y += maxStepHeight;
                zNow.z += moveZ * t;

                var zNowUnder = zNow;
                zNowUnder.y -= maxStepHeight * 2;

                rayHit = new RayCastHit();

                if (!chr.physics.rayCast(zNow, zNowUnder, calcMask, rayHit, chr, chr.collisionStatus.lastColType))
                {
                    hit++;
                    if (hit > hitCount)
                    {
                        vec.z = -moveZ * (2 - t - (hit - 1) * distanceBetweenParallax);
                        break;
                    }
                }
                else
                {
                    hitY = rayHit.position.y;
                    hit = 0;
                }
            }

            // The diagonal pass uses the vector already adjusted by the X and Z passes, scaled to
            // radius length, and rewrites both components when it finds a gap.
            if (vec.length() > 0)
            {
                hit = 0;
                hitY = pos.y;
                var moveVec = SharpZalvabexMath.Vector3.normalize(vec) * radius;
                for (var t = 0.0f; t < 1.05f || hit > 0; t += distanceBetweenParallax)
                {
                    var znow = pos;
                    znow.y = hitY;
                    znow.y += maxStepHeight;
                    znow.x += moveVec.x * t;
                    znow.z += moveVec.z * t;

                    var znowUnder = znow;
                    znowUnder.y -= maxStepHeight * 2;

                    rayHit = new RayCastHit();

                    if (!chr.physics.rayCast(znow, znowUnder, calcMask, rayHit, chr, chr.collisionStatus.lastColType))
                    {
                        hit++;
                        if (hit > hitCount)
                        {
                            vec.x = -moveVec.x * (2 - t - (hit - 1) * distanceBetweenParallax);
                            vec.z = -moveVec.z * (2 - t - (hit - 1) * distanceBetweenParallax);
                            break;
                        }
                    }
                    else
                    {
                        hitY = rayHit.position.y;
                        hit = 0;
                    }
                }
            }

            return vec;
        }

        /// <summary>
        /// Removes every condition effect drawer from the hero and from each follower that shows an
        /// active party member.
        /// </summary>
        internal void clearConditionEffect()
        {
            var hero = owner.GetHero();
            if (hero != null)
            {
                foreach (var condition in new List<Condition>(hero.ConditionEffectDrawerDic.Keys))
                {
                    if (hero.getConditionEffectDrawer(condition) != null)
                    {
                        hero.removeEffectDrawer(condition);
                    }
                }
            }

            foreach (var data in owner.owner.data.party.Players)
            {
                var party = owner.owner.data.party;
                hero = null;
                foreach (var f in followers)
                {
                    if (party.GetPlayer(f.entry.partyIndex) == data)
                    {
                        hero = f.mapChr;
                        break;
                    }
                }

                if (hero != null)
                {
                    foreach (var condition in new List<Condition>(hero.ConditionEffectDrawerDic.Keys))
                    {
                        if (hero.getConditionEffectDrawer(condition) != null)
                        {
                            hero.removeEffectDrawer(condition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings condition effects, transparency and stamp color in line with each player's
        /// conditions, then re-sorts the train when conditions move members back. With followers
        /// hidden, the hero carries every player's effects. With followers shown, each player's
        /// effects go on that player's follower, or on the hero if the player is the train front.
        /// forceNeedSort rebuilds the train even when the order looks right.
        /// </summary>
        public void updateConditionEffect(bool forceNeedSort = false)
        {
            var hero = owner.GetHero();

            // With followers hidden, hero effects whose condition no player still has are removed.
            if (!followerVisible)
            {
                foreach (var condition in new List<Condition>(hero.ConditionEffectDrawerDic.Keys))
                {
                    if (hero.getConditionEffectDrawer(condition) != null)
                    {
                        bool exist = false;
                        foreach (var data in owner.owner.data.party.Players)
                        {
                            if (data.conditionInfoDic.ContainsKey(condition.guId))
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (!exist)
                        {
                            hero.removeEffectDrawer(condition);
                        }
                    }
                }
            }

            // Marks players whose conditions move them toward the back of the train; getOrder
            // reads it by party index.
            var enableSortMember = new bool[owner.owner.data.party.Players.Count];
            {
                int i = 0;
                // While followers are hidden, transparent collects the largest per-player opacity,
                // so the hero turns half transparent only when every player has a transparency
                // condition. Example: opacities 0.5 and 1.0 give 1.0.
                float transparent = 0;
                foreach (var data in owner.owner.data.party.Players)
                {
                    var party = owner.owner.data.party;

                    if (followerVisible)
                    {
                        hero = null;
                        foreach (var f in followers)
                        {
                            if (party.GetPlayer(f.entry.partyIndex) == data)
                            {
                                hero = f.mapChr;
                                break;
                            }
                        }

                        // A player without a follower is shown by the hero only if it is the train
                        // front. Otherwise it has no character this frame and is skipped.
                        if (hero == null)
                        {
                            Mellero.Common.GameData.Followers.Entry validMember = GetValidTrainFrontMember();
                            if (validMember.type != Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY || validMember.partyIndex != i)
                            {
                                continue;
                            }
                            else
                            {
                                hero = owner.GetHero();
                            }
                        }

                        // Effects left on the character from conditions this player no longer has
                        // are removed before current ones are added.
                        foreach (var condition in new List<Condition>(hero.ConditionEffectDrawerDic.Keys))
                        {
                            if (hero.getConditionEffectDrawer(condition) != null)
                            {
                                if (!data.conditionInfoDic.ContainsKey(condition.guId))
                                {
                                    hero.removeEffectDrawer(condition);
                                }
                            }
                        }
                    }
                    // Effect drawers are created under the default display id, and the previous id
                    // is restored afterwards.
                    uint oldId = EffectDrawer3D.sDisplayID;
                    EffectDrawer3D.sDisplayID = GameMain.sDefaultDisplayID;

                    float opacity = 1.0f;
                    MapImpactColorParamEffectParam fontColorSettings = null;

                    foreach (var conditionInfoKeyValue in data.conditionInfoDic)
                    {
                        var condition = conditionInfoKeyValue.Value.rom;
                        if (condition != null)
                        {
                            hero.addEffectDrawer(condition);

                            // Old-style condition settings use plain flags, and new-style settings
                            // read map impact parameters by id. Only the new style can set the
                            // stamp color; with several such conditions, the last one in
                            // dictionary order wins.
                            if (condition.EffectParamSettings.UseOldEffectParam)
                            {
                                if (condition.changeTrainOrder)
                                {
                                    enableSortMember[i] = true;
                                }
                                if (condition.transparent)
                                {
                                    opacity = 0.5f;
                                }
                            }
                            else
                            {
                                if (condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactEffectParamBase.ChangeTrainOrderId) is MapImpactBoolParamEffectParam
                                    && ((MapImpactBoolParamEffectParam)condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactEffectParamBase.ChangeTrainOrderId)).Enabled)
                                {
                                    enableSortMember[i] = true;
                                }
                                if (condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactEffectParamBase.TransparentId) is MapImpactBoolParamEffectParam
                                    && ((MapImpactBoolParamEffectParam)condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactEffectParamBase.TransparentId)).Enabled)
                                {
                                    opacity = 0.5f;
                                }
                                if (condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactExtendEffectParamBase.StampColorId) is MapImpactColorParamEffectParam
                                    && ((MapImpactColorParamEffectParam)condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactExtendEffectParamBase.StampColorId)).Enabled)
                                {
                                    fontColorSettings = (MapImpactColorParamEffectParam)condition.EffectParamSettings.GetMapImpactEffectParam(MapImpactExtendEffectParamBase.StampColorId);
                                }
                            }
                        }
                    }

                    if (followerVisible)
                    {
                        hero.setOpacityMultiplier(opacity);
                        hero.ChangeColorForConditionEffect(fontColorSettings);
                    }
                    else
                    {
                        if (transparent < opacity)
                        {
                            transparent = opacity;
                        }
                    }

                    EffectDrawer3D.sDisplayID = oldId;

                    // In view camera mode the drawers are not updated.
                    if (followerVisible && !isViewMode())
                    {
                        hero.updateEffectDrawer();
                    }
                    i++;
                }

                if (!followerVisible)
                {
                    hero.setOpacityMultiplier(transparent);
                }
            }

            if (!followerVisible && !isViewMode())
            {
                hero.updateEffectDrawer();
            }


            if (followerVisible)
            {
                // getOrder adds 100 to the order of a flagged party member, so it sorts after
                // unflagged ones. Example: orders 0, 1 and 2 with party member 1 flagged become 0,
                // 101 and 2, and the sort yields 0, 2, 1.
                Func<Mellero.Common.GameData.Followers.Entry, int> getOrder = (x) => { return x.order + (x.type == Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY && enableSortMember.Length > x.partyIndex && enableSortMember[x.partyIndex] ? 100 : 0); };
                var needSort = false;
                var oldOrder = -1;
                // A sort is needed only when the saved list is not ascending under getOrder.
                foreach (var item in owner.owner.data.start.followers.list)
                {
                    var order = getOrder(item);
                    if (order < oldOrder)
                    {
                        needSort = true;
                    }
                    oldOrder = order;
                }

                // The train is rebuilt through the sort sequence and completed immediately. After
                // a game over it is left as it is.
                if ((forceNeedSort | needSort) && !owner.isGameOver)
                {
                    var sortedList = owner.owner.data.start.followers.list.OrderBy(x => getOrder(x)).ToList();
                    owner.mapEngine.startFollowerSort();
                    foreach (var item in sortedList)
                    {
                        switch (item.type)
                        {
                            case Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY:
                                pushFollower(item.partyIndex, item.order);
                                break;
                            case Mellero.Common.GameData.Followers.Entry.FollowerType.GRAPHIC:
                            case Mellero.Common.GameData.Followers.Entry.FollowerType.GRAPHIC_ALWAYS_FRONT:
                                pushFollower(item.graphic, item.order);
                                break;
                        }
                    }
                    owner.mapEngine.endFollowerSort(true);
                }
            }
        }

        /// <summary>
        /// True when any active player has a condition whose rom marks map slip damage.
        /// </summary>
        private bool partyHasSlipDamage()
        {
            foreach (var player in owner.owner.data.party.Players)
            {
                foreach (var condition in player.conditionInfoDic)
                {
                    if (condition.Value.rom?.IsMapSlipDamage ?? false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a jump when one was latched, the hero is on the ground and its height is not
        /// fixed. The upward velocity is ten times the jump power: the saved custom power when
        /// enabled, otherwise the game setting's. The jumpup, landing and wait motions then follow
        /// the vertical velocity.
        /// </summary>
        private void procJump(MapCharacter hero, GameSettings gs)
        {
            var rb = hero.getRigidbody();
            if (jumpReserved &&
                !hero.isJumping(-1, null, true) &&
                !hero.fixHeight)
            {
                var jumpPower = owner.owner.data.system.useCustomJumpPower ? owner.owner.data.system.customJumpPower :
                    gs.controlSettings.jumpPower;
                rb.activate(true);
                rb.setLinearVelocity(new SharpZalvabexMath.Vector3(0, jumpPower * 10, 0),
                    new SharpZalvabexMath.Vector3(0.0f, 1.0f, 0.0f));
                if (hero.isChangeMotionAvailable())
                {
                    hero.playMotion("jumpup", 0.2f, false, true);
                }
                Audio.PlaySound(owner.owner.se.jump);
            }

            // Falling faster than 0.01 while airborne plays landing. Once vertical velocity stops
            // falling, landing changes to wait. A jumpup motion that ends on the ground without
            // falling also returns to wait.
            float jumpVelocity = rb?.getLinearVelocity().y ?? 0.0f;
            if (hero.isJumping() && jumpVelocity < -0.01f && hero.isChangeMotionAvailable())
            {
                hero.playMotion("landing", 0.2f);
            }
            if (jumpVelocity > -0.01f && hero.currentMotion == "landing" && hero.isChangeMotionAvailable())
            {
                hero.playMotion("wait", 0.2f);
            }
            if (jumpVelocity < 0.01f && !hero.isJumping() && hero.currentMotion == "jumpup" && hero.isChangeMotionAvailable())
            {
                hero.playMotion("wait", 0.2f);
            }
        }

        /// <summary>
        /// Each action slot i uses the key bit ACTION1 shifted left by i, so slots must match
        /// consecutive action key flags. While the player is locked, a burst queued in the previous
        /// update is cancelled instead of fired.
        /// </summary>
        private void procAction(MapCharacter hero, GameSettings gs)
        {
            Input.KeyStates key = Input.KeyStates.ACTION1;
            for (int i = 0; i < Input.actionCnt; ++i)
            {
                if (shotInfos[i] == null)
                {
                    shotInfos[i] = new ShotInfo();
                    shotInfos[i].init(gs.actionSettings.actionSourceTypeIds[i], owner.owner.catalog);
                }

                if (owner.playerLocked <= 0)
                {
                    shotInfos[i].update(hero, key, owner.owner.data.party.getHeroName(0));
                }
                else
                {
                    shotInfos[i].removeLastQueue(hero, key);
                }
                key = (Input.KeyStates)((int)key << 1);
            }
        }

        /// <summary>
        /// Car-style control: left and right steer the heading, up and down drive along it.
        /// Steering comes from keyboard axes, with the camera rotate keys as extra digital turn
        /// keys, is limited to ±1 and is scaled by steeringSpeed. Vehicles get a steering value,
        /// and other characters are turned directly. Movement then goes through the same encounter,
        /// walk and talk steps as free movement, with fixDir set so the heading is kept.
        /// </summary>
        private void procPlayerForCar()
        {
            MapScene m = owner;
            var hero = owner.hero;
            float heroRot = hero.getDirectionRadian();
            var move = new Vector3(0, 0, 0);

            if (owner.owner.data.system.walkAvailable)
            {
                bool leftFromInput = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.LEFT, Input.GameState.WALK);
                bool rightFromInput = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.RIGHT, Input.GameState.WALK);

                if (!leftFromInput)
                {
                    leftFromInput = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.CAMERA_HORIZONTAL_ROT_CLOCKWISE,
                        Input.GameState.WALK);
                }

                if (!rightFromInput)
                {
                    rightFromInput = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.CAMERA_HORIZONTAL_ROT_COUNTER_CLOCKWISE,
                        Input.GameState.WALK);
                }

                float axis = Input.GetAxis(Input.KeyStates.RIGHT, Input.GameState.WALK, onlyKeyboard: true);
                float axisReverse = Input.GetAxis(Input.KeyStates.LEFT, Input.GameState.WALK, onlyKeyboard: true);

                // Of the two directions, the larger deflection wins. After the sign flip below,
                // left is positive, matching the +1.0 the left key adds.
                if (Math.Abs(axis) < Math.Abs(axisReverse))
                {
                    axis = axisReverse;
                }

                axis *= -1.0f;
                
                bool isForceSpin = false;
                // The digital keys only add steering when the axis was neutral last update and is
                // neutral now, so keyboard axis input and digital keys do not both apply.
                if (recentAxisIsNeutral && Math.Abs(axis) < 0.01f)
                {
                    isForceSpin = true;
                }
                recentAxisIsNeutral = Math.Abs(axis) < 0.01f;

                if (isForceSpin)
                {
                    if (leftFromInput)
                    {
                        axis += 1.0f;
                    }

                    if (rightFromInput)
                    {
                        axis -= 1.0f;
                    }
                }

                // Steering is limited to a magnitude of 1 before steeringSpeed scales it.
                var absAxis = Math.Abs(axis);
                if (absAxis > 1)
                {
                    axis /= absAxis;
                }

                var gs = m.owner.catalog.getGameSettings(true);
                var s = gs.controlSettings;
                axis *= s.steeringSpeed;

                if (m.hero.dirMethod == MapCharacter.DirectionMethods.NORMAL)
                {
                    heroRot += axis;
                }

                if (m.playerLocked == 0)
                {
                    if (m.hero.isVehicle())
                    {
                        // Vehicles ignore steering below 0.25 in magnitude once steeringSpeed has
                        // scaled it.
                        if (Math.Abs(axis) < 0.25f)
                        {
                            axis = 0;
                        }

                        m.hero.setSteeringValue(axis * s.steeringSpeed);

                        if (gs.isTpsMode)
                        {
                            // TPS mode puts the camera behind the vehicle, at the heading plus 180
                            // degrees.
                            m.yAngle = m.hero.getDirectionDegree(false) + 180;
                        }
                    }
                    else
                    {
                        if (s.carSteeringMode)
                        {
                            axis /= 60.0f;

                            var nowDiff =
                               (new Vector3(m.hero.pos.X + 0.5f, m.hero.pos.Y + 0.5f, m.hero.pos.Z + 0.5f) - lastPlayerPos).Length();
                            axis *= nowDiff;
                            axisReverse = Math.Abs(axis);
                            if (axisReverse > s.steeringSpeed)
                            {
                                axis /= axisReverse;
                            }
                        }

                        // Non-vehicle characters are turned directly to heroRot, and their
                        // transform is refreshed at once.
                        m.hero.setDirectionFromRadian(heroRot, true, true);
                        m.hero.UpdateTransform(owner.mapDrawer);

                        if (gs.isTpsMode)
                        {
                            m.yAngle = heroRot * 180.0f / (float)Math.PI + 180;
                        }
                    }
                }
            }

            move = Vector3.Zero;

            var walkMove = false;
            if (m.playerLocked == 0 && (!owner.isBattle && !owner.IsMapChangedFrame))
            {
                var hitCollisionEvent = false;
                // Encounter and touch events run before movement input; an encounter that starts a
                // battle skips the rest of this update's movement.
                checkEncountAndRunNotCollidableEvent(ref walkMove, ref hitCollisionEvent);

                if (!walkMove)
                {
                    if (owner.owner.data.system.walkAvailable)
                    {
                        // BACK_GEAR is read as held, so the sign flips on every fixed update while
                        // the key is down.
                        if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.BACK_GEAR, Input.GameState.WALK))
                        {
                            isBackGearMode *= -1;
                        }
                        var moveCount = 0;
                        var up = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.UP, Input.GameState.WALK);
                        var down = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DOWN, Input.GameState.WALK);
                        var moveByAccel = false;

                        var upAxis = Input.GetAxis(Input.KeyStates.UP, Input.GameState.WALK, onlyKeyboard: false);
                        if (!Input.IsAxisOverDeadZone(Input.KeyStates.UP, upAxis, Input.GameState.WALK))
                        {
                            upAxis = 0;
                        }
                        else
                        {
                            moveByAccel = true;
                        }
                        var downAxis = Input.GetAxis(Input.KeyStates.DOWN, Input.GameState.WALK, onlyKeyboard: false);
                        if (!Input.IsAxisOverDeadZone(Input.KeyStates.DOWN, downAxis, Input.GameState.WALK))
                        {
                            downAxis = 0;
                        }
                        else
                        {
                            moveByAccel = true;
                        }

                        // Digital up or down adds acceleration along the heading and overrides
                        // analog acceleration for this update. Pressing both cancels out.
                        if (up && !down)
                        {
                            m.hero.addAccelValue(isBackGearMode);
                            move.X += (float)Math.Sin(heroRot);
                            move.Z += (float)Math.Cos(heroRot);
                            moveCount++;
                            moveByAccel = false;
                        }
                        if (down && !up)
                        {
                            m.hero.addAccelValue(-isBackGearMode);
                            move.X -= (float)Math.Sin(heroRot);
                            move.Z -= (float)Math.Cos(heroRot);
                            moveCount++;
                            moveByAccel = false;
                        }

                        // Of the two analog triggers, the larger deflection is used along the
                        // heading.
                        if (Math.Abs(upAxis) < Math.Abs(downAxis))
                        {
                            upAxis = downAxis;
                        }
                        upAxis *= -1.0f;
                        move.X -= (float)Math.Sin(heroRot) * upAxis;
                        move.Z -= (float)Math.Cos(heroRot) * upAxis;

                        var gameSettings = m.owner.catalog.getGameSettings(true);

                        if (moveByAccel)
                        {
                            m.hero.addAccelValue(upAxis * gameSettings.actionSettings.player.accel * isBackGearMode);
                        }

                        if (0 < moveCount)
                        {
                            move.X /= (float)Math.Sqrt(moveCount);
                            move.Z /= (float)Math.Sqrt(moveCount);
                        }
                    }

                    procPlayerWalk(move, true);
                    // No movement, or running into a collision event, returns a walk or run motion
                    // to wait.
                    if (!(move.LengthSquared() > 0) || hitCollisionEvent)
                    {
                        ChangeFromWalkToWaitMotion();
                    }

                    if (talkReserved)
                    {
                        if (eventEngine.checkAndRunTalkableScript())
                        {
                            StopPlayer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches to wait only from a walk-type motion, only on the ground and only when motion
        /// changes are allowed, so jump and other motions are left alone.
        /// </summary>
        private void ChangeFromWalkToWaitMotion()
        {
            var m = owner;
            if (!m.hero.isJumping())
            {
                if (m.hero.currentMotion == "walk" || m.hero.currentMotion == "run" || m.hero.currentMotion == m.hero.walkMoton)
                {
                    if (m.hero.isChangeMotionAvailable())
                    {
                        m.hero.playMotion("wait", 0.2f);
                    }
                }
            }
        }

        /// <summary>
        /// Clears inertial speed and plays wait. It is used when touching or talking starts an
        /// event.
        /// </summary>
        internal void StopPlayer()
        {
            currentSpeed = Vector3.Zero;
            owner.hero.playMotion("wait", 0.2f);
        }

        /// <summary>
        /// Camera-relative movement. Input is rotated by the camera yaw, or by the VR headset yaw
        /// plus offset when VR is ready, and passed to procPlayerWalk. The third-person camera yaw
        /// is then eased toward the hero's back. When the player is locked, in battle or on a
        /// map-change frame, inertial speed is cleared and footsteps are reset.
        /// </summary>
        private void procPlayerForFreeMove()
        {
            MapScene m = owner;

            var move = new Vector3(0, 0, 0);

            var rot_y = 0.0;
            if (SharpZalvabexVr.Func.IsReady())
            {
                rot_y = SharpZalvabexVr.Func.GetHmdRotateY() + owner.GetVrCameraData().GetCombinedOffsetRotateY();
            }
            else
            {
                // yAngle is in degrees and is converted to radians for the trigonometry below.
                rot_y = m.yAngle / 180.0f * Math.PI;
            }

            var walkMove = false;
            if (m.playerLocked == 0 && (!owner.isBattle && !owner.IsMapChangedFrame))
            {
                var hitCollisionEvent = false;
                checkEncountAndRunNotCollidableEvent(ref walkMove, ref hitCollisionEvent);

                if (!walkMove)
                {
                    if (owner.owner.data.system.walkAvailable)
                    {
                        // Each axis keeps whichever of its two directions is deflected more;
                        // onlyKeyboard is set for these reads.
                        var currentX =
                            Input.GetAxis(Input.KeyStates.RIGHT, Input.GameState.WALK,
                                onlyKeyboard: true);
                        var revX = Input.GetAxis(Input.KeyStates.LEFT, Input.GameState.WALK,
                            onlyKeyboard: true);
                        if (Math.Abs(currentX) < Math.Abs(revX))
                        {
                            currentX = revX;
                        }

                        var currentZ =
                            Input.GetAxis(Input.KeyStates.UP, Input.GameState.WALK,
                                onlyKeyboard: true);
                        var revZ = Input.GetAxis(Input.KeyStates.DOWN, Input.GameState.WALK,
                            onlyKeyboard: true);
                        if (Math.Abs(currentZ) < Math.Abs(revZ))
                        {
                            currentZ = revZ;
                        }

                        float lengthSq = currentX * currentX + currentZ * currentZ;
                        
                        // With no axis input, the digital keys give unit steps, and lengthSq is
                        // forced to 1 so they pass the dead zone.
                        if (lengthSq == 0)
                        {
                            currentX = 0;
                            currentZ = 0;

                            if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.UP, Input.GameState.WALK))
                            {
                                currentZ += 1.0f;
                            }

                            if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DOWN, Input.GameState.WALK))
                            {
                                currentZ -= 1.0f;
                            }

                            if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.LEFT, Input.GameState.WALK))
                            {
                                currentX -= 1.0f;
                            }

                            if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.RIGHT, Input.GameState.WALK))
                            {
                                currentX += 1.0f;
                            }

                            if (currentX != 0 || currentZ != 0)
                            {
                                lengthSq = 1;
                            }
                        }

                        if (lengthSq > DEAD_ZONE)
                        {
                            var vec = new Vector2(currentX, currentZ);
                            // Input is normalized only when |x| + |y| exceeds 1. A diagonal of
                            // (0.6, 0.6) becomes about (0.71, 0.71), while (0.5, 0.4) is kept as
                            // it is.
                            if (Math.Abs(vec.X) + Math.Abs(vec.Y) > 1)
                            {
                                vec.Normalize();
                            }

                            var rotY = rot_y;

                            var gs = owner.owner.catalog.getGameSettings(true);
                            if (gs.RoundWalkDirectionToCardinal && gs.axisMode == GameSettings.AxisMode.HorizonXZ && !gs.Radicon)
                            {
                                // The camera yaw is rounded to the nearest quarter turn. Example:
                                // 100 degrees is 1.745 rad; divided by pi/2 that gives 1.11, which
                                // rounds to 1, so movement uses 90 degrees.
                                rotY = Math.Round(rot_y / (Math.PI/2)) * (Math.PI/2);
                            }

                            // Input right maps to (cos, -sin) and input forward to (-sin, -cos) in
                            // X and Z.
                            move.X += vec.X * (float) Math.Cos(rotY);
                            move.Z -= vec.X * (float) Math.Sin(rotY);

                            move.X -= vec.Y * (float)Math.Sin(rotY);
                            move.Z -= vec.Y * (float)Math.Cos(rotY);
                        }

                        // xAngle is normalized into 0 to 360; between 90 and 270, horizontal
                        // movement is reversed.
                        var normalized = (owner.xAngle % 360 + 360) % 360;
                        if (normalized >= 90 && normalized < 270)
                        {
                            move.X *= -1;
                            move.Z *= -1;
                        }

                        // In the vertical XY axis mode, forward input moves along Y instead of Z.
                        if (owner.owner.catalog.getGameSettings(true).axisMode == GameSettings.AxisMode.VerticalXY)
                        {
                            move.Y = -move.Z;
                            move.Z = 0;
                        }
                    }

                    procPlayerWalk(move);
                    if (move.Length() > 0 && !hitCollisionEvent)
                    {
                        var hero = owner.hero;
                        var rb = hero.getRigidbody();
                        SharpZalvabexMath.Vector3 velocity = rb?.getLinearVelocity() ?? SharpZalvabexMath.Vector3.zero;
                        velocity.y = 0;
                        // tpsApplyRate grows by 0.0001 per update while walking, but is held below
                        // MAX_TPS_APPLY_RATE times the horizontal speed. Stopping decays it by
                        // 0.001 per update, down to 0.
                        tpsApplyRate += 0.0001f;

                        if (tpsApplyRate > MAX_TPS_APPLY_RATE * velocity.length())
                        {
                            tpsApplyRate -= 0.001f;
                        }
                    }
                    else
                    {
                        tpsApplyRate -= 0.001f;
                        if (tpsApplyRate < 0)
                        {
                            tpsApplyRate = 0;
                        }
                        if (!m.hero.isJumping())
                        {
                            if (m.hero.currentMotion == "walk" || m.hero.currentMotion == "run" || m.hero.currentMotion == m.hero.walkMoton)
                            {
                                if (m.hero.isChangeMotionAvailable())
                                {
                                    m.hero.playMotion("wait", 0.2f);
                                    m.hero.getRigidbody().setAngularDamping(1.0f);
                                }
                            }
                        }
                    }

                    // Camera follow applies only without scrolling, player lock or a fixed camera,
                    // in view mode or TPS, and while the camera looks at the player.
                    if (!owner.IsCameraScroll && owner.playerLocked == 0 && !owner.mapFixCamera)
                    {
                        var gs = owner.owner.catalog.getGameSettings(true);
                        if (owner.CurrentCameraMode == Mellero.Common.Rom.Map.CameraControlMode.VIEW || gs.isTpsMode)
                        {
                            if (owner.IsLookAtPlayer)
                            {
                                if (gs.smoothCameraControl)
                                {
                                    // relative scales per-update rates to a 60 fps frame.
                                    var relative = GameMain.getRelativeParam60FPS();

                                    var manualRotation = Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.CAMERA_HORIZONTAL_ROT_CLOCKWISE, Input.GameState.WALK) ||
                                                         Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.CAMERA_HORIZONTAL_ROT_COUNTER_CLOCKWISE, Input.GameState.WALK);

                                    // tpsFollowRate ramps up by 0.0075 per 60 fps frame while
                                    // walking without manual rotation, and down by 0.0125
                                    // otherwise. It stays within 0 to 1.
                                    if (move.Length() > 0 && !hitCollisionEvent && !manualRotation)
                                    {
                                        tpsFollowRate = Math.Min(1, tpsFollowRate + TPS_FOLLOW_RAMP * relative);
                                    }
                                    else
                                    {
                                        tpsFollowRate = Math.Max(0, tpsFollowRate - TPS_FOLLOW_DAMP * relative);
                                    }

                                    if (tpsFollowRate > 0 && !manualRotation)
                                    {
                                        // diff is the signed angle from yAngle to the hero's back
                                        // direction, wrapped into -180 to 180. Example: a back
                                        // direction of 200 and yAngle 10 give (200 - 10 + 180) mod
                                        // 360 - 180 = -170.
                                        var diff = (((owner.hero.getDirectionRadian() * 180 / (float)Math.PI + 180) - owner.yAngle + 180) % 360 + 360) % 360 - 180;
                                        // Follows only while |diff| is below 160, so the camera
                                        // does not swing round when the hero walks toward it. At
                                        // diff 90 and full rate, applyRate is 0.0125 and the
                                        // camera turns 1.125 degrees.
                                        if (180 - Math.Abs(diff) > TPS_FOLLOW_DEADZONE)
                                        {
                                            var applyRate = (TPS_FOLLOW_SPEED) * tpsFollowRate * relative;
                                            if (applyRate > 1)
                                            {
                                                applyRate = 1;
                                            }
                                            owner.yAngle += diff * applyRate;
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-smooth follow: yAngle is shifted by 360 to lie within
                                    // 175 of the hero's back direction. If the two are still 175
                                    // or more apart it is left alone; otherwise it is blended
                                    // toward the back direction by tpsApplyRate.
                                    var playerYAngle = owner.hero.getDirectionRadian() * 180 / (float)Math.PI + 180;
                                    if (owner.yAngle < playerYAngle - 175)
                                    {
                                        owner.yAngle += 360;
                                    }
                                    else if (owner.yAngle > playerYAngle + 175)
                                    {
                                        owner.yAngle -= 360;
                                    }
                                    if (Math.Abs(owner.yAngle - playerYAngle) >= 175)
                                    {
                                        playerYAngle = owner.yAngle;
                                    }

                                    owner.yAngle = (owner.yAngle * (1 - tpsApplyRate) + playerYAngle * tpsApplyRate);
                                }
                            }
                        }
                    }

                    if (talkReserved)
                    {
                        // A talk press that starts a script stops the walk motion and raises the
                        // damping of the hero's body, when motion changes are allowed.
                        if (eventEngine.checkAndRunTalkableScript())
                        {
                            if (m.hero.isChangeMotionAvailable())
                            {
                                m.hero.playMotion("wait", 0.2f);
                                m.hero.getRigidbody().setPositionDamping(0.9999f);
                                m.hero.getRigidbody().setAngularDamping(1.0f);
                            }
                        }
                    }
                }
            }
            else
            {
                // stepCount -1 makes the next footstep call reset the count to 0 without playing a
                // sound.
                currentSpeed = Vector3.Zero;
                stepCount = -1;
            }
        }

        /// <summary>
        /// True when inertia is switched off, or when the relevant deceleration is exactly 1.0; the
        /// air value is used while the hero's height is fixed.
        /// </summary>
        private bool isUnuseInertia()
        {
            var gs = owner.owner.catalog.getGameSettings(true);

            if (gs.actionSettings.player.unuseInertia)
            {
                return true;
            }

            var walk = gs.actionSettings.player;
            var decSpeed = owner.hero.fixHeight ? walk.decSpeedInAir : walk.decSpeed;

            return decSpeed == 1.0f;
        }

        /// <summary>
        /// Advances one group's condition timers by inTime seconds and inWalkSteps distance. The
        /// afterTime and afterSteps counters count down, and expired conditions are removed after
        /// the loop, because the dictionary cannot change while it is enumerated. Slip damage ticks
        /// when the whole-second or whole-step counter increases. Reserves recover only when the
        /// setting allows it and never take new-style slip damage. Returns whether any condition
        /// was removed.
        /// </summary>
        private bool updateCondition(float inTime, float inWalkSteps, List<Mellero.Common.GameData.Hero> inHeros, bool inReserves)
        {
            var gameSettings = owner.owner.catalog.getGameSettings(true);
            var forceProcessForReserves = !inReserves || gameSettings.UseReservesReleaseConditionProcessing;
            bool resultRecovery = false;
            bool resultDamage = false;
            var playerIsDead = false;
            foreach (var data in inHeros)
            {
                List<System.Guid> removeIdList = null;
                foreach (var conditionInfoKeyValue in data.conditionInfoDic)
                {
                    var conditionInfo = conditionInfoKeyValue.Value;

                    if (forceProcessForReserves)
                    {
                        // Recovery kinds are bit flags, so one condition can count down both time
                        // and steps.
                        if (((int)conditionInfo.recovery & (int)Condition.RecoveryType.afterTime) != 0)
                        {
                            conditionInfo.restMapTime -= inTime;
                            if (conditionInfo.restMapTime <= 0)
                            {
                                if (removeIdList == null)
                                {
                                    removeIdList = new List<Guid>(data.conditionInfoDic.Count);
                                }
                                removeIdList.Add(conditionInfoKeyValue.Key);
                            }
                        }

                        if (((int)conditionInfo.recovery & (int)Condition.RecoveryType.afterSteps) != 0)
                        {
                            conditionInfo.restMapWalkSteps -= inWalkSteps;
                            if (conditionInfo.restMapWalkSteps <= 0)
                            {
                                if (removeIdList == null)
                                {
                                    removeIdList = new List<Guid>(data.conditionInfoDic.Count);
                                }
                                removeIdList.Add(conditionInfoKeyValue.Key);
                            }
                        }
                    }

                    // The integer parts before and after adding decide whether a tick happened.
                    // Example: mapDamageTime 2.9 plus 0.2 is 3.1, so afterTimeStep is 3; with a
                    // cycle of 3, 3 % 3 is 0 and damage applies.
                    var beforeTimeStep = (int)conditionInfo.mapDamageTime;
                    var beforeWalkStep = (int)conditionInfo.SlipDamageCycle.WalkSteps;
                    conditionInfo.mapDamageTime += inTime;
                    conditionInfo.SlipDamageCycle.WalkSteps += inWalkSteps;
                    var afterTimeStep = (int)conditionInfo.mapDamageTime;
                    var afterWalkStep = (int)conditionInfo.SlipDamageCycle.WalkSteps;

                    var mapTimeProcess = 0.0f < inTime && beforeTimeStep < afterTimeStep;
                    var mapWalkProcess = 0.0f < inWalkSteps && beforeWalkStep < afterWalkStep;

                    if (mapTimeProcess || mapWalkProcess)
                    {
                        var condition = conditionInfoKeyValue.Value.rom;
                        if (condition != null)
                        {
                            if (condition.EffectParamSettings.UseOldEffectParam)
                            {
                                // Old-style slip damage ticks on the time counter only, and a
                                // cycle of 0 turns it off.
                                if (condition.slipDamage && condition.MapSlipDamageCycle != 0 && afterTimeStep % condition.MapSlipDamageCycle == 0)
                                {
                                    var damageValue = 0;
                                    switch (condition.mapSlipDamageType)
                                    {
                                        case Condition.SlipDamageType.fixed_value:
                                            damageValue = condition.mapSlipDamageParam;
                                            break;
                                        // Rate damage is HP times the percent parameter, divided
                                        // by 100, and 100 or less becomes 1. Example: 250 HP at 10
                                        // gives 2500, so 25; 40 HP at 2 gives 80, so 1.
                                        case Condition.SlipDamageType.present_value_rate:
                                            damageValue = data.hitpoint * condition.mapSlipDamageParam;
                                            damageValue = damageValue > 100 ? damageValue / 100 : 1;
                                            break;
                                        case Condition.SlipDamageType.max_value_rate:
                                            damageValue = data.maxHitpoint * condition.mapSlipDamageParam;
                                            damageValue = damageValue > 100 ? damageValue / 100 : 1;
                                            break;
                                    }
                                    if (data.rom != null)
                                    {
                                        // The reduction percent scales damage down. Example: 25
                                        // with a 20 percent reduction gives 25 * 80 / 100 = 20.
                                        var poisonDamageReductionRate = data.poisonDamageReductionPercent;
                                        damageValue = (damageValue * (100 - poisonDamageReductionRate)) / 100;
                                    }
                                    data.consumptionStatusValue.SubStatus(gameSettings.maxHPStatusID, damageValue);
                                    data.hitpoint -= damageValue;
                                    // Old-style slip damage never kills: HP is held at 1. The flag
                                    // requests a game-over check after all members are processed.
                                    if (data.hitpoint <= 0)
                                    {
                                        data.consumptionStatusValue.SetStatus(gameSettings.maxHPStatusID, 1);
                                        data.hitpoint = 1;
                                        playerIsDead = true;
                                    }
                                    resultDamage = true;
                                }
                            }
                            else
                            {
                                if (!inReserves)
                                {
                                    foreach (var actionItem in condition.EffectParamSettings.GetAbnormalActionList())
                                    {
                                        var actionFlag = false;
                                        var slipDamageActionItem = actionItem as SlipDamageEffectParam;
                                        if (slipDamageActionItem != null && slipDamageActionItem.Situation == SlipDamageEffectParam.SituationType.Map
                                            && slipDamageActionItem.SlipDamageCycle != 0)
                                        {
                                            // StepsCycle ticks on the elapsed-time counter, and
                                            // DistanceCycle ticks on the walked-distance counter.
                                            switch (slipDamageActionItem.MapSlipDamageCycle)
                                            {
                                                case SlipDamageEffectParam.SlipDamageCycleType.StepsCycle:
                                                    actionFlag = mapTimeProcess && afterTimeStep % slipDamageActionItem.SlipDamageCycle == 0;
                                                    break;
                                                case SlipDamageEffectParam.SlipDamageCycleType.DistanceCycle:
                                                    actionFlag = mapWalkProcess && afterWalkStep % slipDamageActionItem.SlipDamageCycle == 0;
                                                    break;
                                            }
                                            if (actionFlag)
                                            {
                                                var statusParam = gameSettings.GetCastStatusParamInfo(slipDamageActionItem.StatusId);
                                                if (statusParam != null)
                                                {
                                                    var statusValue = data.consumptionStatusValue;
                                                    var damageValue = 0;
                                                    switch (slipDamageActionItem.SlipDamageType)
                                                    {
                                                        case Condition.SlipDamageType.fixed_value:
                                                            damageValue = slipDamageActionItem.SlipDamageParam;
                                                            break;
                                                        case Condition.SlipDamageType.present_value_rate:
                                                            // present_value_rate uses the current value in
                                                            // consumptionStatusValue, and max_value_rate uses
                                                            // the value in statusValue. Both take the percent
                                                            // and divide by 100.
                                                            damageValue = statusValue.GetStatus(statusParam.guId) * slipDamageActionItem.SlipDamageParam / 100;
                                                            break;
                                                        case Condition.SlipDamageType.max_value_rate:
                                                            damageValue = data.statusValue.GetStatus(statusParam.guId) * slipDamageActionItem.SlipDamageParam / 100;
                                                            break;
                                                    }
                                                    var isSlipDamageParamPlus = slipDamageActionItem.SlipDamageParam >= 0;
                                                    // A zero result becomes 1, or -1 for a negative
                                                    // parameter, so each tick changes the status.
                                                    if (damageValue == 0)
                                                    {
                                                        damageValue = isSlipDamageParamPlus ? 1 : -1;
                                                    }

                                                    if (data.rom != null && damageValue > 0)
                                                    {
                                                        var poisonDamageReductionRate = data.poisonDamageReductionPercent;
                                                        damageValue = (damageValue * (100 - poisonDamageReductionRate)) / 100;
                                                    }

                                                    var slipDamageLimitValue = slipDamageActionItem.SlipDamageLimit;
                                                    if (0 < damageValue)
                                                    {
                                                        // With a positive limit, damage stops at the limit.
                                                        // Example: status 12, limit 10 and damage 5 reduce
                                                        // the status, and the shown damage becomes max(0, 5
                                                        // - 10 + 7) = 2, the part that was above the limit.
                                                        // A status already at or below the limit takes
                                                        // nothing.
                                                        var isLimitCase = 0 < slipDamageLimitValue;
                                                        var isLowest = statusValue.GetStatus(statusParam.guId) <= slipDamageLimitValue;
                                                        if (isLimitCase && isLowest)
                                                        {
                                                            damageValue = 0;
                                                        }
                                                        else if (isLimitCase || !isLowest)
                                                        {
                                                            statusValue.SubStatus(statusParam.guId, damageValue);
                                                            if (isLimitCase)
                                                            {
                                                                if (statusValue.GetStatus(statusParam.guId) < slipDamageLimitValue)
                                                                {
                                                                    damageValue = Math.Max(0, damageValue - slipDamageLimitValue + statusValue.GetStatus(statusParam.guId));
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (damageValue < 0)
                                                    {
                                                        // Negative damage heals, and the limit is reset to 0
                                                        // for the range calls that follow.
                                                        slipDamageLimitValue = 0;
                                                        statusValue.SubStatus(statusParam.guId, damageValue);
                                                    }

                                                    if (damageValue != 0)
                                                    {
                                                        statusValue.Max(statusParam.guId, slipDamageLimitValue);
                                                        statusValue.Min(statusParam.guId, data.statusValue.GetStatus(statusParam.guId));
                                                    }

                                                    // The new value is written back to hitpoint or
                                                    // magicpoint. Any "mhp" change also requests the
                                                    // game-over check.
                                                    switch (statusParam.Key)
                                                    {
                                                        case "mhp":
                                                            data.hitpoint = statusValue.GetStatus(statusParam.guId);
                                                            playerIsDead = true;
                                                            break;
                                                        case "mmp":
                                                            data.magicpoint = statusValue.GetStatus(statusParam.guId);
                                                            break;
                                                    }

                                                    // Damage numbers show at the member's character on
                                                    // screen when enabled; a member without a character
                                                    // shows none.
                                                    if (GameMain.instance.catalog.getGameSettings(true).ShowFieldBattleDamage)
                                                    {
                                                        MapCharacter mapChr = GetMapChr(data);
                                                        if (mapChr != null)
                                                        {
                                                            int x, y;
                                                            owner.GetCharacterScreenPos(mapChr, out x, out y, MapScene.EffectPosType.Body);
                                                            owner.fieldBattleViewer.AddDamageDisplay(mapChr, new Vector2(x, y), damageValue, isSlipDamageParamPlus, statusParam);
                                                        }
                                                    }
                                                    resultDamage = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (resultDamage)
                {
                    data.CheckAttachForceCondition();
                }

                if (removeIdList != null)
                {
                    foreach (var removeId in removeIdList)
                    {
                        data.RecoveryCondition(Catalog.sInstance, removeId, Condition.RecoveryType.afterTime);
                    }
                    resultRecovery = true;
                }
            }

            // The game-over check runs once, after every member of the group is processed.
            if (playerIsDead)
            {
                checkGameover();
            }

            return resultRecovery;
        }

        /// <summary>
        /// Applies a move vector to the hero. It picks the run or walk motion, turns the hero
        /// toward the move unless fixDir is set, converts the vector to speed and walks the hero
        /// through XZTweener, then checks for events touched by the move. Without inertia, speed is
        /// applied directly; vehicles are driven by force with braking; other characters accelerate
        /// and decelerate through currentSpeed.
        /// </summary>
        private void procPlayerWalk(Vector3 move, bool fixDir = false)
        {
            MapScene m = owner;

            if (move.LengthSquared() > 0 &&
                !m.hero.isJumping(-1, null, true) &&
                m.hero.isChangeMotionAvailable())
            {
                if (IsInDash())
                {
                    m.hero.playMotion("run", 0.2f);
                }
                else
                {
                    m.hero.PlayWalkMotion(0.2f, false, false);
                }
            }

            if (!fixDir && (!owner.IsCameraScroll && owner.playerLocked == 0 && move.LengthSquared() > 0))
            {
                // Atan2 of X over Z makes +Z a heading of 0, matching the sin and cos use in car
                // control.
                float newRot = (float)Math.Atan2(move.X, move.Z);

                m.hero.setDirectionFromRadian(newRot, false, false);
            }

            var ignoreHeight = owner.owner.debugSettings.ignoreTerrainHeight || owner.ignoreTerrainHeight;

            var gs = owner.owner.catalog.getGameSettings(true);
            var walk = gs.actionSettings.player;

            // Speed per update is mMoveStep relative to the NPC default, times maxSpeed, divided
            // by 60. Example: mMoveStep equal to the default and maxSpeed 6 give 0.1 per update.
            var walkSpeedRate = m.hero.mMoveStep / gs.npcDefaultWalkSpeed * (walk.maxSpeed) / 60f;

            var disableDive = gs.actionSettings.player.disableDive;

            if (walk.unuseInertia)
            {
                var dashBonus = 1.0f;
                if (owner.owner.data.system.IsInDash(Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DASH, Input.GameState.WALK))
                    && owner.owner.data.system.dashAvailable)
                {
                    dashBonus = walk.dashSpeed;
                }

                // The party's condition walk speed rate is a percent: 50 halves the speed, on top
                // of any dashSpeed.
                var walkSpeed = owner.owner.data.party.CalcConditionWalkSpeedRate();
                dashBonus *= walkSpeed / 100.0f;

                move.X *= walkSpeedRate * dashBonus;
                move.Z *= walkSpeedRate * dashBonus;

                var rb = m.hero.getRigidbody();
                if (rb != null && move.LengthSquared() > 0)
                {
                    rb.setFriction(0);
                    if (!m.hero.isJumping())
                    {
                        rb.setLinearVelocity(
                            SharpZalvabexMath.Vector3.zero, new SharpZalvabexMath.Vector3(1, 0, 1));
                    }
                }
                MapCharacterMoveMacro.XZTweener.WalkImpl(move.X, move.Z, m.hero, owner.map, ignoreHeight, true, m.hero.collisionStatus.lastColMask, owner, disableDive, null, m.hero.collisionStatus.lastColType, true);
            }
            else
            {
                if (m.hero.isVehicle())
                {
                    // Brake is the larger of the analog brake and 1 for a held digital brake,
                    // scaled by brakeForce.
                    var brake = Math.Max(Input.GetAxis(Input.KeyStates.BRAKE, Input.GameState.WALK, onlyKeyboard: false),
                        Input.GetState(Input.StateType.DIRECT, Input.GameState.WALK).HasFlag(Input.KeyStates.BRAKE) ? 1.0f : 0.0f);
                    brake *= owner.getCatalog().getGameSettings(true).controlSettings.brakeForce;
                    m.hero.WalkByAddForce(move, true, brake);
                }
                else
                {
                    var dashBonus = 1.0f;
                    if (owner.owner.data.system.dashAvailable && owner.owner.data.system.IsInDash(
                        Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DASH, Input.GameState.WALK)))
                    {
                        dashBonus = walk.dashSpeed;
                    }

                    var walkSpeed = owner.owner.data.party.CalcConditionWalkSpeedRate();
                    dashBonus *= walkSpeed / 100.0f;

                    var resultWalkSpeed = walkSpeedRate * dashBonus;

                    // With little or no input, speed keeps 1 - (1 - decSpeed)^2 of itself per
                    // update, using the air value while height is fixed or the hero is jumping.
                    // Example: decSpeed 0.8 keeps 0.96 of the speed, and 0 stops it at once.
                    if (move.LengthSquared() < 0.1f)
                    {
                        var decValue = walk.decSpeed;
                        if (owner.hero.fixHeight || owner.hero.isJumping())
                        {
                            decValue = walk.decSpeedInAir;
                        }
                        currentSpeed *= 1.0f - (1.0f - decValue) * (1.0f - decValue);
                    }

                    // Acceleration is added on top, and the result is capped at the dash and
                    // condition adjusted top speed. Example: a top speed of 0.1 and a speed of
                    // 0.12 are scaled back to 0.1 in the same direction.
                    currentSpeed += move * walk.accel * walkSpeedRate;

                    if (currentSpeed.LengthSquared() > resultWalkSpeed * resultWalkSpeed)
                    {
                        currentSpeed.Normalize();
                        currentSpeed *= resultWalkSpeed;
                    }

                    var rb = m.hero.getRigidbody();

                    if (rb != null && move.LengthSquared() > 0)
                    {
                        rb.setFriction(0);
                        if (!m.hero.isJumping())
                        {

                            rb.setLinearVelocity(
                                SharpZalvabexMath.Vector3.zero, new SharpZalvabexMath.Vector3(1, 0, 1));
                        }
                    }

                    MapCharacterMoveMacro.XZTweener.WalkImpl(currentSpeed.X, currentSpeed.Z, m.hero, owner.map, ignoreHeight, true, m.hero.collisionStatus.lastColMask, owner, disableDive, null, m.hero.collisionStatus.lastColType, true);
                }
            }

            // A collidable event touched in the move direction stops the player.
            if (move.LengthSquared() > 0)
            {
                if (eventEngine.checkAndRunCollidableEvent(move.X, move.Z))
                {
                    StopPlayer();
                    return;
                }
            }
        }

        /// <summary>
        /// Dashing needs dash to be available; the saved system data then decides from the DASH key
        /// state whether dashing is on.
        /// </summary>
        bool IsInDash()
        {
            if (!owner.owner.data.system.dashAvailable)
            {
                return false;
            }

            return owner.owner.data.system.IsInDash(
                    Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DASH, Input.GameState.WALK));
        }

        /// <summary>
        /// Fixed-update walking bookkeeping. A move of 1.5 or less since the last call either
        /// starts a non-collision event, which sets hitcollisionEvent, or runs the encounter and
        /// footstep logic, where isEncount reports a started battle. It also adds the horizontal
        /// distance, minus lift movement, to the party's step total. A larger jump, such as a warp,
        /// only refreshes the battle setting and redraws the encounter distance when the area
        /// changed.
        /// </summary>
        private void checkEncountAndRunNotCollidableEvent(ref bool isEncount, ref bool hitcollisionEvent)
        {
            MapScene m = owner;

            var heroLiftList = owner.mapCharList.FirstOrDefault(c => c.liftMode && c.collisionStatus.ridedChrList.Exists(r => r.chr == owner.hero));
            var liftDist = Vector3.Zero;

            if (heroLiftList == fixedPrevLiftMapCharacter)
            {
                if (heroLiftList != null)
                {
                    liftDist = heroLiftList.pos - fixedPrevLiftMapCharacterPos;
                    liftDist += currentListSpinMove;
                    liftDist.Y = 0;
                }
            }
            else
            {
                fixedPrevLiftMapCharacter = heroLiftList;
            }
            // Unlike updateCondition, the lift position is recorded on every call, so displacement
            // is always measured since the previous fixed update.
            fixedPrevLiftMapCharacterPos = heroLiftList == null ? Vector3.Zero : heroLiftList.pos;
            currentListSpinMove = Vector3.Zero;

            var playerPos = new Vector3(m.hero.pos.X + 0.5f, m.hero.pos.Y + 0.5f, m.hero.pos.Z + 0.5f);

            var nowDiff = GetPlayerPosDiff(lastPlayerPos);

            float diff = nowDiff.Length();

            // Only moves count; standing still runs neither events nor encounters.
            if (diff <= 1.5f && playerPos != lastPlayerPos)
            {
                if (!m.owner.debugSettings.ignoreEvent && eventEngine.checkAndRunNotCollisionScript())
                {
                    hitcollisionEvent = true;
                }
                else
                {
                    isEncount = procEncount(diff);
                    procFootstepSound(diff);
                }

                nowDiff.Y = 0;
                // Steps exclude height and lift movement, even when encounters are set to count
                // height.
                diff = (nowDiff - liftDist).Length();
                m.owner.data.party.AddSteps(diff);
            }
            else
            {
                if (playerPos != lastPlayerPos)
                {
                    if (updateBattleSetting())
                    {
                        genEncountStep();
                    }
                }
            }

            // The stored position is updated after any move, including a warp, so the next call
            // measures from here.
            lastPlayerPos = new Vector3(m.hero.pos.X + 0.5f, m.hero.pos.Y + 0.5f, m.hero.pos.Z + 0.5f);
        }

        /// <summary>
        /// Footsteps play each time stepCount crosses a whole number. It grows by distance times
        /// the step sound tempo, and by only 0.75 of the distance while dashing. Example: tempo 1
        /// and 0.4 per update cross a whole number about every 2.5 updates. The sound comes from
        /// the terrain under the hero and must already be in stepSoundPool.
        /// </summary>
        private void procFootstepSound(float moveLength)
        {
            if (stepCount < 0)
            {
                stepCount = 0;
                return;
            }

            int oldStep = (int)stepCount;
            stepCount += moveLength * (IsInDash() ? 0.75f : 1.0f) * owner.owner.data.start.stepSoundTempo;

            RayCastHit raycastHit = new RayCastHit();
            var terrain = (Mellero.Common.Resource.MapChip)null;
            if (!owner.hero.isJumping(-1, raycastHit) &&
                oldStep != (int)stepCount)
            {
                var target = raycastHit.node?.getNotifyTarget();
                if (target is MapClusterBuilder.MapTerrainPhysicsNotifyTarget ||
                    target is MapClusterBuilder.MapSlopePhysicsNotifyTarget)
                {
                    terrain = owner.mapDrawer.getTerrainInfo(owner.map.getTerrainAttrib((int)owner.hero.pos.X, (int)owner.hero.pos.Z, Mellero.Common.Rom.Map.AttribDir.CENTER));
                }
                else if (target is MapObjectCollisionNotifyTargetBase)
                {
                    terrain = owner.owner.catalog.getItemFromGuid(
                        ((MapObjectCollisionNotifyTargetBase)target).terrainRef) as Mellero.Common.Resource.MapChip;
                }
                else if (target is MapCharacterColliderHandler)
                {
                    terrain = owner.owner.catalog.getItemFromGuid(
                        ((MapCharacterColliderHandler)target).TerrainRef) as Mellero.Common.Resource.MapChip;
                }
            }

            if (terrain == null) { return; }

            var se = stepSoundPool.FirstOrDefault(x => x.guId == terrain.se);

            // The flag alternates with the parity of the step number.
            var soundIndex = Audio.GetSeId(se, oldStep % 2 > 0);

            if (soundIndex >= 0)
            {
                Audio.PlaySound(soundIndex, 0.0f, owner.owner.data.start.stepSoundVolume, owner.owner.data.start.stepSoundTempo);
            }
        }

        /// <summary>
        /// Builds the enemy list for one encounter. A main entry is drawn by weight, and its
        /// EncountType decides the rest. Type -1 takes an enemy party's fixed members and may
        /// override the battle setting; 0 fights the main enemy alone; 1 adds copies of the same
        /// enemy up to the count; 2 fills up to the count with weighted picks among enemies whose
        /// cast encountType is 2. For non-party types, the layout row for that enemy count
        /// positions them.
        /// </summary>
        internal BattleEnemyInfo[] GetEncountMonsters(int inEncountMonsterCount, Mellero.Common.Rom.Map.BattleSetting inBattleSetting)
        {
            var retSelectedArray = new List<BattleEnemyInfo>();

            if (inBattleSetting == null) { return retSelectedArray.ToArray(); }

            var availableEncounts = inBattleSetting.getAvailableEncounts(owner.owner.catalog);

            if (availableEncounts == null || availableEncounts.Count == 0)
            {
                return retSelectedArray.ToArray();
            }

            var mainMonster = ChoiceMonsterFromWeight(availableEncounts);

            if (mainMonster == null)
            {
                return retSelectedArray.ToArray();
            }

            switch (mainMonster.EncountType)
            {
                case -1:
                    retSelectedArray.AddRange(CreateEnemyInfos(mainMonster.enemyParty));
                    if (mainMonster.enemyParty != null)
                    {
                        if (!mainMonster.enemyParty.UseMapBattleBg)
                        {
                            // Unless the party keeps the map's background, its settings replace
                            // the scene's battle setting for this fight.
                            owner.battleSetting = mainMonster.enemyParty.DoOverride(owner.battleSetting);
                        }

                        owner.battleSequenceManager.currentEnemyParty = mainMonster.enemyParty;
                    }
                    break;
                case 0:
                    retSelectedArray.Add(mainMonster);
                    break;
                case 1:
                    retSelectedArray.Add(mainMonster);
                    for (int i = 0; i < inEncountMonsterCount - 1; i++)
                    {
                        // Each copy is a new info built from the first encounter entry for the
                        // main enemy, with its own random level.
                        var encount = availableEncounts.FirstOrDefault(x => x.enemy == mainMonster.Id);
                        var addedMonster = encount != null ? CreateEnemyInfo(encount) : null;
                        if (addedMonster != null)
                        {
                            retSelectedArray.Add(addedMonster);
                        }
                    }
                    break;
                case 2:
                    var nearcastMonsters = new List<Mellero.Common.Rom.Map.Encount>();
                    foreach (var item in availableEncounts)
                    {
                        var chr = owner.owner.catalog.getItemFromGuid(item.enemy) as Cast;
                        if (chr?.encountType == 2)
                        {
                            nearcastMonsters.Add(item);
                        }
                    }

                    retSelectedArray.Add(mainMonster);
                    while (retSelectedArray.Count < inEncountMonsterCount)
                    {
                        var addedMonster = ChoiceMonsterFromWeight(nearcastMonsters);
                        if (addedMonster != null)
                        {
                            retSelectedArray.Add(addedMonster);
                        }
                    }
                    break;
            }

            // Layouts are indexed by enemy count minus one. Example: three enemies use row 2, and
            // its first three positions are applied in order.
            if (mainMonster.EncountType >= 0)
            {
                var layout = inBattleSetting.layout;
                var bb = layout != null ? layout.EnemyLayoutsEveryNumber : null;
                var age = retSelectedArray.Count - 1;
                if (age >= 0 && bb != null && bb.Length > age && bb[age] != null)
                {
                    var aa = bb[age];
                    for (int i = 0; i < aa.Length && i < retSelectedArray.Count; i++)
                    {
                        retSelectedArray[i].Layout = aa[i];
                    }
                }
            }
            return retSelectedArray.ToArray();
        }

        /// <summary>
        /// The maximum count is scaled by the rate percent and capped at 8, then a count from 1 up
        /// is drawn. Example: maxMonsters 5 at 150 percent gives 7, and GetRandom(8, 1) then picks
        /// the count.
        /// </summary>
        internal BattleEnemyInfo[] GetEncountMonstersFromRate(Mellero.Common.Rom.Map.BattleSetting inBattleSetting, int inEncountRate = 100)
        {
            int encountMonstersCount = Math.Min(inBattleSetting.maxMonsters * inEncountRate / 100, 8);
            return GetEncountMonsters(owner.GetRandom(encountMonstersCount + 1, 1), inBattleSetting);
        }

        /// <summary>
        /// Weighted pick over running totals. Example: weights 3, 5 and 2 give totals 3, 8 and 10,
        /// so a roll of 0 to 2 picks the first, 3 to 7 the second and 8 or 9 the third. Returns
        /// null for an empty list or a total of zero or less.
        /// </summary>
        private BattleEnemyInfo ChoiceMonsterFromWeight(List<Mellero.Common.Rom.Map.Encount> inEncounts)
        {
            if (inEncounts == null ||
                inEncounts.Count == 0)
            {
                return null;
            }

            var max = new List<int>(inEncounts.Count);
            var total = 0;
            foreach (var encount in inEncounts)
            {
                total += encount.weight;
                max.Add(total);
            }

            if (total <= 0)
            {
                return null;
            }

            var selectedEnemyIndex = owner.GetRandom(total, 0);

            for (int i = 0; i < max.Count; ++i)
            {
                if (selectedEnemyIndex < max[i])
                {
                    return CreateEnemyInfo(inEncounts[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// The encounter's enemy guid may name a cast or an enemy party. A party is attached to the
        /// info, which then holds no cast data. The level is drawn with minLevel as the lower bound
        /// and maxLevel + 1 as the upper.
        /// </summary>
        private BattleEnemyInfo CreateEnemyInfo(Mellero.Common.Rom.Map.Encount encount)
        {
            if (encount == null)
            {
                return null;
            }
            var enemyData = owner.owner.catalog.getItemFromGuid(encount.enemy) as Cast;
            var enemyParty = owner.owner.catalog.getItemFromGuid(encount.enemy) as Mellero.Common.Rom.EnemyParty;
            if (enemyData == null && enemyParty == null)
            {
                return null;
            }

            var enemyInfo = new BattleEnemyInfo(enemyData);
            if (enemyParty != null)
            {
                enemyInfo.enemyParty = enemyParty;
            }

            enemyInfo.Level = owner.GetRandom(encount.maxLevel + 1, encount.minLevel);

            return enemyInfo;
        }

        /// <summary>
        /// Lists an enemy party's casts in order, taking level and layout from the parallel arrays
        /// where they are long enough. Casts missing from the catalog are skipped.
        /// </summary>
        public IEnumerable<BattleEnemyInfo> CreateEnemyInfos(Mellero.Common.Rom.EnemyParty enemyParty)
        {
            var retSelectedArray = new List<BattleEnemyInfo>();
            if (enemyParty != null)
            {
                for (int i = 0; i < enemyParty.editParam.EnemyCasts.Count; i++)
                {
                    var enemyData = owner.owner.catalog.getItemFromGuid(enemyParty.editParam.EnemyCasts[i]) as Cast;
                    if (enemyData != null)
                    {
                        var enemyInfo = new BattleEnemyInfo(enemyData);
                        if (enemyParty.editParam.EnemyLevels?.Length > i) enemyInfo.Level = enemyParty.editParam.EnemyLevels[i];
                        if (enemyParty.editParam.EnemyLayouts?.Length > i) enemyInfo.Layout = enemyParty.editParam.EnemyLayouts[i];
                        retSelectedArray.Add(enemyInfo);
                    }
                }
            }
            return retSelectedArray;
        }

        /// <summary>
        /// Counts walked distance down to an encounter. When the battle area changes, a new
        /// distance is drawn, but the smaller remaining distance is kept if the new area has
        /// encounters. Example: 4 left and a new draw of 12 keep 4. At zero, a new distance is
        /// drawn, and a battle starts with chance encountPercent times the condition percent over
        /// 100. Example: 50 and 80 give 40, so a roll of 0 to 39 out of 100 starts a battle.
        /// </summary>
        private bool procEncount(float moveLength)
        {
            var availableEncounts = owner.battleSetting.encounts.Count;
            var encountAvailable = owner.owner.data.system.encountAvailable && !owner.owner.debugSettings.ignoreBattleEncount;

            if (encountAvailable)
            {
                // Distance is only consumed while encounters are enabled, but the area check below
                // still runs so the setting stays current.
                restStep -= moveLength;
            }

            if (updateBattleSetting())
            {
                var beforeRest = restStep;
                genEncountStep();

                if (availableEncounts > 0 && beforeRest < restStep)
                {
                    restStep = beforeRest;
                }
            }

            if (!encountAvailable)
            {
                return false;
            }

            if (restStep <= 0)
            {
                if (owner.battleSetting.ContainsAvailableEncount(owner.owner.catalog))
                {
                    genEncountStep();

                    var data = owner.owner.data.party;
                    if (owner.GetRandom(100, 0) < (owner.battleSetting.encountPercent *
                                                   data.CalcConditionEncountPercent()) / 100)
                    {
                        // The screen color is saved for UpdatePlayer to restore. The screen is
                        // tinted, battle music plays, enemies are picked, result handlers are
                        // hooked up and the hero is stopped before the battle begins.
                        nowScreenColor = owner.GetNowScreenColor();
                        if (owner.owner.IsBattle2D)
                        {
                            owner.SetScreenColor(new Color(0, 0, 0, MAX_FOLLOWERS));
                        }
                        else
                        {
                            owner.SetScreenColor(new Color(0, 0, 0, 0));
                        }

                        var bgm = owner.getMapBattleBgm();
                        var bgs = owner.getMapBattleBgs();

                        PlayBattleBGM(bgm, bgs);

                        nowEnemies = GetEncountMonstersFromRate(owner.battleSetting, data.CalcConditionEncountRate());

                        RegisterBattleEvents();
                        owner.hero.getRigidbody().setLinearVelocity(SharpZalvabexMath.Vector3.zero);
                        battleStartImpl(nowEnemies);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shared start path for random and scripted battles. It switches the display to the battle
        /// scene, resolves the background from the current battle setting, starts the sequence with
        /// the party and enemies, and enters battle mode. The loading flag is cleared last.
        /// </summary>
        internal void battleStartImpl(BattleEnemyInfo[] nowEnemies, bool escapeAvailable = true, bool gameoverOnLose = true, bool showMessage = true, ScriptRunner scriptRunner = null)
        {
            DisplayIdUtil.changeScene(DisplayIdUtil.SceneType.BATTLE, false);

            var battleBgGuid = owner.map.getBattleBg(owner.owner.catalog, owner.battleSetting);

            owner.battleSequenceManager.BattleStart(owner.owner.data.party, nowEnemies, owner.battleSetting, escapeAvailable, gameoverOnLose, showMessage);

            owner.StartBattleMode(battleBgGuid, scriptRunner);

            owner.isBattleLoading = false;
        }

        /// <summary>
        /// The first enabled area whose rectangle contains the hero's cell wins, in list order;
        /// otherwise the map-wide setting is used. With no map or hero, the current setting stays.
        /// </summary>
        internal Mellero.Common.Rom.Map.BattleSetting getBattleSettingFromPlayerPos()
        {
            var m = owner;
            Mellero.Common.Rom.Map map = m.map;
            MapCharacter hero = m.hero;
            if (map == null || hero == null) { return owner.battleSetting; }

            int cx = (int)hero.pos.X;
            int cz = (int)hero.pos.Z;

            var result = map.mapBattleSetting;

            foreach (var item in map.areaBattleSettings)
            {
                if (item.enable && item.areaRect.Contains(cx, cz))
                {
                    result = item;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the setting object changed, which is when callers redraw the
        /// encounter distance.
        /// </summary>
        internal bool updateBattleSetting()
        {
            Mellero.Common.Rom.Map.BattleSetting nextBattleSetting = getBattleSettingFromPlayerPos();
            if (owner.battleSetting == nextBattleSetting) { return false; }
            owner.battleSetting = nextBattleSetting;
            return true;
        }

        /// <summary>
        /// Win results play the victory music, and escape results show the scene's escape message.
        /// </summary>
        internal void RegisterBattleEvents()
        {
            owner.battleSequenceManager.BattleResultWinEvents += PlayBattleWinBGM;
            owner.battleSequenceManager.BattleResultEscapeEvents += owner.ShowBattleEscapeMessage;
        }

        /// <summary>
        /// Saves the current map music and ambient sound for later restoring. A battle track equal
        /// to the current one keeps playing. Without a battle track, GetNowBgm(true) is called and
        /// no new music starts. The ambient sound is replaced, or stopped when none is given.
        /// </summary>
        internal void PlayBattleBGM(SoundResource bgm, SoundResource bgs)
        {
            nowBgmSound = Audio.GetNowBgm(false);
            nowBgsSound = Audio.GetNowBgsRom() as SoundResource;

            if (bgm != null)
            {
                if (nowBgmSound?.rom != bgm)
                {
                    Audio.GetNowBgm(true);
                    Audio.PlayBgm(bgm);
                }
            }
            else
            {
                Audio.GetNowBgm(true);
            }
            if (bgs != null)
            {
                Audio.PlayBgs(bgs);
            }
            else
            {
                Audio.StopBgs();
            }
        }

        /// <summary>
        /// Registered as a win handler. Without a win track in the game settings, the saved map
        /// music is swapped back in at once.
        /// </summary>
        internal void PlayBattleWinBGM()
        {
            var gs = owner.owner.catalog.getGameSettings(true);

            var battleWin = owner.owner.catalog.getItemFromGuid(gs.battleWinBgm) as SoundResource;

            if (battleWin == null)
            {
                Audio.SwapBgm(nowBgmSound);
                return;
            }

            Audio.PlayBgm(battleWin);
        }

        /// <summary>
        /// Restores the saved map music and ambient sound only after a win, an advanced game over
        /// or an escape; the ambient sound is stopped in every case. The saved sounds are forgotten
        /// only when they are restored.
        /// </summary>
        internal void ResumeMapBGM()
        {
            bool valid = false;
            switch (owner.battleSequenceManager.GetBattleResult())
            {
                case BattleEnum.BattleResultState.Win:
                case BattleEnum.BattleResultState.Lose_Advanced_GameOver:
                case BattleEnum.BattleResultState.Escape:
                    valid = true;
                    break;
            }

            Audio.StopBgs();
            if (valid)
            {
                Audio.SwapBgm(nowBgmSound);

                if (nowBgsSound != null)
                {
                    Audio.PlayBgs(nowBgsSound);
                }

                nowBgmSound = null;
                nowBgsSound = null;
            }
        }

        /// <summary>
        /// Creates the hero at map coordinates x and y, which become X and Z, and then its
        /// followers. With party members, the hero gets speed, walk motion, scale, the train
        /// front's graphic, joint and battle status from that member, and a direction method. With
        /// an empty party, a bare character is made so the scene still has a hero.
        /// </summary>
        internal void CreateHeroChr(float x, float y, MapData mapdata, float height = 0.0f)
        {
            MapScene m = owner;
            var catalog = m.owner.catalog;

            if (m.owner.data.party.MemberCount > 0)
            {
                MapCharacter chr = new MapCharacter(null, false);
                chr.owner = owner;
                chr.collisionStatus.playerCollidable = true;
                chr.setPosition(x, height, y);
                chr.setScale(owner.owner.data.party.Scale, owner.owner.data.party.Scale, owner.owner.data.party.Scale);
                if (owner.owner.data.system.moveSpeed < 5000)
                {
                    chr.ChangeSpeed(owner.owner.data.system.moveSpeed);
                }
                else
                {
                    chr.ChangeSpeedByPercent(owner.owner.data.system.moveSpeedPercent);
                }
                chr.SetWalkMotion(owner.owner.data.system.walkMotion);
                chr.setPhysics(physics);


                var d = owner.owner.data.party;

                // The graphic is set before joints and battle status, which use the member index
                // it returns.
                var memberIndex = RefreshHeroGraphic(chr, catalog, mapdata, d);

                chr.playMotion("wait", 0.2f);

                if (memberIndex >= 0)
                {
                    chr.setJointInfoFromGameData(catalog, d.GetPlayer(memberIndex), d);
                    chr.battleStatus.Initialize(d.GetPlayer(memberIndex), d);
                }

                chr.isHitCheck = true;

                chr.dirMethod = MapCharacter.DirectionMethods.NORMAL;
                // A fixed player direction takes precedence over a vehicle's physics-driven
                // direction.
                if (m.owner.data.start.fixDirectionPlayer)
                {
                    chr.dirMethod = MapCharacter.DirectionMethods.FIX;
                }
                else if (chr.isVehicle())
                {
                    chr.dirMethod = MapCharacter.DirectionMethods.PHYSICS;
                }

                m.mapCharList.Add(chr);
                chr.Name = "Player";
                m.hero = chr;
            }

            if (m.hero == null)
            {
                MapCharacter chr = new MapCharacter(null, false);
                chr.owner = owner;
                chr.collisionStatus.playerCollidable = true;
                chr.setPosition(x, height, y);
                chr.setPhysics(physics);
                chr.Name = "Player";
                m.mapCharList.Add(chr);
                m.hero = chr;
            }
            m.hero.setHeroSymbol(true);
            // A positive height also marks the Y position as changed.
            if (height > 0)
            {
                m.hero.pos.Y = height;
                m.hero.setPosDirty(new Vector3(0, 1, 0));
            }

            createFollowers(x, height, y, physics);
        }

        /// <summary>
        /// Chooses the hero's graphic. Party member 0 is used when followers are hidden or no
        /// entries exist; otherwise the train front entry decides, through a party member's graphic
        /// or a graphic entry's guid. A cast is resolved to its graphic, which is changed only when
        /// it differs from the current one. Returns the member index used, which is 0 in the hidden
        /// case.
        /// </summary>
        internal int RefreshHeroGraphic(MapCharacter mapChr, Mellero.Common.Catalog catalog, MapData mapdata, Mellero.Common.GameData.Party party)
        {
            Guid g;
            var memberIndex = 0;

            if (!owner.owner.data.start.followers.visible || owner.owner.data.start.followers.list.Count == 0)
            {
                g = party.getMemberGraphic(0);
            }
            else
            {
                Mellero.Common.GameData.Followers.Entry validMember = GetValidTrainFrontMember();
                if (validMember == null)
                {
                    g = Guid.Empty;
                }
                else
                {
                    memberIndex = validMember.partyIndex;
                    if (memberIndex >= 0)
                    {
                        g = party.getMemberGraphic(memberIndex);
                    }
                    else
                    {
                        g = validMember.graphic;
                    }
                }
            }

            RomItem rom = catalog.getItemFromGuid(g);
            if (rom != null && rom is Cast)
            {
                rom = catalog.getItemFromGuid(((Cast)rom).graphic);
            }

            if (rom != mapChr.getGraphic())
            {
                mapChr.ChangeGraphic(rom as GfxResourceBase, mapdata);
            }

            mapChr.playMotion("wait", 0.2f);
            mapChr.setHeroSymbol(true);

            return memberIndex;
        }

        /// <summary>
        /// Returns the first saved entry that can be shown: any non-party entry, or a party entry
        /// within the current party. partyOnly skips non-party entries. Returns null when none
        /// qualifies.
        /// </summary>
        private Mellero.Common.GameData.Followers.Entry GetValidTrainFrontMember(bool partyOnly = false)
        {
            if (partyOnly)
            {
                return owner.owner.data.start.followers.list.FirstOrDefault(x => x.type == Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY && x.partyIndex < owner.owner.data.party.MemberCount);
            }
            else
            {
                return owner.owner.data.start.followers.list.FirstOrDefault(x => x.type != Mellero.Common.GameData.Followers.Entry.FollowerType.PARTY || x.partyIndex < owner.owner.data.party.MemberCount);
            }
        }

        public IEnumerable<MapCharacter> getOtherChacaterFromMap(MapCharacter self, MapData mapData, bool ignoreHeight = true, bool checkForward = false)
        {
            return eventEngine.getOtherChacaterFromMap(self, mapData, ignoreHeight, checkForward);
        }

        /// <summary>
        /// Shared fallback returned for characters without a graphic, so every such caller receives
        /// the same list instance.
        /// </summary>
        static List<int> squarePoints = new List<int>() { 0, 0 };

        public List<int> getCollisionPoints(MapCharacter ev, int dir)
        {
            var graphic = ev.getGraphic() as GfxResourceBase;
            if (graphic == null)
            {
                return squarePoints;
            }

            // Results are cached in mapDrawer per graphic guid and direction.
            var key = new System.Tuple<System.Guid, int>(graphic.guId, dir);
            var ret = owner.mapDrawer.getPoints(key);

            if (ret != null)
            {
                return ret;
            }

            owner.mapDrawer.AddGetPointsResultCache(key, ret);

            return ret;
        }

        /// <summary>
        /// Condition effects are drawn for the hero and for each follower with a character, except
        /// in view camera mode.
        /// </summary>
        internal void draw()
        {
            if (isViewMode())
            {
                return;
            }

            owner.GetHero()?.drawConditionEffect(owner.CurrentPP, owner.CurrentVV);

            foreach (var item in followers)
            {
                item.mapChr?.drawConditionEffect(owner.CurrentPP, owner.CurrentVV);
            }
        }

        /// <summary>
        /// Matches an event character by its instance guid or its event rom's guid, returning the
        /// first in mapCharList order. Characters without a rom, such as the hero and followers,
        /// never match.
        /// </summary>
        internal MapCharacter GetMapChr(Guid guid)
        {
            foreach (MapCharacter chr in owner.mapCharList)
            {
                if (chr.rom != null)
                {
                    if (chr.guId == guid || chr.rom.guId == guid)
                    {
                        return chr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Player 0 is shown by the hero character, and other players by the follower whose entry
        /// names their party index. Returns null when the player has no character.
        /// </summary>
        internal MapCharacter GetMapChr(Mellero.Common.GameData.Hero inHero)
        {
            var party = owner.owner.data.party;
            if (party.GetPlayer(0) == inHero)
            {
                return owner.GetHero();
            }

            foreach (var item in followers)
            {
                if (party.GetPlayer(item.entry.partyIndex) == inHero)
                {
                    return item.mapChr;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves contact damage for characters inside a rectangle centered on the camera's
        /// look-at target. HP first flows from party data into battle statuses. Then each
        /// hit-checking character's collisions inside the area deal damage both ways when their
        /// cast types oppose, and bullets that hit are deleted according to their flags. Damage
        /// only applies when field battle is enabled, and a game-over check follows any exchange.
        /// </summary>
        internal void updateFieldBattle(GameSettings gs)
        {
            var actionSetting = gs.actionSettings;

            var center = owner.GetLookAtTarget();

            var battleAreaLeft = center.x - actionSetting.battleAreaHalfWidth;
            var battleAreaTop = center.z - actionSetting.battleAreaHalfHeight;
            var battleAreaRight = center.x + actionSetting.battleAreaHalfWidth;
            var battleAreaBottom = center.z + actionSetting.battleAreaHalfHeight;

            var mapChrList = owner.mapCharList;
            bool isBattle = false;

            // Followers with their own battle status fight separately; otherwise the hero stands
            // for the front party member.
            var hasIndependentFollowers = followers.Exists(x => x.mapChr?.battleStatus.Name != null);

            var party = owner.owner.data.party;
            if (hasIndependentFollowers)
            {
                foreach (var follower in followers)
                {
                    var mapChr = follower.mapChr;
                    if (mapChr != null)
                    {
                        var battleStatus = mapChr.battleStatus;

                        if (battleStatus.Name != null)
                        {
                            battleStatus.HitPoint = party.GetPlayer(follower.entry.partyIndex).hitpoint;
                        }
                    }
                }
            }
            else
            {
                var hero = owner.GetHero();
                Mellero.Common.GameData.Followers.Entry validMember = GetValidTrainFrontMember(true);
                if(validMember != null)
                {
                    Hero h = party.GetPlayer(validMember.partyIndex);
                    hero.battleStatus.HitPoint = h.hitpoint;
                }
            }

            // With independent followers, the first entry of mapCharList is left out of the loop.
            for (int i = hasIndependentFollowers ? 1 : 0; i < mapChrList.Count; ++i)
            {
                MapCharacter mapChr = mapChrList[i];

                if (mapChr.isHitCheck &&
                    !mapChr.isDestroyed)
                {
                    // With screen scoping on, characters off screen neither attack nor get
                    // deleted.
                    if (owner.useScreenScope && mapChr.screenScopeStatus == MapCharacter.ScreenScopeStatus.OutScreen)
                    {
                        continue;
                    }

                    var chrRom = mapChr.rom;
                    var baseCastIsNull = chrRom == null;
                    // Characters without a rom, the hero and followers, count as Hero in cast
                    // comparisons.
                    var baseCast = baseCastIsNull ? CastType.Hero : chrRom.CastType;

                    if (mapChr.pos.X >= battleAreaLeft &&
                        mapChr.pos.Z >= battleAreaTop &&
                        mapChr.pos.X <= battleAreaRight &&
                        mapChr.pos.Z <= battleAreaBottom)
                    {
                        var battleStatus = mapChr.battleStatus;

                        var baseAtk = battleStatus.AttackAttribute;

                        var hitChrList = mapChr.collisionStatus.hitChrList;
                        for (int j = 0; j < hitChrList.Count; ++j)
                        {
                            var targetMapChr = hitChrList[j];

                            var hitChrRom = targetMapChr.rom;
                            var hitChrIsNull = (hitChrRom == null);
                            var hitCast = hitChrIsNull ? CastType.Hero : hitChrRom.CastType;

                            // A rom-less character only interacts with targets that are player
                            // collidable, and a rom-less target only with characters that are.
                            if (baseCastIsNull && !targetMapChr.collisionStatus.playerCollidable)
                            {
                                continue;
                            }

                            if (hitChrIsNull && !mapChr.collisionStatus.playerCollidable)
                            {
                                continue;
                            }

                            // The closure checks the target again, which may by now be destroyed,
                            // removed, off screen or outside the area. Both sides must have
                            // positive HP, and the target needs a battle status name. Bullets
                            // flagged to ignore collision skip dynamically generated characters.
                            var act = new Action(() =>
                            {
                                if (!targetMapChr.isHitCheck ||
                                    targetMapChr.isDestroyed ||
                                    !mapChrList.Contains(targetMapChr))
                                {
                                    return;
                                }

                                if (owner.useScreenScope && targetMapChr.screenScopeStatus == MapCharacter.ScreenScopeStatus.OutScreen)
                                {
                                    return;
                                }

                                if (targetMapChr.pos.X < battleAreaLeft ||
                                    targetMapChr.pos.Z < battleAreaTop ||
                                    targetMapChr.pos.X > battleAreaRight ||
                                    targetMapChr.pos.Z > battleAreaBottom)
                                {
                                    return;
                                }
                                var targetBattleStatus = targetMapChr.battleStatus;

                                if (targetBattleStatus.Name == null)
                                {
                                    return;
                                }

                                if (mapChr.battleStatus.HitPoint <= 0 ||
                                    targetBattleStatus.HitPoint <= 0 ||
                                    (chrRom != null &&
                                    chrRom.BulletIgnoreCollision &&
                                    targetMapChr.IsDynamicGenerated) ||
                                    (targetMapChr.rom != null &&
                                    targetMapChr.rom.BulletIgnoreCollision &&
                                    mapChr.IsDynamicGenerated))
                                {
                                    return;
                                }

                                // Damage flows when the cast types differ or both are
                                // HeroAndMonster. Same-type pairs, and any pair involving
                                // BreakTerrain, exchange nothing.
                                if (baseCast == CastType.HeroAndMonster &&
                                    hitCast == CastType.HeroAndMonster ||
                                    baseCast != hitCast)
                                {
                                    if (baseCast != CastType.BreakTerrain &&
                                        hitCast != CastType.BreakTerrain)
                                    {
                                        procDamageImpl(targetMapChr, targetBattleStatus, mapChr, mapChr.battleStatus, baseAtk);
                                        procDamageImpl(mapChr, battleStatus, targetMapChr, targetBattleStatus, targetBattleStatus.AttackAttribute);

                                        isBattle = true;
                                    }
                                }
                            });

                            if (gs.UseFieldBattle)
                            {
                                act();
                            }

                            // Deletion checks run whether or not field battle is on, for pairs
                            // whose roms differ. A character with a rom is checked against the
                            // other's cast type.
                            if ((chrRom != hitChrRom))
                            {
                                if (chrRom != null)
                                {
                                    CheckCollisionDelete(mapChr, hitCast);
                                }

                                if (hitChrRom != null)
                                {
                                    CheckCollisionDelete(targetMapChr, baseCast);
                                }
                            }
                        }
                    }
                }
            }

            if (!isBattle) { return; }
            checkGameover();
        }

        private void checkGameover()
        {
            if (owner.owner.data.party.isGameOver())
            {
                owner.DoGameOver();
            }
        }

        /// <summary>
        /// Applies one direction of a contact: inMapChr hits inTargetMapChr. Damage needs a
        /// positive attack, a target not under invincibility, a target rom without BulletNoDamage,
        /// and no earlier hit by this attacker on this target in its damage-processed list. A kill
        /// pays experience up the attacker's parent chain and money once; a hit that leaves HP
        /// starts invincibility. HP is then copied back to the party data.
        /// </summary>
        void procDamageImpl(MapCharacter inTargetMapChr, MapCharacterBattleStatus inTargetBattleStatus, MapCharacter inMapChr, MapCharacterBattleStatus inBattleStatus, Guid inAttackAttribute)
        {
            var gs = owner.owner.catalog.getGameSettings(true);
            var invincibleTime = inTargetMapChr.rom?.InvincibleTime ?? DEFAULT_INVINCIBLE_TIME;
            if (0 < inBattleStatus.Attack)
            {
                // A timer still holding its full value, as set by setRestInvalidDamageTime, is
                // treated like zero, so more attackers can still land while it is unchanged.
                if (inTargetMapChr.restInvalidDamageTime == 0 ||
                    inTargetMapChr.restInvalidDamageTime == invincibleTime)
                {
                    if (inTargetMapChr.rom == null || !inTargetMapChr.rom.BulletNoDamage)
                    {
                        if (inMapChr.collisionStatus.damageProcessedChrList.Contains(inTargetMapChr))
                        {
                            return;
                        }

                        inMapChr.collisionStatus.damageProcessedChrList.Add(inTargetMapChr);

                        var baseSequenceManager = BattleSequenceManagerBase.Get();

                        var isCritical = baseSequenceManager.CheckCritical(inBattleStatus, inTargetBattleStatus, owner.rnd);
                        var damage = baseSequenceManager.CalcAttackWithWeaponDamage(inBattleStatus, inTargetBattleStatus, inBattleStatus.AttackAttribute, isCritical, owner.rnd);

                        if (GameMain.instance.catalog.getGameSettings(true).ShowFieldBattleDamage &&
                            damage > 0)
                        {
                            int x, y;
                            owner.GetCharacterScreenPos(inTargetMapChr, out x, out y, MapScene.EffectPosType.Body);
                            owner.fieldBattleViewer.AddDamageDisplay(inTargetMapChr, new Vector2(x, y), damage, true, isCritical);
                        }

                        if (inTargetBattleStatus.HitPoint <= damage)
                        {
                            if (inTargetBattleStatus.HitPoint > 0)
                            {
                                var target = inMapChr;
                                var party = owner.owner.data.party;
                                // Walking the parent links lets a bullet's kill credit the
                                // character that fired it, and any character above that.
                                while (target != null)
                                {
                                    Hero gainHero = null;
                                    if (target.rom == null)
                                    {
                                        // A rom-less attacker is the hero or a follower and
                                        // credits the train front's party member; hero casts
                                        // credit the member with the same cast guid.
                                        gainHero = party.GetPlayer(GetValidTrainFrontMember().partyIndex);
                                    }
                                    else if (target.rom.CastType == CastType.Hero)
                                    {
                                        gainHero = party.GetMember(target.rom.CastGuid);
                                    }

                                    if (gainHero != null)
                                    {
                                        gainHero.AddExp(inTargetBattleStatus.Exp, owner.owner.catalog, owner.owner.data.party);
                                        target.battleStatus.Initialize(gainHero, party);
                                    }

                                    target = target.parent;
                                }

                                party.AddMoney(inTargetBattleStatus.Money);
                            }

                            inTargetMapChr.setRestInvalidDamageTime(invincibleTime);
                            inTargetBattleStatus.HitPoint = 0;
                        }
                        else if (0 < damage)
                        {
                            inTargetBattleStatus.HitPoint -= damage;
                            if (0 < inTargetBattleStatus.HitPoint)
                            {
                                inTargetMapChr.setRestInvalidDamageTime(invincibleTime);
                            }
                        }
                    }
                }
            }

            // When the hero is hit, its HP goes to the front party member; other targets write to
            // the hero behind their battle status, if there is one. consistency is called after
            // each write.
            if (inTargetMapChr == owner.GetHero())
            {
                var party = owner.owner.data.party;
                var validMember = GetValidTrainFrontMember(true);
                if(validMember != null)
                {
                    Hero hero = party.GetPlayer(validMember.partyIndex);
                    hero.hitpoint = owner.GetHero().battleStatus.HitPoint;
                    hero.consumptionStatusValue.SetStatus(gs.maxHPStatusID, hero.hitpoint);
                    hero.consistency();
                }
            }
            else
            {
                var h = inTargetBattleStatus.hero;
                if (h != null)
                {
                    h.hitpoint = inTargetBattleStatus.HitPoint;
                    h.consumptionStatusValue.SetStatus(gs.maxHPStatusID, h.hitpoint);
                    h.consistency();
                }
            }
        }

        /// <summary>
        /// Deletes a bullet-like character after contact when its rom's delete flag for the other
        /// side's cast type is set. BreakTerrain uses BulletDelCollisionNone, and HeroAndMonster
        /// accepts either the hero or the monster flag. A monster removed while still alive pays
        /// its money. The character gets its invincibility time before being killed.
        /// </summary>
        private void CheckCollisionDelete(MapCharacter inMapChr, CastType inTargetCastType)
        {
            var rom = inMapChr.rom;
            switch (inTargetCastType)
            {
                case CastType.BreakTerrain:
                    if (!rom.BulletDelCollisionNone)
                    {
                        return;
                    }
                    break;
                case CastType.Hero:
                    if (!rom.BulletDelCollisionHero)
                    {
                        return;
                    }
                    break;
                case CastType.Monster:
                    if (!rom.BulletDelCollisionMonster)
                    {
                        return;
                    }
                    break;
                case CastType.HeroAndMonster:
                    if (!rom.BulletDelCollisionHero && !rom.BulletDelCollisionMonster)
                    {
                        return;
                    }
                    break;
            }
            if (inMapChr.battleStatus.HitPoint > 0 && rom.CastType == CastType.Monster)
            {
                owner.owner.data.party.AddMoney(inMapChr.battleStatus.Money);
            }

            inMapChr.setRestInvalidDamageTime(inMapChr.rom?.InvincibleTime ?? DEFAULT_INVINCIBLE_TIME);
            inMapChr.kill();
        }


        /// <summary>
        /// Set by UpdatePlayer and cleared at the end of FixedUpdate.
        /// </summary>
        bool talkReserved;
        bool jumpReserved;

        PhysicsBase physics;

        /// <summary>
        /// Inertial horizontal velocity for non-vehicle walking, zeroed by StopPlayer and while
        /// movement is blocked.
        /// </summary>
        Vector3 currentSpeed;

        /// <summary>
        /// Scale of the cap on tpsApplyRate per unit of horizontal speed.
        /// </summary>
        private float MAX_TPS_APPLY_RATE = 0.001f;
        private float tpsApplyRate;
        private float tpsFollowRate;

        /// <summary>
        /// Per 60 fps frame: the follow rate's ramp up and ramp down, the fraction of the angle
        /// turned at full rate, and the angle short of 180 where following stops.
        /// </summary>
        private const float TPS_FOLLOW_RAMP = 0.0075f;
        private const float TPS_FOLLOW_DAMP = 0.0125f;
        private const float TPS_FOLLOW_SPEED = 0.0125f;
        private const float TPS_FOLLOW_DEADZONE = 20;
    }
}
