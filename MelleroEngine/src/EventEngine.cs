/*
 * Keeps per-event graphics loaded with reference counts, decides which sheet of each map character
 * is active, and starts or stops the script runners that sheets, hero contact and talking call
 * for. Preloading walks each event's sheets, follows ADD_EVENT commands recursively and shares one
 * drawable per graphic guid, so clearRecentPreloaded can release just the map events that left the
 * scene. checkAllSheet evaluates sheet conditions through CheckAllCondition, applies the chosen
 * sheet to the character and registers runners in the owner's runnerDic keyed by script id. The
 * hero-contact methods read the hero's collision lists through getOtherChacaterFromMap and start
 * HIT, TRAP or TALK runners, and a hit script that finishes at once triggers checkAllEvent so
 * every character's sheets are checked again. Apart from the preload maps and the three last-hit
 * fields, the state it works on lives on the owning MapScene.
 */
using Microsoft.Xna.Framework;
using SharpZalvabexPhysics;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.Resource;

namespace Mellero.Engine {
    /// <summary>
    /// Every method reaches the scene through owner, and catalog, game data and the debug window
    /// through owner.owner, so owner must be set before any of them is called.
    /// </summary>
    public class EventEngine {
        /// <summary>
        /// Outcome of runHitTriggerEvent: NOT_PROC when the target has no HIT or TRAP runner that
        /// could start, PROC_COMPLETE when the runner finished in the same frame and the player is
        /// not locked, PROC_INCOMPLETE when it is still running or playerLocked is above zero.
        /// </summary>
        internal enum RunResult {
            NOT_PROC,
            PROC_COMPLETE,
            PROC_INCOMPLETE,
        }

        /// <summary>
        /// Per-event preload record: the kind of event and the graphic guids on which this event
        /// holds one reference each. A guid goes into loadedResources at most once per event,
        /// because the shared path checks for it and the fresh-load path runs only while the guid
        /// is not yet loaded.
        /// </summary>
        public class EventTag
        {
            public EventType type = EventType.MAP;
            public List<Guid> loadedResources = new List<Guid>();

            public EventTag(EventType type)
            {
                this.type = type;
            }
            /// <summary>
            /// Only MAP entries are released by clearRecentPreloaded; COMMON and BULLET entries
            /// stay until ClearPreloaded empties everything.
            /// </summary>
            public enum EventType
            {
                MAP,
                COMMON,
                BULLET
            }
        }

        /// <summary>
        /// Shared drawable with a count of how many preloaded events reference it. The count starts
        /// at 1 for the event that loaded it and is unloaded when clearRecentPreloaded brings it to
        /// zero.
        /// </summary>
        public class ResourceTag
        {
            public object instance = null;
            public int refCount = 1;
            public ResourceTag(object drawable)
            {
                instance = drawable;
            }
        }


        /// <summary>
        /// Being a key here is what marks an event as preloaded, so preLoadEventImpl skips it on
        /// later calls even when it is reached again under a different type.
        /// </summary>
        private Dictionary<Event, EventTag> preloadedEvents = new Dictionary<Event, EventTag>();
        /// <summary>
        /// Keyed by the graphic guid of a sheet, so events whose sheets share a graphic share one
        /// drawable.
        /// </summary>
        private Dictionary<Guid, ResourceTag> preloadedEventResources = new Dictionary<Guid, ResourceTag>();

        public MapScene owner;
        /// <summary>
        /// Non-collidable HIT or TRAP target chosen by the last checkAndRunNotCollisionScript call;
        /// a new call does nothing while the chosen target stays the same.
        /// </summary>
        MapCharacter lastRidedEvent;
        MapCharacter lastHitEvent;
        /// <summary>
        /// Set by runHitTriggerEvent before a hit script runs; checkAndRunCollidableEvent skips
        /// this target and clears the field only when it finishes without returning early.
        /// </summary>
        MapCharacter lastFrameHitEvent;

