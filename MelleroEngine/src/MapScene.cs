using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Mellero.Engine
{
    /// <summary>
    /// The map being played: the map data, the hero and the map's events as map characters, the
    /// script runners, the camera angles, the menu windows and the battle sequence. A new game
    /// starts on the start map, a loaded one where it was saved. Each frame it runs the menu, the
    /// MapEngine (hero, followers, encounters, talk and touch events) and the runners.
    /// </summary>
    public class MapScene : SceneBase
    {
        public enum EffectPosType
        {
            Ground,
            Body,
            Head,
        }

        /// <summary>
        /// The runners by key, in the order they were added.
        /// </summary>
        public class RunnerDictionary : Dictionary<Guid, ScriptRunner>
        {
            public List<ScriptRunner> getList()
            {
                return Values.ToList();
            }

            public Dictionary<Guid, ScriptRunner> cloneDictionary()
            {
                return new Dictionary<Guid, ScriptRunner>(this);
            }
        }

        /// <summary>
        /// Movies play without sound while set.
        /// </summary>
        public class AutoSkip
        {
            public bool muteSound;
        }

        /// <summary>
        /// The VR camera's offsets; without VR they are zero.
        /// </summary>
        public class VrCameraData
        {
            public float offsetRotateY;

            public float GetCombinedOffsetRotateY()
            {
                return offsetRotateY;
            }
        }

        /// <summary>
        /// The speakers' faces beside a dialogue: which are shown and how they are placed.
        /// </summary>
        public class FaceView
        {
            public class Face
            {
                public Guid graphic;
                public string motion;
                public bool flip, active, visible;
                public int x, y, offsetX, offsetY;
                public Color color = Color.White;
                public SharpBrimeTix.ModelInstance model;
            }

            public MapScene mapScene;
            public Face a = new Face(), b = new Face();

            public void HideFace(bool isA)
            {
                (isA ? a : b).visible = false;
            }

            public void SetModify(bool isA, int x, int y, Color color, int offsetX, int offsetY)
            {
                var face = isA ? a : b;
                face.x = x;
                face.y = y;
                face.color = color;
                face.offsetX = offsetX;
                face.offsetY = offsetY;
            }

            // A face that is a model stands beside the dialogue where the layout puts it, moved by
            // its offset and scaled in percent (negative flips).
            public void DrawFace(bool isA)
            {
                var face = isA ? a : b;
                if (mapScene == null)
                    return;
                if (face.model == null && face.visible)
                    face.model = EventEngine.loadGraphicImpl(mapScene.getCatalog().getItemFromGuid(face.graphic) as GfxResourceBase, mapScene.map) as SharpBrimeTix.ModelInstance;
                if (face.model == null)
                    return;
                var pos = mapScene.GetDialougueFacePositions(isA);
                face.model.setVisibility(face.visible);
                face.model.getPhysicsObject().setLocalMatrix(Matrix4.translate(pos.X + face.offsetX, pos.Y + face.offsetY, 0) * Matrix4.scale(face.x / 100f, face.y / 100f, 1));
            }
        }

        static MapScene sLoadingScene;
        // How far around the hero, in cells, the map counts as seen (for the mini map).
        const float SIGHT_RADIUS = 4;

        public MapEngine mapEngine;
        public MapCharacter hero;
        public List<MapCharacter> mapCharList = new List<MapCharacter>();
        public RunnerDictionary runnerDic = new RunnerDictionary();
        public Map map;
        public MapData mapDrawer;
        public Map.BattleSetting battleSetting = new Map.BattleSetting();
        public LayoutMenuController menuWindow;
        public BattleSequenceManagerBase battleSequenceManager;
        public FieldBattleViewer fieldBattleViewer;
        public FaceView faceView = new FaceView();
        public SpriteManager spriteManager;
        public SpriteFaceManager spriteFaceManager;
        public MapVisibilityChecker visibilityChecker = new MapVisibilityChecker();
        bool faceShown;
        public Random rnd = new Random();
        public AutoSkip autoSkip = new AutoSkip();
        public FlagController CameraLockByLayout = new FlagController();
        public ScriptRunner excludedScript;
        VrCameraData vrCameraData = new VrCameraData();
        PhysicsBase physics;

        public float xAngle = 30;
        public float yAngle;
        public int playerLocked;
        public bool isBattle;
        public bool isBattleLoading;
        public bool isGameOver;
        public bool isMapChangeReserved;
        public bool checkReleaseEquipments;
        public int hitCheckEventCount;
        public bool ignoreTerrainHeight;
        public bool mapFixCamera;
        public bool useScreenScope;
        public bool IsCameraScroll;
        public bool IsLookAtPlayer = true;
        public bool IsMapChangedFrame;
        public Map.CameraControlMode CurrentCameraMode;
        public Matrix4 CurrentPP = Matrix4.identity();
        public Matrix4 CurrentVV = Matrix4.identity();

        Color screenColor = new Color(0, 0, 0, 0);
        bool excludedAll;
        int excludedForLayout;
        int lastDirty = -1;
        // The map change a script asked for: map, place and direction.
        Guid reservedMap;
        Vector3 reservedPos;
        int reservedDir;
        GameMain.Scenes? reservedScene;
        bool reservedLoad;
        LayoutProperties.LayoutNode gameOverLayout;

        public override void initialize()
        {
            physics = owner.gameView.getPhysics();
            menuWindow = new LayoutMenuController(owner) { Parent = this };
            menuWindow.Initialize();
            battleSequenceManager = new BattleSequenceDummy();
            fieldBattleViewer = new FieldBattleViewer(this, owner.catalog);
            mapEngine = new MapEngine(physics);
            mapEngine.owner = this;
            spriteManager = new SpriteManager(this);
            spriteFaceManager = new SpriteFaceManager(spriteManager, spriteManager.sprites);

            var start = owner.data.start;
            loadMap(start.map, start.pos, start.dir);
            mapEngine.eventEngine.LoadCommonEvents();
            mapEngine.eventEngine.preLoadBullets();
        }

        public override void finalize()
        {
            mapEngine.eventEngine.finalizeAllScript();
            mapEngine.eventEngine.ClearPreloaded();
            mapEngine.ClearStepSounds();
            foreach (var chr in mapCharList)
                chr.Reset(MapCharacter.ResetReason.Destroy);
            mapCharList.Clear();
            mapDrawer?.Destroy();
            battleSequenceManager.Release();
            menuWindow.finalize();
        }

        /// <summary>
        /// Puts the hero on map guid at pos (X, Z the cell; Y the height, 0 for the ground there)
        /// facing dir, with the map's events. Characters of common events stay.
        /// </summary>
        void loadMap(Guid guid, Vector3 pos, int dir)
        {
            var catalog = owner.catalog;
            var next = catalog.getItemFromGuid(guid) as Map;
            if (next == null)
                return;
            sLoadingScene = this;

            foreach (var runner in runnerDic.ToList())
            {
                if (!(runner.Value.mapChr?.isCommonEvent ?? false))
                {
                    runner.Value.finalize();
                    runnerDic.Remove(runner.Key);
                }
            }
            foreach (var chr in mapCharList.Where(x => !x.isCommonEvent && !mapEngine.followers.Exists(f => f.mapChr == x)).ToList())
            {
                chr.Reset(MapCharacter.ResetReason.Destroy);
                mapCharList.Remove(chr);
            }
            hero = null;
            hitCheckEventCount = 0;
            mapDrawer?.Destroy();

            map = next;
            mapDrawer = new MapData(null);
            mapDrawer.setRom(map, physics, GameMain.sDefaultDisplayID);
            mapEngine.ClearStepSounds();
            mapEngine.PreloadStepSounds();
            CurrentCameraMode = map.cameraModeForConvert;

            if (pos.Y == 0)
                pos.Y = mapDrawer.getAdjustedHeight(pos.X, pos.Z);
            mapEngine.CreateHeroChr(pos.X, pos.Z, mapDrawer, pos.Y);
            hero.setDirection(dir, true, true);
            battleSetting = mapEngine.getBattleSettingFromPlayerPos();
            mapEngine.LoadMapEvents();
            mapEngine.eventEngine.clearRecentPreloaded();
            mapEngine.eventEngine.preLoadMapEvents();
            mapEngine.ChangeMap = true;
            mapEngine.clearCurrentChip();

            owner.data.start.map = guid;
            IsMapChangedFrame = true;
            isMapChangeReserved = false;
            sLoadingScene = null;
            GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, "System", "Load Map : " + map.name);
            if (map.displayMapName)
                ShowToast(map.name);
        }

        /// <summary>
        /// Moves the hero at the start of the next frame: to another map (its events are loaded),
        /// or within this one. A negative dir keeps the facing.
        /// </summary>
        public void ReserveMapChange(Guid mapGuid, Vector3 pos, int dir)
        {
            reservedMap = mapGuid;
            reservedPos = pos;
            reservedDir = dir;
            isMapChangeReserved = true;
        }

        void doMapChange()
        {
            if (reservedMap == map.guId)
            {
                isMapChangeReserved = false;
                hero.setPosition(reservedPos.X, reservedPos.Y == 0 ? mapDrawer.getAdjustedHeight(reservedPos.X, reservedPos.Z) : reservedPos.Y, reservedPos.Z);
                hero.setDirection(reservedDir, true, true);
                mapEngine.ChangeMap = true;
                IsMapChangedFrame = true;
                return;
            }
            // Sheets that run when their character leaves the field start, and step once, while
            // the change is pending.
            mapEngine.eventEngine.checkAllEvent();
            foreach (var runner in runnerDic.getList().Where(x => x.Trigger == Script.Trigger.FIELD_OUT))
                runner.Update();
            loadMap(reservedMap, reservedPos, reservedDir >= 0 ? reservedDir : directionOf(hero));
        }

        static int directionOf(MapCharacter chr)
        {
            var d = chr.getTgtDir();
            if (Math.Abs(d.X) > Math.Abs(d.Z))
                return d.X < 0 ? 2 : 3;
            return d.Z < 0 ? 0 : 1;
        }

        public override void Update()
        {
            ScriptRunner.NextFrame();
            if (reservedScene != null)
            {
                var next = reservedScene.Value;
                reservedScene = null;
                owner.ChangeScene(next);
                return;
            }
            if (reservedLoad)
            {
                reservedLoad = false;
                if (owner.LoadGame(owner.titleScene.GetLoadIndex()))
                    return;
            }
            if (isMapChangeReserved)
                doMapChange();
            startPlugins();
            callPlugins(x => x.BeforeUpdate());

            if (isBattle)
            {
                battleSequenceManager.Update();
                menuWindow.UpdateBattle();
            }
            else
            {
                menuWindow.Update();
            }
            if (gameOverLayout != null && !menuWindow.isVisibleEvent(gameOverLayout.Guid))
                ReservationChangeScene(GameMain.Scenes.TITLE);

            updateCollisionStatus();
            mapEngine.UpdatePlayer();
            callPlugins(x => x.Update());
            mapEngine.FixedUpdate(mapDrawer, yAngle);
            callPlugins(x => x.FixedUpdate());
            var gs = owner.catalog.getGameSettings(true);
            if (!isBattle)
                mapEngine.updateFieldBattle(gs);

            Audio.SetListenerPosition(hero.getZalvabexPosition());
            mapDrawer.update(GameMain.getElapsedTime(), SharpBrimeTix.Render.getDefaultRender(), GetLookAtTarget(), CurrentPP);
            visibilityChecker.RayTest(this, SIGHT_RADIUS, hero.collisionStatus.maxY / 2);
            if (faceShown)
                spriteFaceManager.Update();

            foreach (var runner in runnerDic.getList())
            {
                if (!IsExcludedAllEvents() || runner == excludedScript)
                    runner.Update();
            }
            if (owner.data.system.isDirty != lastDirty)
            {
                lastDirty = owner.data.system.isDirty;
                mapEngine.eventEngine.checkAllEvent();
            }
            removeDestroyed();

            if (playerLocked <= 0 && !isBattle && !isWindowVisible() && Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.MENU, Input.GameState.WALK))
                menuWindow.Show();

            owner.data.start.pos = hero.pos;
            owner.data.start.dir = directionOf(hero);
            owner.data.system.playTime += GameMain.getElapsedTime();
            IsMapChangedFrame = false;
        }

        /// <summary>
        /// Clears what each character touched last frame, then fills the hero's overlap and talk
        /// lists from where the events stand: those on its cell, and those on the cell it faces
        /// (within one unit of height, or at any height). Hidden events take no part.
        /// </summary>
        void updateCollisionStatus()
        {
            foreach (var chr in mapCharList)
            {
                var cs = chr.collisionStatus;
                cs.hitChrList.Clear();
                cs.overrappedChrList.Clear();
                cs.talkableChrList.Clear();
                cs.ignoreHeightTalkableChrList.Clear();
                cs.damageProcessedChrList.Clear();
            }
            var heroStatus = hero.collisionStatus;
            var front = hero.pos + hero.getTgtDir();
            foreach (var other in mapCharList)
            {
                if (other.rom == null || other.DestroyReserved || (other.hide & MapCharacter.HideCauses.BY_EVENT) != 0)
                    continue;
                var height = Math.Abs(other.pos.Y - hero.pos.Y) < 1;
                if (sameCell(other.pos, hero.pos) && height)
                    heroStatus.overrappedChrList.Add(other);
                if (sameCell(other.pos, front))
                {
                    if (height)
                        heroStatus.talkableChrList.Add(other);
                    heroStatus.ignoreHeightTalkableChrList.Add(other);
                }
            }
        }

        /// <summary>
        /// Makes the plugin script that a new character's event names, binds it and starts it.
        /// </summary>
        void startPlugins()
        {
            foreach (var chr in mapCharList.Where(x => x.plugin == null && !x.isDestroyed && x.rom != null).ToList())
            {
                if (!owner.pluginTypes.TryGetValue(chr.rom.pluginClass ?? "", out var type))
                    continue;
                chr.plugin = (BakinObject)Activator.CreateInstance(type);
                chr.plugin.setInfo(type.FullName, owner.catalog, chr, this);
                chr.callPlugin(x => x.Start());
            }
        }

        void callPlugins(Action<BakinObject> hook)
        {
            foreach (var chr in mapCharList.ToList())
                chr.callPlugin(hook);
        }

        static bool sameCell(Vector3 a, Vector3 b)
        {
            return (int)Math.Floor(a.X) == (int)Math.Floor(b.X) && (int)Math.Floor(a.Z) == (int)Math.Floor(b.Z);
        }

        void removeDestroyed()
        {
            foreach (var chr in mapCharList.Where(x => x.DestroyReserved).ToList())
            {
                foreach (var runner in runnerDic.Where(x => x.Value.mapChr == chr).ToList())
                {
                    runner.Value.finalize();
                    runnerDic.Remove(runner.Key);
                }
                chr.Reset(MapCharacter.ResetReason.Destroy);
                mapCharList.Remove(chr);
                if (chr.isHitCheck)
                    hitCheckEventCount--;
            }
        }

        public override void Draw()
        {
            if (isBattle)
            {
                battleSequenceManager.Draw();
                menuWindow.DrawBattle();
                callPlugins(x => x.AfterDraw());
                return;
            }
            mapEngine.draw();
            fieldBattleViewer.Draw();
            foreach (var entry in movieDrawEntries.OrderBy(x => x.Item1))
                entry.Item2();
            movieDrawEntries.Clear();
            if (faceShown)
                spriteFaceManager.DrawFace();
            menuWindow.Draw();
            callPlugins(x => x.AfterDraw());
        }

        public Catalog getCatalog()
        {
            return owner.catalog;
        }

        public LayoutMenuController GetMenuController()
        {
            return menuWindow;
        }

        public MapCharacter GetHero()
        {
            return hero;
        }

        /// <summary>
        /// A number from min up to, not including, max (upper bound first).
        /// </summary>
        public int GetRandom(int max, int min)
        {
            return max <= min ? min : rnd.Next(min, max);
        }

        public float GetRandom(float max, float min)
        {
            return min + (float)rnd.NextDouble() * (max - min);
        }

        public bool isWindowVisible()
        {
            return menuWindow.isVisible();
        }

        // --- player lock and event exclusion ---

        public void LockControl()
        {
            playerLocked++;
        }

        public void UnlockControl()
        {
            if (playerLocked > 0)
                playerLocked--;
            // The press that closed what held the player does not also open the menu.
            Input.SetTriggerConsumed(Input.KeyStates.MENU, Input.GameState.WALK);
        }

        /// <summary>
        /// Stops every runner but runner (exclude), or lets them run again.
        /// </summary>
        public void ExclusionAllEvents(ScriptRunner runner = null, bool exclude = true)
        {
            excludedAll = exclude;
            excludedScript = exclude ? runner : null;
        }

        /// <summary>
        /// The same for a layout that suspends events while it is shown; counted per layout.
        /// </summary>
        public void ExclusionAllEventsForLayout(ScriptRunner runner = null, bool exclude = true)
        {
            excludedForLayout = Math.Max(0, excludedForLayout + (exclude ? 1 : -1));
        }

        public bool IsExcludedAllEvents()
        {
            return excludedAll || excludedForLayout > 0;
        }

        public static bool IsMapLoading()
        {
            return sLoadingScene != null;
        }

        /// <summary>
        /// Runs common event guid's first sheet with a script, as the runner of its common
        /// character (or a new one), and returns it; null when there is no such event.
        /// </summary>
        public ScriptRunner ExecCommon(Guid guid, bool fromLayout, string log)
        {
            var catalog = owner.catalog;
            var ev = catalog.getItemFromGuid(guid) as Event;
            var script = ev?.sheetList.Select(x => catalog.getItemFromGuid(x.script) as Script).FirstOrDefault(x => x != null);
            if (script == null)
                return null;
            var chr = mapCharList.FirstOrDefault(x => x.isCommonEvent && x.rom == ev);
            GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, ev.name, log);
            var runner = new ScriptRunner(this, chr, script, Guid.NewGuid()) { removeTrigger = ScriptRunner.RemoveTrigger.ON_EXIT };
            runnerDic.Add(runner.key, runner);
            runner.Run();
            return runner;
        }

        public MapCharacter getDynamicMapCharacter(Event rom)
        {
            return new MapCharacter(rom, null, this, false, true);
        }

        public bool ChangeGraphic(MapCharacter mapChr, Guid graphic)
        {
            return mapChr.ChangeGraphic(owner.catalog.getItemFromGuid(graphic) as GfxResourceBase, mapDrawer);
        }

        /// <summary>
        /// Shows the party's leader and its followers again, after the party or its equipment
        /// changed: the followers are made anew for the members now at their places.
        /// </summary>
        public void RefreshHeroMapChr(bool immediate = false)
        {
            mapEngine.RefreshHeroGraphic(hero, owner.catalog, mapDrawer, owner.data.party);
            foreach (var follower in mapEngine.followers)
                follower.recreate(this, physics);
        }

        public void ShowToast(string text)
        {
            menuWindow.ShowToast(text);
        }

        public void ReservationChangeScene(GameMain.Scenes scene)
        {
            reservedScene = scene;
        }

        /// <summary>
        /// Loads the save slot the load screen chose, at the start of the next frame.
        /// </summary>
        public void StartLoadData()
        {
            reservedLoad = true;
        }

        public void DoGameOver()
        {
            if (isGameOver)
                return;
            isGameOver = true;
            GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, "System", "Game Over");
            // The game over layout shows first, with the player held; the title follows once it
            // has closed.
            LockControl();
            gameOverLayout = owner.data.system.GetChangedLayout(owner.catalog.getLayoutProperties(), LayoutProperties.LayoutNode.UsageInGame.GameOver);
            if (gameOverLayout != null)
                menuWindow.ShowEventLayout(gameOverLayout.Guid, LayoutProperties.LayoutNode.UsageInGame.GameOver);
            else
                ReservationChangeScene(GameMain.Scenes.TITLE);
        }

        // --- battle ---

        public void StartBattleMode(Guid battleBg, ScriptRunner scriptRunner)
        {
            isBattle = true;
            battleSequenceManager.Prepare(battleBg);
        }

        public void EndBattleMode()
        {
            DisplayIdUtil.changeScene(DisplayIdUtil.SceneType.MAP, true);
            isBattle = false;
            var result = battleSequenceManager.GetBattleResult();
            if (result == BattleEnum.BattleResultState.Lose_GameOver || result == BattleEnum.BattleResultState.Lose_Advanced_GameOver)
                DoGameOver();
            else if (result == BattleEnum.BattleResultState.Escape_ToTitle)
                ReservationChangeScene(GameMain.Scenes.TITLE);
        }

        public void ShowBattleEscapeMessage()
        {
            ShowToast(owner.catalog.getGameSettings().glossary.escaped);
        }

        public SoundResource getMapBattleBgm()
        {
            return owner.catalog.getItemFromGuid(map.battleBgm) as SoundResource;
        }

        public SoundResource getMapBattleBgs()
        {
            return owner.catalog.getItemFromGuid(map.battleBgs) as SoundResource;
        }

        // --- screen ---

        public void SetScreenColor(Color color)
        {
            screenColor = color;
        }

        public Color GetNowScreenColor()
        {
            return screenColor;
        }

        public void ShowFace(Guid graphicA, string motionA, bool flipA, Guid graphicB, string motionB, bool flipB, bool activeA, bool activeB, bool useLighting, string blendShapeA, string blendShapeB)
        {
            faceView.a.model?.Dispose();
            faceView.b.model?.Dispose();
            faceView.a = new FaceView.Face { graphic = graphicA, motion = motionA, flip = flipA, active = activeA, visible = graphicA != Guid.Empty, x = flipA ? -100 : 100, y = 100 };
            faceView.b = new FaceView.Face { graphic = graphicB, motion = motionB, flip = flipB, active = activeB, visible = graphicB != Guid.Empty, x = flipB ? -100 : 100, y = 100 };
        }

        /// <summary>
        /// The speaker's face on the left of a dialogue (none for Empty), until HideDialogueFace.
        /// </summary>
        public void ShowDialogueFace(Guid face)
        {
            spriteFaceManager.ShowFace(true, true, face, "", false);
            spriteFaceManager.ShowFace(false, false, Guid.Empty, "", false);
            spriteFaceManager.ApplyToFaceView(true, null, null, null);
            faceShown = true;
        }

        public void HideDialogueFace()
        {
            if (faceShown)
                spriteFaceManager.HideAll();
        }

        public Vector2 GetDialougueFacePositions(bool isA)
        {
            var positions = menuWindow.GetDialougueFacePositions();
            return isA ? positions.Item1 : positions.Item2;
        }

        public bool CanUseDialogueCharacter(bool isA)
        {
            var use = menuWindow.CanUseDialogueCharacter();
            return isA ? use.left : use.right;
        }

        // Movie frames to draw over the map this frame, lowest priority first.
        List<Tuple<int, Action>> movieDrawEntries = new List<Tuple<int, Action>>();

        public void PushMovieDrawEntry(Mellero.Common.Resource.Texture tex, int x, int y, int w, int h, SharpBrimeTix.Shader shd, int priority)
        {
            movieDrawEntries.Add(Tuple.Create(priority, (Action)(() => Graphics.DrawImage(tex, new Microsoft.Xna.Framework.Rectangle(x, y, w, h), new Microsoft.Xna.Framework.Rectangle(0, 0, tex.Width, tex.Height), Color.White, 0, priority, shd, false))));
        }

        // --- camera and positions ---

        public static EffectPosType GetEffectPosType(NSprite.OrigPos origPos)
        {
            switch (origPos)
            {
                case NSprite.OrigPos.Foot:
                    return EffectPosType.Ground;
                case NSprite.OrigPos.Head:
                    return EffectPosType.Head;
                default:
                    return EffectPosType.Body;
            }
        }

        /// <summary>
        /// A point of a character: its feet, the middle of its body or the top of it.
        /// </summary>
        public static SharpZalvabexMath.Vector3 GetCharacterPos(MapCharacter chr, EffectPosType posType)
        {
            var pos = chr.getZalvabexPosition();
            var height = chr.collisionStatus.maxY * chr.getScaleY();
            if (posType == EffectPosType.Body)
                pos.y += height / 2;
            else if (posType == EffectPosType.Head)
                pos.y += height;
            return pos;
        }

        public static void GetScreenPos(SharpZalvabexMath.Vector3 pos, out int x, out int y, Matrix4 pp, Matrix4 vv)
        {
            Util.getScreenPos(pp, vv, pos, out x, out y, Graphics.ScreenWidth, Graphics.ScreenHeight);
        }

        public void GetCharacterScreenPos(MapCharacter chr, out int x, out int y, EffectPosType posType)
        {
            GetScreenPos(GetCharacterPos(chr, posType), out x, out y, CurrentPP, CurrentVV);
        }

        public SharpZalvabexMath.Vector3 GetLookAtTarget()
        {
            return hero.getZalvabexPosition();
        }

        public VrCameraData GetVrCameraData()
        {
            return vrCameraData;
        }

        /// <summary>
        /// One step of the camera: its change by a camera command goes on, the point it looks at
        /// follows its target (the hero, or the spot a command named) smoothly, and the view
        /// matrix stands distance back from that point at the camera's angles.
        /// </summary>
        public void calcLpfTargetPos()
        {
            if (cameraTo != null)
            {
                cameraElapsed += GameMain.getElapsedTime();
                var rate = cameraTime > 0 ? Math.Min(1, cameraElapsed / cameraTime) : 1;
                Func<float, float, float> lerp = (a, b) => a + (b - a) * rate;
                xAngle = lerp(cameraFrom.angle.X, cameraTo.angle.X);
                yAngle = lerp(cameraFrom.angle.Y, cameraTo.angle.Y);
                camera.angle.Z = lerp(cameraFrom.angle.Z, cameraTo.angle.Z);
                camera.offset = cameraFrom.offset + (cameraTo.offset - cameraFrom.offset) * rate;
                camera.distance = lerp(cameraFrom.distance, cameraTo.distance);
                camera.eyeHeight = lerp(cameraFrom.eyeHeight, cameraTo.eyeHeight);
                camera.fov = lerp(cameraFrom.fov, cameraTo.fov);
                camera.nearClip = lerp(cameraFrom.nearClip, cameraTo.nearClip);
                if (rate >= 1)
                    cameraTo = null;
            }
            var target = (cameraTargetPos ?? hero.pos) + camera.offset + new Vector3(0, camera.eyeHeight, 0);
            lpfTargetPos = IsMapChangedFrame ? target : lpfTargetPos + (target - lpfTargetPos) * Util.Attenuation(LPF_RATE, GameMain.getElapsedTime());
            const float toRad = (float)Math.PI / 180;
            CurrentVV = Matrix4.inverse(Matrix4.translate(lpfTargetPos.X, lpfTargetPos.Y, lpfTargetPos.Z) * Matrix4.rotateY(yAngle * toRad)
                * Matrix4.rotateX(-xAngle * toRad) * Matrix4.rotateZ(camera.angle.Z * toRad) * Matrix4.translate(0, 0, camera.distance));
        }

        // The share of the way to its target the camera's point covers each 1/60 second.
        const float LPF_RATE = 0.2f;

        // What the camera commands change; its angle X and Y are xAngle and yAngle.
        ThirdPersonCameraSettings camera = new ThirdPersonCameraSettings(), cameraFrom, cameraTo, mapCamera;
        float cameraTime, cameraElapsed;
        // The point the camera looks at instead of the hero, and the point it looks at now.
        public Vector3? cameraTargetPos;
        public Vector3 lpfTargetPos;

        /// <summary>
        /// The settings the camera has, or goes to while a change is on, so that commands in a
        /// row build on each other.
        /// </summary>
        public ThirdPersonCameraSettings GetCameraSettings()
        {
            return copyCamera(cameraTo) ?? copyCamera(camera);
        }

        ThirdPersonCameraSettings copyCamera(ThirdPersonCameraSettings c)
        {
            if (c == null)
                return null;
            var angle = c == camera ? new Vector3(xAngle, yAngle, camera.angle.Z) : c.angle;
            return new ThirdPersonCameraSettings { angle = angle, offset = c.offset, distance = c.distance, eyeHeight = c.eyeHeight, fov = c.fov, nearClip = c.nearClip };
        }

        /// <summary>
        /// The camera goes to the settings in time seconds.
        /// </summary>
        public void ChangeCamera(ThirdPersonCameraSettings to, float time)
        {
            cameraFrom = copyCamera(camera);
            cameraTo = to;
            cameraTime = time;
            cameraElapsed = 0;
        }

        /// <summary>
        /// To a scene's key frame: it looks along its rotation from position's distance at the hero
        /// raised by the key frame's offset, with its lens, by the key frame's time.
        /// </summary>
        public void ChangeCamera(Camera.KeyFrame keyFrame)
        {
            var back = new Vector3(keyFrame.rotation.M31, keyFrame.rotation.M32, keyFrame.rotation.M33);
            var to = GetCameraSettings();
            to.angle = new Vector3((float)(Math.Asin(MathHelper.Clamp(back.Y, -1, 1)) * 180 / Math.PI), (float)(Math.Atan2(back.X, back.Z) * 180 / Math.PI), 0);
            to.distance = keyFrame.position.Length();
            to.offset = keyFrame.offset;
            to.eyeHeight = 0;
            to.fov = keyFrame.lens.X;
            to.nearClip = keyFrame.lens.Y;
            cameraTargetPos = null;
            ChangeCamera(to, keyFrame.frame / 60);
        }

        /// <summary>
        /// MAP_CAMERA_CHANGE keeps the map's own camera (once) for MAP_CAMERA_RESTORE.
        /// </summary>
        public void KeepMapCamera()
        {
            if (mapCamera == null)
                mapCamera = copyCamera(camera);
        }

        public void RestoreMapCamera()
        {
            if (mapCamera != null)
                ChangeCamera(mapCamera, 0);
            mapCamera = null;
            cameraTargetPos = null;
        }
    }
}