        //シーン切り替え時に必要のないアセットを削除
        internal void clearRecentPreloaded()
        {
            // Events still placed on the current map; a preloaded MAP event not in this set is
            // treated as left behind.
            HashSet<Event> availableEvents 
                = new HashSet<Event>( owner.mapCharList.Where(x => x.rom != null).Select(x => x.rom) );

            // Collected into a set first, so the rebuild below and the release loop both work from
            // the same fixed group of removed entries.
            HashSet<KeyValuePair<Event, EventTag>> recentMapEvents
                = new HashSet<KeyValuePair<Event, EventTag>>( preloadedEvents.Where(x => x.Value.type == EventTag.EventType.MAP && !availableEvents.Contains(x.Key) ) );
            // Replaces the dictionary with one that keeps every entry except the removed MAP
            // events.
            preloadedEvents = preloadedEvents.Where(x => !recentMapEvents.Contains(x)).ToDictionary(x => x.Key, x => x.Value);

            // Each removed event gives back one reference per graphic. Example: two map events
            // share graphic G, so refCount is 2; removing the first leaves 1 and keeps G, removing
            // the second reaches 0, unloads G and drops it from the map.
            foreach ( EventTag tag in recentMapEvents.Select( x => x.Value ) )
            {
                foreach ( Guid guid in tag.loadedResources )
                {
                    if ( preloadedEventResources.ContainsKey(guid))
                    {
                        preloadedEventResources[guid].refCount--;
                        if( preloadedEventResources[guid].refCount == 0 )
                        {
                            unloadGraphicImpl(preloadedEventResources[guid]);
                            preloadedEventResources.Remove(guid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unloads every cached drawable whatever its refCount and forgets every event, so the next
        /// preload call loads everything again.
        /// </summary>
        internal void ClearPreloaded()
        {
            foreach (var e in preloadedEventResources)
            {
                unloadGraphicImpl(e.Value);
            }

            preloadedEvents.Clear();
            preloadedEventResources.Clear();
        }

        /// <summary>
        /// Preloads the events listed in the action settings as BULLET, so clearRecentPreloaded
        /// keeps them across map changes; a guid that is not an Event becomes null and
        /// preLoadEventImpl ignores it.
        /// </summary>
        internal void preLoadBullets()
        {
            Catalog catalog = owner.owner.catalog;

            foreach (Guid guid in catalog.getGameSettings().actionSettings.actionSourceTypeIds)
            {
                Event ev = catalog.getItemFromGuid(guid) as Event;
                preLoadEventImpl(catalog, ev, EventEngine.EventTag.EventType.BULLET);
            }
        }

        /// <summary>
        /// Preloads one event and, depth first, every event its sheets' scripts can spawn, then
        /// takes a reference on each sheet graphic.
        /// </summary>
        private void preLoadEventImpl(Catalog catalog, Event ev, EventTag.EventType type)
        {
            if (ev == null || preloadedEvents.ContainsKey(ev))
            {
                return;
            }

            // Registered before the sheets are scanned, so an event that spawns itself, directly
            // or through a chain of ADD_EVENT commands, returns at the check above instead of
            // recursing without end; the preloadedEvents[ev] lookups below also need this entry.
            preloadedEvents.Add(ev, new EventTag(type));

            foreach (Event.Sheet s in ev.sheetList)
            {
                Script scr = catalog.getItemFromGuid(s.script) as Script;
                if (scr != null)
                {
                    foreach (Script.Command c in scr.commands)
                    {
                        if (c.type == Script.Command.FuncType.ADD_EVENT)
                        {
                            // Only GuidAttr attributes of ADD_EVENT commands name events to spawn.
                            // Events reached this way are tagged BULLET whatever the parent's
                            // type, so clearRecentPreloaded never releases them.
                            foreach (Event evt in c.attrList.Where(x => x is Script.GuidAttr).Select(x => catalog.getItemFromGuid(x.GetGuid()) as Event))
                            {
                                if (evt != null)
                                {
                                    preLoadEventImpl(catalog, evt, EventTag.EventType.BULLET);
                                }
                            }
                        }
                    }
                }

                // Guid.Empty means the sheet has no graphic, so nothing is loaded or counted for
                // it.
                if (s.graphic != Guid.Empty)
                {
                    // Already loaded by another event or an earlier sheet: this event adds one
                    // reference only the first time it meets the guid, so two sheets of one event
                    // with the same graphic count once.
                    if (preloadedEventResources.ContainsKey(s.graphic))
                    {
                        if (!preloadedEvents[ev].loadedResources.Contains(s.graphic))
                        {
                            preloadedEventResources[s.graphic].refCount++;
                            preloadedEvents[ev].loadedResources.Add(s.graphic);
                        }
                    }
                    else
                    {
                        // First use of this graphic. If the guid is not a GfxResourceBase or
                        // loading gives null, nothing is recorded, so a later sheet or event with
                        // the same guid tries to load it again.
                        GfxResourceBase grp = catalog.getItemFromGuid(s.graphic) as GfxResourceBase;
                        if (grp != null)
                        {
                            object drawable = loadGraphicImpl(grp, owner.map);
                            if (drawable != null)
                            {
                                // The count of 1 from ResourceTag's constructor stands for this
                                // event's reference.
                                preloadedEventResources.Add(grp.guId, new ResourceTag(drawable));
                                preloadedEvents[ev].loadedResources.Add(s.graphic);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a drawable for a graphic resource: a Model gives a ModelInstance, a Particle
        /// gives its instance, and a SliceAnimationSet gives a MapBillboard with one motion per
        /// texture item. A null argument, an unresolved resource or any other resource type gives
        /// null.
        /// </summary>
        internal static object loadGraphicImpl(GfxResourceBase grp, Map map)
        {
            if (grp == null)
            {
                return null;
            }

            ResourceItem resItem = grp.gfxResourceId.getResource();

            if (resItem != null)
            {
                Model mdl = resItem as Model;
                if (mdl != null)
                {
                    SharpBrimeTix.ModelInstance ret
                        = new SharpBrimeTix.ModelInstance(mdl.m_mdl, null, Guid.Empty);

                    // With no map, LOD0Only is taken as false.
                    mdl.LODSet.ApplyLODThreshold(ret, mdl.m_mdl, map?.LOD0Only ?? false);
                    ret.setDisplayID(100u);

                    return ret;
                }
                else
                {
                    Particle particle = resItem as Particle;
                    if (particle != null)
                    {
                        return particle.getParticleInstance(100u);
                    }
                    else if (resItem is SliceAnimationSet)
                    {
                        SliceAnimationSet slice = resItem as SliceAnimationSet;
                        MapBillboard scriptBB = new MapBillboard(slice.Resolution, slice.guId, 1, (uint)slice.billboardType, slice.UseAlpha, slice.UseLighting);

                        // Items whose texture does not resolve to a Texture are skipped; the
                        // billboard is still returned, even with no motions.
                        foreach (SliceAnimationSet.Item item in slice.items)
                        {
                            Texture texture = item.texture.getResource(null) as Texture;
                            if (texture != null)
                            {
                                scriptBB.addMotion(item.name, item.texture.getGuid(), texture.slice, (uint)texture.hsliceParam, (uint)texture.vsliceParam, (uint)item.speed, (uint)item.animationType, item.yAngleOffset, item.yPosOffset);
                            }
                        }

                        scriptBB.setDisplayID(400u);

                        return scriptBB;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Releases a cached drawable according to its runtime type; an instance of any type not
        /// matched here is left as it is.
        /// </summary>
        private void unloadGraphicImpl(ResourceTag tag)
        {
            object d = tag.instance;
            if (d is SharpBrimeTix.ModelInstance)
            {
                ((SharpBrimeTix.ModelInstance)d).Dispose();
            }
            else if (d is MapBillboard)
            {
                ((MapBillboard)d).finalize();
            }
            else if (d is SharpBrimeTix.ParticleInstance)
            {
                Graphics.UnloadParticle((SharpBrimeTix.ParticleInstance)d);
            }
            else if (d is SharpZalvabexAudio.Sound)
            {
                Audio.UncacheSound((SharpZalvabexAudio.Sound)d);
            }
        }

        /// <summary>
        /// Preloads the event behind each placed character, tagging common-event characters COMMON
        /// so clearRecentPreloaded keeps them. It walks an array copy of mapCharList and looks each
        /// event up again through the catalog by its guid.
        /// </summary>
        internal void preLoadMapEvents()
        {
            Catalog catalog = owner.owner.catalog;

            foreach (MapCharacter mapChr in owner.mapCharList.ToArray())
            {
                if (mapChr.rom != null)
                {
                    Event evt = catalog.getItemFromGuid(mapChr.rom.guId) as Event;
                    preLoadEventImpl(catalog, evt, mapChr.isCommonEvent ? EventTag.EventType.COMMON : EventTag.EventType.MAP);
                }
            }
        }

        //当たり判定ありの場合、そのままスクリプト実行する
        internal bool checkAndRunCollidableEvent(float moveX, float moveZ)
        {
            MapScene mapScene = owner;

            //lastRided/HitEventが前回から継続して当たり判定が発生しているか
            if (!mapScene.hero.collisionStatus.hitChrList.Contains(lastHitEvent))
            {
                lastHitEvent = null;
            }

            // Each hit target is tried in list order until one returns early; targets the hero is
            // not moving toward are skipped.
            if (mapScene.hero.collisionStatus.hitChrList.Count != 0)
            {
                foreach (MapCharacter tgt in mapScene.hero.collisionStatus.hitChrList)
                {
                    if (lastFrameHitEvent == tgt)
                    {
                        continue;
                    }

                    //向きの係数を移動量から計算し、88度以上差があれば向いていないと判断する
                    Vector3 tgtDir = tgt.pos - mapScene.hero.pos;
                    // Both angles are measured with Atan2(X, Z), so 0 points along +Z. The first
                    // is the direction from the hero to the target, the second the direction of
                    // this frame's movement.
                    double tgtDirAngle = Math.Atan2(tgtDir.X, tgtDir.Z);
                    double destAngle = Math.Atan2(moveX, moveZ);

                    // Shifts destAngle by a full turn so it lies within π of tgtDirAngle before
                    // subtracting. Example: target at 3.0 rad and movement at -3.0 rad: 3.0 is
                    // above -3.0 + π ≈ 0.14, so destAngle becomes about 3.28 and the difference is
                    // about 0.28 instead of 6.0.
                    if (tgtDirAngle > destAngle + Math.PI)
                    {
                        destAngle += Math.PI * 2.0f;
                    }
                    else if (tgtDirAngle < destAngle - Math.PI)
                    {
                        destAngle -= Math.PI * 2.0f;
                    }

                    // After the wrap the difference is between 0 and π. Example: target straight
                    // ahead gives 0 and passes; target straight behind gives π and is skipped.
                    double diffAngle = Math.Abs(tgtDirAngle - destAngle);
                    double baseAngle = 1.5324842569094326;

                    if (diffAngle > baseAngle)
                    {
                        continue;
                    }
                    
                    //向きが合っていたらスクリプトを実行する
                    if (tgt.collisionStatus.playerCollidable)
                    {
                        RunResult ret = runHitTriggerEvent(tgt, true);
                        // If the hero cannot change motion, or the result is NOT_PROC, the loop
                        // moves on to the next hit target.
                        if (ret == RunResult.PROC_INCOMPLETE && mapScene.hero.isChangeMotionAvailable())
                        {
                            // Plays the wait motion and clears forces and both velocities so the
                            // hero stands still on the spot while the hit script runs.
                            mapScene.hero.playMotion("wait", 0.2f, false, false);
                            RigidBody rb = mapScene.hero.getRigidbody();
                            rb.clearForces();
                            rb.setLinearVelocity(new SharpZalvabexMath.Vector3(0f));
                            rb.setAngularVelocity(new SharpZalvabexMath.Vector3(0f));
                            return true;
                        }
                        else if (ret == RunResult.PROC_COMPLETE)
                        {
                            // Returns before the reset below, so lastFrameHitEvent still names
                            // this target and the next call skips it.
                            return false;
                        }
                    }
                }
            }

            // Reached only when no target returned early, so the skip set by a previous hit lasts
            // until such a call.
            lastFrameHitEvent = null;

            return false;
        }

        //当たり判定のないイベントはリストに入れておき、StorePreviousで判定する
        internal bool checkAndRunNotCollisionScript()
        {
            MapCharacter tgt = null;

            IEnumerable<MapCharacter> chrs;

            //heroの下にあるイベントのチェック(優先)
            chrs = findEventCharacter(false, false);
            // FirstOrDefault only tests whether the sequence has any character.
            if (chrs.FirstOrDefault() != null)
            {
                foreach (MapCharacter chr in chrs)
                {
                    Script currentScript = chr.getCurrentScript(owner.owner.catalog);
                    // First pass: the character must not block the player, or must have expand
                    // set, and its current script must exist.
                    if ((!chr.collisionStatus.playerCollidable || chr.expand) && currentScript != null)
                    {
                        if (currentScript.trigger == Script.Trigger.HIT || currentScript.trigger == Script.Trigger.TRAP)
                        {
                            tgt = chr;
                            break;
                        }
                    }
                }
            }

            //高低差無視までは範囲拡張に依存しない(0, 1 + n)
            chrs = findEventCharacter(false, true);
            // Second pass, only when the first found nothing: any character whose current HIT or
            // TRAP script has ignoreHeight set qualifies.
            if ((chrs.FirstOrDefault() != null) && (tgt == null))
            {
                foreach (MapCharacter chr in chrs)
                {
                    Script currentScript = chr.getCurrentScript(owner.owner.catalog);
                    if (currentScript != null && currentScript.ignoreHeight)
                    {
                        if (currentScript.trigger == Script.Trigger.HIT || currentScript.trigger == Script.Trigger.TRAP)
                        {
                            tgt = chr;
                            break;
                        }
                    }
                }
            }

            // The same target as last time does nothing, so standing on a trap runs it once per
            // entry instead of every frame.
            if (lastRidedEvent == tgt)
            {
                return false;
            }

            lastRidedEvent = tgt;

            // The chosen character is remembered and its first HIT or TRAP runner is started; the
            // result is true while that runner is still in progress.
            return runHitTriggerEvent(tgt, true) == RunResult.PROC_INCOMPLETE;
        }

        /// <summary>
        /// Runs the TALK scripts of one character near the hero and returns whether any runner was
        /// started. Candidates are ordered: non-collidable characters under or touching the hero,
        /// then those ahead of the hero with height checked, then those ahead with height ignored.
        /// </summary>
        internal bool checkAndRunTalkableScript()
        {
            bool ret = false;

            // ToList copies the sequence, so the shared emptyList returned when the hero is not
            // playerCollidable is never changed by the AddRange calls below.
            List<MapCharacter> tgtCharList = findEventCharacter(false, false).Where(x=>!x.collisionStatus.playerCollidable).ToList();
            tgtCharList.AddRange(findEventCharacter(true, false));

            Dictionary<MapCharacter, List<ScriptRunner>> tgtScriptDic = new Dictionary<MapCharacter, List<ScriptRunner>>();

            if (tgtCharList.Count > 0)
            {
                // Groups every registered TALK runner by the candidate it belongs to; one
                // character can have several.
                foreach (ScriptRunner scr in owner.runnerDic.getList())
                {
                    if (tgtCharList.Contains(scr.mapChr) && scr.Trigger == Script.Trigger.TALK)
                    {
                        if (!tgtScriptDic.ContainsKey(scr.mapChr))
                        {
                            tgtScriptDic.Add(scr.mapChr, new List<ScriptRunner>());
                        }
                        tgtScriptDic[scr.mapChr].Add(scr);
                    }
                }
            }

            // Characters ahead of the hero with height ignored contribute only TALK runners whose
            // script has ignoreHeight set.
            IEnumerable<MapCharacter> talkableCharactors = findEventCharacter(true, true);

            //スクリプト内で、範囲拡張を無視して通常の当たり判定を行う場合
            if (talkableCharactors.FirstOrDefault() != null)
            {
                //拡張なしで実行するイベントを持つキャラに対し、拡張有りで調べに行く
                foreach (ScriptRunner scr in owner.runnerDic.getList())
                {
                    if ((talkableCharactors.Contains(scr.mapChr)) && scr.Trigger == Script.Trigger.TALK && scr.script.ignoreHeight)
                    {
                        if (!tgtScriptDic.ContainsKey(scr.mapChr))
                        {
                            tgtScriptDic.Add(scr.mapChr, new List<ScriptRunner>());
                        }
                        tgtScriptDic[scr.mapChr].Add(scr);
                    }
                }
            }

            // Appended last, so these characters are tried only after the nearer groups; a
            // character listed twice is harmless because the loop stops at the first match.
            tgtCharList.AddRange(talkableCharactors);

            foreach (MapCharacter tgt in tgtCharList)
            {
                if (tgtScriptDic.ContainsKey(tgt))
                {
                    foreach (ScriptRunner scr in tgtScriptDic[tgt])
                    {
                        // Move macros are cleared before each runner starts, and every TALK runner
                        // of the first matching character is started.
                        tgt.ClearMoveMacros();
                        scr.Run();
                        ret = true;
                    }
                    // Stops after the first candidate that had runners, so one talk action starts
                    // the scripts of one character at most.
                    break;
                }
            }

            return ret;
        }

        // 延長する操作で呼び出されるもの
        // checkForwardは会話や調べる等にあたる、向いている方向にある当たり判定
        // checkForwardがfalseの時　heroの下にいるキャラ・に当たったキャラを返す
        private IEnumerable<MapCharacter> findEventCharacter(bool checkForward, bool ignoreHeight)
        {
            return getOtherChacaterFromMap(owner.hero, owner.mapDrawer, ignoreHeight, checkForward);
        }

        /// <summary>
        /// Shared empty result; callers must copy it before changing it.
        /// </summary>
        private static List<MapCharacter> emptyList = new List<MapCharacter>();

        /// <summary>
        /// Returns the collision-status list objects themselves, or their concatenation, so the
        /// result reflects the lists as they are when it is enumerated. A self that is not
        /// playerCollidable gets the shared empty list.
        /// </summary>
        internal IEnumerable<MapCharacter> getOtherChacaterFromMap(MapCharacter self, MapData mapData, bool ignoreHeight = true, bool checkForward = false)
        {
            // playerCollidableがfalse(playerが存在しないもの含む)は返さない
            if(!self.collisionStatus.playerCollidable)
            {
                return emptyList;
            }

            if(checkForward)
            {
                if(ignoreHeight)
                {
                    // 高さ無視
                    return self.collisionStatus.ignoreHeightTalkableChrList;
                }
                else
                {
                    return self.collisionStatus.talkableChrList;
                }
            }
            else
            {
                // Without checkForward the ignoreHeight flag plays no part: hit characters come
                // first, overlapped ones after them.
                return self.collisionStatus.hitChrList.Concat(self.collisionStatus.overrappedChrList);
            }
        }

        /// <summary>
        /// Starts the first HIT or TRAP runner belonging to tgt, unless tgt is reserved for
        /// destruction, and returns at once; further runners of the same character are not started.
        /// fromPlayer only appears in the debug log.
        /// </summary>
        internal RunResult runHitTriggerEvent(MapCharacter tgt, bool fromPlayer)
        {
            foreach (ScriptRunner scr in owner.runnerDic.getList())
            {
                if (scr.mapChr == tgt)
                {
                    if (scr.Trigger == Script.Trigger.HIT || scr.Trigger == Script.Trigger.TRAP)
                    {
                        if (!tgt.DestroyReserved)
                        {
                            GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, tgt.Name,
                                "Execute Hit Event / From Player: " + fromPlayer.ToString());
                            // Both fields are set before the script runs so
                            // checkAndRunCollidableEvent knows which target was last hit.
                            lastHitEvent = tgt;
                            lastFrameHitEvent = tgt;

                            // One Run and one Update in the same frame; Update returning true
                            // means the script already finished.
                            scr.Run();
                            // 同フレームで完了した
                            if(scr.Update()) {
                                // イベント更新
                                checkAllEvent();

                                // Even a finished script reports PROC_INCOMPLETE while the player
                                // is locked, so the caller still stops the hero.
                                if ( owner.playerLocked > 0) {
                                    return RunResult.PROC_INCOMPLETE;
                                }

                                return RunResult.PROC_COMPLETE;
                            }
                            else {
                                return RunResult.PROC_INCOMPLETE;
                            }
                        }
                    }
                }
            }

            return RunResult.NOT_PROC;
        }

        /// <summary>
        /// Finalizes every registered runner, including parallel and auto-walk ones, and then
        /// empties runnerDic.
        /// </summary>
        public void finalizeAllScript()
        {
            foreach (ScriptRunner runner in owner.runnerDic.getList())
            {
                runner.finalize();
            }
            owner.runnerDic.Clear();
        }

        /// <summary>
        /// Re-runs checkAllSheet for every placed character that has an event; characters without
        /// one are skipped.
        /// </summary>
        internal void checkAllEvent()
        {
            foreach (MapCharacter mapChr in owner.mapCharList)
            {
                if (mapChr.rom != null)
                {
                    checkAllSheet(mapChr);
                }
            }
        }
        /// <summary>
        /// Spawns a character for inEvent at position -1, hidden by the event, adds it to the scene
        /// and checks its sheets at once with inInitialize true so INITIALIZE scripts run. Returns
        /// what checkAllSheet returns for it.
        /// </summary>
        public ScriptRunner AddEvent( MapScene s, Event inEvent, RomItem parentRom )
        {
            Map.EventRef evref = null;
            // 魔法発射
            if ( parentRom is NItem nitem && nitem.useEnhance ) {
                evref = new Map.EventRef();
                evref.guId = inEvent.guId;
                evref.pos.X = evref.pos.Z = -1;
                evref.guIdCast = nitem.guId;
            }
            MapCharacter mapChr = new MapCharacter( inEvent, evref, s, false, false, true );
            mapChr.setPosition( -1, -1, -1 );
            mapChr.hide = mapChr.hide | MapCharacter.HideCauses.BY_EVENT;
            s.mapCharList.Add( mapChr );
            return checkAllSheet( mapChr, true, parentRom );    // 即座に初期実行
        }
        /// <summary>
        /// True when some Cast in the catalog refers to this event through eventRef; null gives
        /// false.
        /// </summary>
        internal bool isCreateFromSourceEvent( Event ev )
        {
            if ( ev != null ) {
                if ( owner.owner.catalog.getFilteredItemList(typeof(Cast), true ).Cast<Cast>().FirstOrDefault( x => x.eventRef == ev.guId ) != null ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a hidden character for each valid common event in the game settings and checks
        /// its sheets with inInitialize true. Invalid or missing events are skipped.
        /// </summary>
        internal void LoadCommonEvents()
        {
            MapScene mapScene = owner;
            Catalog catalog = mapScene.owner.catalog;

            foreach (Guid eventId in catalog.getGameSettings().commonEvents)
            {
                Event ev = catalog.getItemFromGuid(eventId) as Event;
                if (ev != null && ev.IsValid())
                {
                    MapCharacter mapChr = new MapCharacter(ev, null, mapScene, false, false, true);

                    mapChr.setPosition(-1, -1, -1);
                    mapChr.hide = mapChr.hide | MapCharacter.HideCauses.BY_EVENT;

                    mapScene.mapCharList.Add(mapChr);
                    // Changes the catalog's own sheet and script objects: every sheet loses its
                    // graphic and TALK scripts become NOTHING, so these events cannot be shown or
                    // talked to, and the change stays for any later use of the same objects.
                    ev.sheetList.ForEach((Event.Sheet sheet) =>
                    {
                        sheet.graphic = Guid.Empty;
                        Script scr = owner.owner.catalog.getItemFromGuid(sheet.script) as Script;
                        if (scr != null && scr.trigger == Script.Trigger.TALK)
                        {
                            scr.trigger = Script.Trigger.NOTHING;
                        }
                    });
                    checkAllSheet(mapChr, true);
                }
            }
        }

        /// <summary>
        /// Finalizes every runner of a common-event character that has not reached Finished;
        /// runners of other characters are left as they are.
        /// </summary>
        internal void StopAllCommonEvents()
        {
            var dic = owner.runnerDic.cloneDictionary();
            foreach ( var kv in dic ) {
                ScriptRunner runner = kv.Value;
                if ( runner.mapChr != null && runner.mapChr.isCommonEvent && runner.state != ScriptRunner.ScriptState.Finished ) {
                    runner.finalize();
                }
            }
        }

        /// <summary>
        /// Three phases: choose the active sheet, start or stop the runners of parallel sheets,
        /// and, if the active sheet changed, apply its settings and swap scripts. Returns the last
        /// runner created during a sheet change (the auto-walk runner when there is one), or null
        /// when the sheet did not change or nothing was created.
        /// </summary>
        internal ScriptRunner checkAllSheet(MapCharacter mapChr, bool inInitialize = false, RomItem parentRom = null)
        {
            // Timing runs only while the debug window is visible and is added to the character's
            // sheetCheckTime.
            StopWatch perf = null;
            if (owner.owner.isDebugWindowVisible())
            {
                perf = new StopWatch();
                perf.Start();
            }

            MapScene mapScene = owner;
            Catalog catalog = mapScene.owner.catalog;
            MapData mapData = owner.mapDrawer;
            Event evt = mapChr.rom;

            if (evt == null)
            {
                return null;
            }

            int curPage = mapChr.currentPage;
            int page = -1;

            //最も後ろから条件を満たすかチェック（マップチップ）
            for (int i = evt.sheetList.Count - 1; i >= 0; i--)
            {
                Event.Sheet s = evt.sheetList[i];
                if( s.type != Event.Sheet.SheetType.PROCEDURE )
                {
                    if (CheckAllCondition(mapChr, s.condList))
                    {
                        page = i;
                        break;
                    }
                }
            }

            ScriptRunner runner = null;
            //特定条件制御用
            for (int l = 0; l < evt.sheetList.Count; l++)
            {
                Event.Sheet s = evt.sheetList[l];

                if (s.type == Event.Sheet.SheetType.MAP_CHIP)
                {
                    continue;
                }

                bool checked_ = CheckAllCondition(mapChr, s.condList);

                Guid scriptId = mapChr.GetScriptId(catalog, l);

                // Captures runner and s from the current iteration; it logs only when the runner
                // is not already running.
                void RunCommonMsg()
                {
                    if (runner.state != ScriptRunner.ScriptState.Running)
                    {
                        GameMain.PushLog(DebugDialog.LogEntry.LogType.SHEET, mapChr.Name, string.Format("Enable parallel sheet [{0}] / Trigger : {1}", s.name, runner.script.trigger.ToString()));
                    }
                }

                // An existing runner is picked up even when the conditions fail, so it can be
                // stopped below.
                if (mapScene.runnerDic.ContainsKey(scriptId))
                {
                    runner = mapScene.runnerDic[scriptId];
                }
                else if (checked_)
                {
                    // A runner is created only while the sheet's conditions hold and its script
                    // exists.
                    Script scr = mapChr.GetScript(catalog, l);
                    if (scr == null)
                    {
                        runner = null;
                    }
                    else
                    {
                        scr.name = s.name;
                        // Changes the catalog script itself: a TALK trigger becomes COMMON_AUTO,
                        // so this script is no longer started by talking.
                        if (scr.trigger == Script.Trigger.TALK)
                        {
                            scr.trigger = Script.Trigger.COMMON_AUTO;
                        }
                        runner = new ScriptRunner(mapScene, mapChr, scr, scriptId, parentRom);
                        mapScene.runnerDic.Add(scriptId, runner);
                    }
                }

                if (checked_ && runner != null)
                {
                    // 降下中は完了しない　移動先に当たり判定がなく、高さ無視もついていない場合に、降下中にマップをロストして、
                    // 戻った時に起こりうる。
                    if(runner.script.trigger == Script.Trigger.FIELD_OUT)
                    {
                        // A FIELD_OUT runner starts only while it is unfinished and the character
                        // is destroyed or a map change is reserved.
                        if (!runner.isFinished() && (mapChr.isDestroyed || mapScene.isMapChangeReserved)) {
                            RunCommonMsg();
                            runner.Run();
                        }
                    }
                    else if(runner.script.trigger == Script.Trigger.INITIALIZE)
                    {
                        // 初期化時実行 最初のシートのみ実行可能
                        if (inInitialize)
                        {
                            // INITIALIZE runners run and take one Update only during the
                            // initializing call; later checks leave them alone.
                            RunCommonMsg();
                            runner.Run();
                            runner.Update();
                        }
                    }
                    else
                    {
                        RunCommonMsg();
                        runner.Run();
                    }
                }
                else if ( runner != null )
                {
                    // Conditions no longer hold for a registered runner: it is logged, reported to
                    // the debug window and stopped or marked for later removal by finalizeScript.
                    GameMain.PushLog(DebugDialog.LogEntry.LogType.SHEET, mapChr.Name, string.Format("Disable parallel sheet [{0}]", s.name));
                    pushEventStop(mapChr, s, null);
                    finalizeScript(scriptId);
                }
                // Cleared after every sheet so the next iteration starts without a runner, and the
                // returned value comes only from the sheet change below.
                runner = null;
            }

            if (curPage != page)
            {
                if (page >= 0)
                {
                    Event.Sheet s = evt.sheetList[page];

                    // 他人が掴んでいる可能性があるのを解除
                    mapChr.ignoreControlRigidbody = false;

                    // Collision settings count as changed when either collidable flag, fixPos or
                    // use of a custom area differs, or when both old and new use a custom area of
                    // a different Size.
                    var oldarea = mapChr.collisionStatus.area?.useCustom ?? false;
                    var changeCollisionSetting = (mapChr.collisionStatus.playerCollidable != s.collidable) ||
                        (mapChr.collisionStatus.eventCollidable != s.eventCollidable) ||
                        (mapChr.fixPos != s.fixPos) ||
                        (oldarea != (s.collisionArea?.useCustom ?? false)) ||
                        (oldarea && (s.collisionArea?.useCustom ?? false) && (mapChr.collisionStatus.area.Size != s.collisionArea.Size));

                    if ( changeCollisionSetting ) {
                        mapChr.collisionStatus.playerCollidable = s.collidable;
                        mapChr.collisionStatus.eventCollidable = s.eventCollidable;
                        mapChr.fixPos = s.fixPos;
                    }
                    mapChr.dirMethod = MapCharacter.DirectionMethods.NORMAL;
                    // The third argument is true only when the character had no sheet before.
                    mapChr.setDirection(s.direction, curPage < 0, false);
                    // A fixed direction takes precedence over physics; otherwise the direction
                    // method stays NORMAL.
                    if (s.fixDirection)
                    {
                        mapChr.dirMethod = MapCharacter.DirectionMethods.FIX;
                    }
                    else if (s.usePhysics)
                    {
                        mapChr.dirMethod = MapCharacter.DirectionMethods.PHYSICS;
                    }

                    mapChr.collisionStatus.area = s.collisionArea;

                    bool graphicChanged = mapScene.ChangeGraphic(mapChr, s.graphic);
                    mapChr.liftMode = s.SetAsLift;
                    mapChr.ChangeSpeed(s.moveSpeed);

                    // The rigid body is rebuilt and the rided list cleared only when collision
                    // settings changed and ChangeGraphic reported no graphic change.
                    if (graphicChanged == false && changeCollisionSetting)
                    {
                        mapChr.refreshRigidBody();
                        mapChr.collisionStatus.ridedChrList.Clear();
                    }

                    { // スクリプト実行
                        // The previous page's runner is reported and stopped now, or marked to be
                        // removed later if it is still running.
                        if (curPage >= 0)
                        {
                            Guid scriptLayerKey = mapChr.GetScriptId(catalog, curPage);
                            if (mapScene.runnerDic.ContainsKey(scriptLayerKey))
                            {
                                pushEventStop(mapChr, evt.sheetList[curPage], s);
                                finalizeScript(scriptLayerKey);
                            }
                        }


                        Script scr = mapChr.GetScript(catalog, page);

                        string idxName = Script.Trigger.NOTHING.ToString();
                        if (scr != null)
                        {
                            scr.name = s.name;
                            idxName = scr.trigger.ToString();
                        }

                        string curName = "None";
                        if (curPage >= 0)
                        {
                            curName = evt.sheetList[curPage].name;
                        }

                        // Page numbers in the log are shown from 1, and an earlier page of -1
                        // shows as 0.
                        GameMain.PushLog(DebugDialog.LogEntry.LogType.SHEET, mapChr.Name, string.Format("Change sheet to [{0}:{1}] from [{2}:{3}] / Trigger : {4}", page + 1, s.name, curPage + 1, curName, idxName));

                        if (scr != null)
                        {
                            Guid scriptId = mapChr.GetScriptId(catalog, page);

                            // expand follows the new script's expandArea and is used by
                            // checkAndRunNotCollisionScript.
                            mapChr.expand = scr.expandArea;

                            if (scr.commands.Count > 0)
                            {
                                runner = new ScriptRunner(mapScene, mapChr, scr, scriptId, parentRom);
                                // A runner already stored under this script id is moved to a fresh
                                // random key, so it stays in runnerDic and can still finish, while
                                // the new runner takes the script id.
                                if ( mapScene.runnerDic.ContainsKey( scriptId ) ) {
                                    var r = mapScene.runnerDic[scriptId];
                                    r.key = Guid.NewGuid();         // isFinish系確認用
                                    mapScene.runnerDic.Remove( scriptId );
                                    mapScene.runnerDic.Add( r.key, r );
                                }
                                mapScene.runnerDic.Add(scriptId, runner);
                                // Runners with these triggers start immediately; a runner with any
                                // other trigger is only registered here and waits for its trigger.
                                if (scr.trigger == Script.Trigger.COMMON
                                    || scr.trigger == Script.Trigger.COMMON_AUTO
                                    || scr.trigger == Script.Trigger.ONCE
                                    || scr.trigger == Script.Trigger.ONCE_PARALLEL
                                    || scr.trigger == Script.Trigger.EVERY

                                    || scr.trigger == Script.Trigger.ENEMY_DEAD
                                    || scr.trigger == Script.Trigger.BY_SCRIPT) {
                                    runner.Run();
                                }
                            }
                        }

                        // 自動経路で移動中なら止める
                        if (mapChr.moveScript != Guid.Empty)
                        {
                            if (mapScene.runnerDic.ContainsKey(mapChr.moveScript))
                            {
                                mapScene.runnerDic[mapChr.moveScript].finalize();
                                mapScene.runnerDic.Remove(mapChr.moveScript);
                                mapChr.moveScript = Guid.Empty;
                            }
                        }

                        // 自動経路で移動する場合はスクリプトをつくる
                        if (s.moveType != Event.MoveType.NOT_MOVE)
                        {
                            // Turns the sheet's relative moving limit into absolute bounds around
                            // the truncated position: entries 0 and 3 are added, 1 and 2
                            // subtracted. Example: position (10.7, 5.2) with limits {2, 3, 1, 4}
                            // gives {12, 7, 4, 9}.
                            int[] area = s.movingLimit.get();

                            int posX = (int)mapChr.pos.X;
                            int posZ = (int)mapChr.pos.Z;
                            area[0] = posX + area[0];
                            area[1] = posX - area[1];
                            area[2] = posZ - area[2];
                            area[3] = posZ + area[3];

                            string motion = s.graphicMotion;
                            Script moveScript = Util.createMoveScript(s.moveType, s.moveTiming, area, motion);
                            moveScript.name = s.name + " / AutoWalk";
                            // Created without a script id and registered under the generated
                            // script's own guid, which moveScript records for the stop step above.
                            runner = new ScriptRunner(mapScene, mapChr, moveScript, parentRom);
                            mapChr.moveScript = moveScript.guId;
                            mapScene.runnerDic.Add(moveScript.guId, runner);
                            runner.Run();
                        }
                    } // スクリプト実行


                    // The motion switches at once when initializing and blends over 0.2 otherwise.
                    mapChr.playMotion(s.graphicMotion, inInitialize ? 0.0f : 0.2f, false, false);
                }
                else
                {
                    // No sheet holds: the character loses its graphic, and its collision is turned
                    // off, with the rigid body rebuilt, if it was collidable; the current page's
                    // runner and auto-walk runner are stopped.
                    string curName = "None";
                    if (curPage >= 0)
                    {
                        curName = evt.sheetList[curPage].name;
                    }

                    GameMain.PushLog(DebugDialog.LogEntry.LogType.SHEET, mapChr.Name, string.Format("Change sheet to [{0}:{1}] from [{2}:{3}]", page + 1, "None", curPage + 1, curName));

                    mapChr.ChangeGraphic(null, mapData);
                    if (mapChr.collisionStatus.playerCollidable || mapChr.collisionStatus.eventCollidable)
                    {
                        mapChr.collisionStatus.playerCollidable = false;
                        mapChr.collisionStatus.eventCollidable = false;
                        mapChr.expand = false;
                        mapChr.fixPos = false;
                        mapChr.ignoreControlRigidbody = true;
                        mapChr.refreshRigidBody();
                    }

                    if (curPage >= 0)
                    {
                        Guid scriptLayerKey = mapChr.GetScriptId(catalog, curPage);
                        if (mapScene.runnerDic.ContainsKey(scriptLayerKey))
                        {
                            pushEventStop(mapChr, evt.sheetList[curPage], null);
                            finalizeScript(scriptLayerKey);
                        }
                    }


                    if (mapChr.moveScript != Guid.Empty)
                    {
                        mapScene.runnerDic[mapChr.moveScript].finalize();
                        mapScene.runnerDic.Remove(mapChr.moveScript);
                        mapChr.moveScript = Guid.Empty;
                    }
                }

                // currentPage changes only inside this block, so when the chosen sheet is
                // unchanged nothing of the character is reapplied.
                mapChr.currentPage = page;

            }

            if (perf != null)
            {
                perf.Stop();
                mapChr.sheetCheckTime += perf.ElapsedNanoSecond;
            }

            // Null unless a sheet change created a runner.
            return runner;
        }

        /// <summary>
        /// The debug window lists a sheet that its start conditions stopped, with the switch that
        /// stopped it: the first switch condition of the sheet that no longer holds, else the first
        /// one that holds on the sheet that took its place.
        /// </summary>
        private void pushEventStop(MapCharacter mapChr, Event.Sheet stopped, Event.Sheet next)
        {
            if (!owner.owner.isDebugWindowVisible())
            {
                return;
            }
            // Checks one condition on its own, which also fills in an empty condition name from
            // the variable definitions.
            bool holds(Event.Condition c) => CheckAllCondition(mapChr, new[] { c });
            var cond = stopped.condList.FirstOrDefault(c => c.type == Event.Condition.Type.SWITCH && !holds(c))
                ?? next?.condList.FirstOrDefault(c => c.type == Event.Condition.Type.SWITCH && holds(c));
            if (cond != null)
            {
                // cond.name is already filled because holds ran on cond during the search.
                // holds(cond) == (cond.option == 0) gives the switch's own value: with option 0
                // holds equals the switch, with any other option holds is its negation and is
                // compared with false.
                owner.owner.debugDialog.PushEventStop(mapChr.Name, cond.name, holds(cond) == (cond.option == 0));
            }
        }

        /// <summary>
        /// Removes a registered runner now if it is not running; a running runner is only marked,
        /// COMMON_AUTO ones to be removed after their current line and all others on exit. An
        /// unknown id does nothing.
        /// </summary>
        private void finalizeScript(Guid scriptId)
        {
            MapScene mapScene = owner;
            if (!mapScene.runnerDic.ContainsKey(scriptId))
            {
                return;
            }

            if (mapScene.runnerDic[scriptId].state != ScriptRunner.ScriptState.Running)
            {
                mapScene.runnerDic[scriptId].finalize();
                mapScene.runnerDic.Remove(scriptId);
            }
            else
            {
                //ページを跨ぐ場合、次ページがある場合は移動線を途切れさせないため、完了後に削除
                if (mapScene.runnerDic[scriptId].Trigger == Script.Trigger.COMMON_AUTO)
                {
                    mapScene.runnerDic[scriptId].removeTrigger = ScriptRunner.RemoveTrigger.ON_COMPLETE_CURRENT_LINE;
                }
                else
                {
                    mapScene.runnerDic[scriptId].removeTrigger = ScriptRunner.RemoveTrigger.ON_EXIT;
                }
            }

        }

        /// <summary>
        /// ANDs the conditions in order and stops at the first false one, so an empty list gives
        /// true. The switch and variable cases accept a null mapChr and then use Guid.Empty as its
        /// id, while the enemy HP, screen scope and collision cases read mapChr directly.
        /// </summary>
        public bool CheckAllCondition(MapCharacter mapChr, IEnumerable<Event.Condition> condList)
        {
            MapScene map = owner;

            Catalog catalog = map.owner.catalog;
            GameDataManager data = map.owner.data;
            Guid mapCharId = mapChr?.guId ?? Guid.Empty;
            bool isDynamic = mapChr?.IsDynamicGenerated ?? false;

            bool result = true;
            foreach (Event.Condition cond in condList)
            {
                switch (cond.type)
                {
                    case Event.Condition.Type.SWITCH:
                        if (string.IsNullOrEmpty(cond.name))
                        {
                            // An empty name is resolved from the variable definitions by index and
                            // written back into the condition, so later checks skip this lookup.
                            VariableDefs.Entry entry = catalog.getGameSettings().varDefs.getVariableEntry(mapCharId, VariableDefs.VarType.SW, cond.index);

                            if (entry != null)
                            {
                                cond.name = entry.name;
                                cond.local = entry.isLocal();
                            }
                        }

                        // Option 0 requires the switch to be on and any other option requires it
                        // off. Local switches are read under the character's guid, global ones
                        // under Guid.Empty.
                        result = data.system.GetSwitch(cond.name, cond.local ? mapCharId : Guid.Empty, isDynamic) == (cond.option == 0);
                        break;
                    case Event.Condition.Type.VARIABLE:
                        if (string.IsNullOrEmpty(cond.name))
                        {
                            VariableDefs.Entry entry = catalog.getGameSettings().varDefs.getVariableEntry(mapCharId, VariableDefs.VarType.VAR, cond.index);
                            if (entry != null)
                            {
                                cond.name = entry.name;
                                cond.local = entry.isLocal();
                            }
                        }

                        result = checkCondition(data.system.GetVariable(cond.name, cond.local ? mapCharId : Guid.Empty, isDynamic), cond.option, cond.cond);
                        break;
                    // The name lookup for string variables uses the VAR entry type; the comparison
                    // mode comes from cond.cond cast to int and is handled by the string
                    // checkCondition.
                    case Event.Condition.Type.STRING_VARIABLE:
                        if (string.IsNullOrEmpty(cond.name))
                        {
                            VariableDefs.Entry entry = catalog.getGameSettings().varDefs.getVariableEntry(mapCharId, VariableDefs.VarType.VAR, cond.index);
                            if (entry != null)
                            {
                                cond.name = entry.name;
                                cond.local = entry.isLocal();
                            }
                        }

                        result = checkCondition(data.system.GetStrVariable(cond.name, cond.local ? mapCharId : Guid.Empty, isDynamic), cond.GetAttr(0)?.GetString(), (int)cond.cond);
                        break;
                    case Event.Condition.Type.ARRAY:
                        // A pointer of 0 or more is the element index; a negative pointer takes
                        // the index from the variable named pointerName, truncated to int. An
                        // element above 0 counts as on.
                        result = (data.system.GetFromArray(cond.name, cond.pointer >= 0 ? cond.pointer : (int)data.system.GetVariable(cond.pointerName, cond.local ? mapCharId : Guid.Empty, isDynamic)) > 0.0) == (cond.option == 0);
                        break;
                    case Event.Condition.Type.ARRAY_VALUE:
                        result = checkCondition(data.system.GetFromArray(cond.name, cond.pointer >= 0 ? cond.pointer : (int)data.system.GetVariable(cond.pointerName, cond.local ? mapCharId : Guid.Empty, isDynamic)), cond.option, cond.cond);
                        break;
                    case Event.Condition.Type.STRING_ARRAY_VALUE:
                        result = checkCondition(data.system.GetStrFromArray(cond.name, cond.pointer >= 0 ? cond.pointer : (int)data.system.GetVariable(cond.pointerName, cond.local ? mapCharId : Guid.Empty, isDynamic)), cond.GetAttr(0)?.GetString(), (int)cond.cond);
                        break;
                    case Event.Condition.Type.MONEY:
                        result = checkCondition(data.party.GetMoney(), cond.option, cond.cond);
                        break;
                    case Event.Condition.Type.HAS_ITEM:
                        result = checkCondition(data.party.GetItemNum(cond.refGuid), cond.option, cond.cond);
                        break;
                    case Event.Condition.Type.EQUIPPED_ITEM:
                        result = checkCondition(data.party.GetItemNum(cond.refGuid, true), cond.option, cond.cond);
                        break;
                    case Event.Condition.Type.PARTY:
                        // Bits above the low byte of option allow a reserve member to count, and a
                        // nonzero low byte inverts the result. Example: option 0x101 with the
                        // member only in reserve gives true, then inverted to false.
                        result = data.party.ExistMember(cond.refGuid);

                        if( !result ) {
                            if ( ( cond.option >> 8 ) > 0 ) {
                                result = data.party.ExistInReserve( cond.refGuid );
                            }
                        }
                        if ( ( cond.option & 0xff ) != 0 ) {
                            result = !result;
                        }
                        break;
                    case Event.Condition.Type.ENEMY_HP:
                        // Compares current HP with a percentage of max HP. Example: max 200 and
                        // option 25 give a threshold of 50, and with GREATER_OR_EQUAL-style
                        // EQUAL_OR_MORE an HP of 60 passes.
                        result = checkCondition(mapChr.battleStatus.HitPoint, mapChr.battleStatus.MaxHitPoint * cond.option / 100, cond.cond);
                        break;
                    case Event.Condition.Type.SCREEN_SCOPE:
                        // EQUAL passes while the character is in or entering the screen, NOT_EQUAL
                        // only while it is out of the screen; any other combination fails.
                        result = (mapChr.screenScopeStatus == MapCharacter.ScreenScopeStatus.InScreen || mapChr.screenScopeStatus == MapCharacter.ScreenScopeStatus.EnterScreen) && cond.cond == Script.Command.ConditionType.EQUAL || mapChr.screenScopeStatus == MapCharacter.ScreenScopeStatus.OutScreen && cond.cond == Script.Command.ConditionType.NOT_EQUAL;
                        break;
                    case Event.Condition.Type.COLLISION:
                        result = false;
                        // option holds the CollisionVec flags and index holds the target type; the
                        // LEFT flag widens the search to overlapped characters as well as hit
                        // ones.
                        Script.Command.CollisionVec vec = (Script.Command.CollisionVec)cond.option;
                        Script.Command.CollisionTargetType target = (Script.Command.CollisionTargetType)cond.index;

                        IEnumerable<MapCharacter> targetList = mapChr.collisionStatus.hitChrList;
                        if(vec.HasFlag(Script.Command.CollisionVec.LEFT))
                        {
                            targetList = mapChr.collisionStatus.hitChrList.Concat(mapChr.collisionStatus.overrappedChrList);
                        }
                        foreach ( var chr in targetList ) {
                            if ( chr.DestroyReserved ) {
                                continue;
                            }
                            // A character without an event can only match the HERO target, and
                            // only if it is the scene's hero; OBJECT characters match either
                            // PLAYER or NPC targets.
                            if (chr.rom == null)
                            {
                                result = target == Script.Command.CollisionTargetType.HERO && chr == map.hero;
                            }
                            else
                            {
                                result = (chr.rom.CastType == CastType.PLAYER && target == Script.Command.CollisionTargetType.PLAYER)
                                    || (chr.rom.CastType == CastType.NPC && target == Script.Command.CollisionTargetType.NPC)
                                    || (chr.rom.CastType == CastType.OBJECT && (target == Script.Command.CollisionTargetType.PLAYER || target == Script.Command.CollisionTargetType.NPC))
                                    || (chr.rom.CastType == CastType.ENEMY && target == Script.Command.CollisionTargetType.ENEMY);
                            }
                            if (result)
                            {
                                Vector2 dist_ = new Vector2(Math.Abs(mapChr.pos.X - chr.pos.X), Math.Abs(mapChr.pos.Z - chr.pos.Z));
                                float heightDiff = mapChr.pos.Y - chr.pos.Y;

                                // The angle from vertical decides the side. Example: horizontal
                                // distance 1 with the other character 2 higher gives about 2.68,
                                // above 3π/4, so BOTTOM is needed; 2 lower gives about 0.46, below
                                // π/4, so TOP; level gives π/2, so FRONT.
                                double ang_ = Math.Atan2(dist_.Length(), heightDiff);
                                if (ang_ > Math.PI * 3.0f / 4.0f)
                                {
                                    result = vec.HasFlag(Script.Command.CollisionVec.BOTTOM);
                                }
                                else if (ang_ < Math.PI * 1.0f / 4.0f)
                                {
                                    result = vec.HasFlag(Script.Command.CollisionVec.TOP);
                                }
                                else
                                {
                                    result = vec.HasFlag(Script.Command.CollisionVec.FRONT);
                                }
                                if (result)
                                {
                                    // Stops at the first character that matches both type and
                                    // side; if none does, result keeps the last character's false
                                    // outcome.
                                    break;
                                }
                            }
                        }

                        if (target == Script.Command.CollisionTargetType.HERO)
                        {
                            // For the HERO target the hero's own lists are also checked; if mapChr
                            // is in neither, break leaves the switch with the result of the loop
                            // above.
                            if(!((map.hero?.collisionStatus.overrappedChrList.Contains(mapChr) ?? false) && vec.HasFlag(Script.Command.CollisionVec.LEFT))
                                && !(map.hero?.collisionStatus.hitChrList.Contains(mapChr) ?? false))
                            {
                                break;
                            }

                            MapCharacter chr = map.hero;

                            Vector2 dist_ = new Vector2(Math.Abs(mapChr.pos.X - chr.pos.X), Math.Abs(mapChr.pos.Z - chr.pos.Z));
                            float heightDiff = mapChr.pos.Y - chr.pos.Y;

                            double ang_ = Math.Atan2(dist_.Length(), heightDiff);
                            if (ang_ > Math.PI * 3.0f / 4.0f)
                            {
                                result = vec.HasFlag(Script.Command.CollisionVec.BOTTOM);
                            }
                            else if (ang_ < Math.PI * 1.0f / 4.0f)
                            {
                                result = vec.HasFlag(Script.Command.CollisionVec.TOP);
                            }
                            else
                            {
                                result = vec.HasFlag(Script.Command.CollisionVec.FRONT);
                            }
                            if (result)
                            {
                                break;
                            }
                        }
                        break;
                    case Event.Condition.Type.COMPLETE_ATTR:
                        // Passes when any nested condition list passes as a whole, each one
                        // checked recursively with the same AND rule.
                        result = cond.attrList.Any( x => (x is Script.ConditionAttr a ) && CheckAllCondition(mapChr, a.condList ));
                        break;
                    default:
                        // result is still true here because the loop stops on the first false, so
                        // battle-AI types and any other unlisted type both pass.
                        if( cond.IsBattleAiType() )
                        {
                            result = true;
                            break;
                        }
                        break;
                }

                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Modes 0 to 3 require equality, prefix, suffix or substring; modes 4 to 7 require their
        /// negation; any other mode passes. An empty input is a prefix of every string, so it
        /// passes mode 1 and fails mode 5.
        /// </summary>
        public static bool checkCondition(string systemString, string input, int checkType)
        {
            switch (checkType)
            {
                case 0:
                    if (systemString != input)
                    {
                        return false;
                    }
                    break;
                case 1:
                    if (!systemString.StartsWith(input))
                    {
                        return false;
                    }
                    break;
                case 2:
                    if (!systemString.EndsWith(input))
                    {
                        return false;
                    }

                    break;
                case 3:
                    if (!systemString.Contains(input))
                    {
                        return false;
                    }

                    break;
                case 4:
                    if (systemString == input)
                    {
                        return false;
                    }

                    break;
                case 5:
                    if (systemString.StartsWith(input))
                    {
                        return false;
                    }

                    break;
                case 6:
                    if (systemString.EndsWith(input))
                    {
                        return false;
                    }

                    break;
                case 7:
                    if (systemString.Contains(input))
                    {
                        return false;
                    }

                    break;
                default:

                    break;
            }

            return true;
        }

        /// <summary>
        /// Compares a against b with the given operator. Example: a 60 and b 50 pass EQUAL_OR_MORE
        /// and MORE and fail LESS; an unknown type always fails.
        /// </summary>
        public static bool checkCondition(double a, double b, Script.Command.ConditionType conditionType)
        {
            switch (conditionType)
            {
                case Script.Command.ConditionType.EQUAL:
                    return a == b;
                case Script.Command.ConditionType.NOT_EQUAL:
                    return a != b;
                case Script.Command.ConditionType.EQUAL_OR_MORE:
                    return a >= b;
                case Script.Command.ConditionType.EQUAL_OR_LESS:
                    return a <= b;
                case Script.Command.ConditionType.MORE:
                    return a > b;
                case Script.Command.ConditionType.LESS:
                    return a < b;
                default:
                    return false;
            }
        }
    }
}
