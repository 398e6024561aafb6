using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using LogType = Mellero.Engine.DebugDialog.LogEntry.LogType;

namespace Mellero.Engine
{
    /// <summary>
    /// The program: holds the catalog and the play's data, owns the title and map scenes and runs
    /// the current one in a fixed step of 60 frames a second (Input, scene update, scene draw)
    /// until Exit. Step runs one frame, so a frame can also be driven from outside.
    /// </summary>
    public class GameMain
    {
        public enum Scenes
        {
            TITLE,
            MAP,
        }

        /// <summary>
        /// The system sound effects' ids for Audio; -1 when the game settings name no sound.
        /// </summary>
        public class SystemSoundEffects
        {
            public int decide = -1, cancel = -1, select = -1, buy = -1, item = -1, skill = -1, save = -1, menuOpen = -1, menuClose = -1, jump = -1;
        }

        /// <summary>
        /// A render target that sprites can be drawn into instead of the screen: SetActiveSpriteBatch
        /// makes its sprite batch the one Graphics draws with.
        /// </summary>
        public class SpriteSurface : IDisposable
        {
            SharpBrimeTix.SpriteBatch spriteBatch = new SharpBrimeTix.SpriteBatch();
            SharpBrimeTix.Texture texture = new SharpBrimeTix.Texture();

            public SpriteSurface(SharpBrimeTix.GameView gameView, int width, int height)
            {
                texture.create(width, height);
            }

            public SharpBrimeTix.Texture GetTexture()
            {
                texture.addRef();
                return texture;
            }

            public void SetActiveSpriteBatch()
            {
                Graphics.replaceSpriteBatch(spriteBatch);
            }

            public void Release()
            {
                texture.removeRef();
            }

            public void Dispose()
            {
                spriteBatch = null;
                texture = null;
            }
        }

        public const float FRAME_SECONDS = 1.0f / 60;
        // The assembly that a game's script files build into: the AssemblyName of the project
        // SolutionUtil writes for them.
        const string PLUGIN_ASSEMBLY = "ScriptProject.dll";

        public static GameMain instance;
        public static uint sDefaultDisplayID = 0;
        public static bool sIsPlayEngine = true;
        public static float sGameSpeed = 1;
        static float sElapsedTime;

        public Catalog catalog;
        public GameDataManager data;
        public SystemSoundEffects se = new SystemSoundEffects();
        public SharpBrimeTix.GameView gameView = new SharpBrimeTix.GameView();
        public TitleScene titleScene;
        public MapScene mapScene;
        public Scenes nowScene;
        public bool IsTestPlayMode;
        public bool MessageSkip;
        public DebugSettings debugSettings = new DebugSettings();
        // The test play's debug window, which the player opens; Step pumps its messages.
        public DebugDialog debugDialog;
        PerformanceDrawer performanceDrawer;
        // The game's plugin script classes by full name.
        public Dictionary<string, Type> pluginTypes = new Dictionary<string, Type>();

        /// <summary>
        /// A battle without a battle field of its own is shown in 2D, over the map.
        /// </summary>
        public bool IsBattle2D => mapScene?.battleSequenceManager?.GetMapDrawer() == null;

        /// <summary>
        /// Whether the test play's debug window is open.
        /// </summary>
        public bool isDebugWindowVisible()
        {
            return debugDialog?.Visible == true;
        }

        SceneBase scene;
        LayoutDrawerFocusTracker focusTracker = new LayoutDrawerFocusTracker();
        volatile bool exit;

        public GameMain(Catalog catalog)
        {
            instance = this;
            this.catalog = catalog;
            Catalog.sInstance = catalog;
            // Menu contents cache lists read from Catalog.sInstance; a new catalog starts them over.
            GameContentCreatorSub.GameContentGetter.ClearCache();
            var gs = catalog.getGameSettings(true);
            new Graphics(gs.screenWidth, gs.screenHeight);
            data = new GameDataManager(catalog);
            InputCore.LoadSystemInputBindings(this);
            Input.Initialize(this, false);
            loadSystemSoundEffects(gs);
            loadPlugins();
            titleScene = new TitleScene();
            ChangeScene(Scenes.TITLE);
        }

        void loadSystemSoundEffects(GameSettings gs)
        {
            int load(Guid guid) => Audio.LoadSound(catalog.getItemFromGuid<SoundResource>(guid));
            se.decide = load(gs.systemSe.decide);
            se.cancel = load(gs.systemSe.cancel);
            se.select = load(gs.systemSe.select);
            se.buy = load(gs.systemSe.buy);
            se.item = load(gs.systemSe.item);
            se.skill = load(gs.systemSe.skill);
            se.save = load(gs.systemSe.save);
            se.menuOpen = load(gs.systemSe.menuOpen);
            se.menuClose = load(gs.systemSe.menuClose);
            se.jump = load(gs.systemSe.jump);
        }

        /// <summary>
        /// A game with script files (script/*.cs in the game folder, the current directory) has
        /// its plugin script classes in the assembly they build into, beside them.
        /// </summary>
        void loadPlugins()
        {
            var dir = Directory.GetCurrentDirectory();
            var scriptDir = Path.Combine(dir, "script");
            if (!Directory.Exists(scriptDir) || SharpScript.SolutionUtil.getScriptFileList(scriptDir).Count == 0)
                return;
            var path = Path.Combine(dir, PLUGIN_ASSEMBLY);
            if (!File.Exists(path))
            {
                PushLog(LogType.INFO, "System", "Script files are not built : " + path);
                return;
            }
            foreach (var type in Assembly.LoadFrom(path).GetTypes().Where(x => x.IsSubclassOf(typeof(BakinObject)) && !x.IsAbstract))
                pluginTypes[type.FullName] = type;
        }

        /// <summary>
        /// Ends the current scene and starts the title or a new map scene. The map scene starts
        /// from data, so set data first (a new game or a loaded one).
        /// </summary>
        public void ChangeScene(Scenes next)
        {
            scene?.finalize();
            mapScene = next == Scenes.MAP ? new MapScene() : null;
            scene = next == Scenes.MAP ? (SceneBase)mapScene : titleScene;
            nowScene = next;
            scene.owner = this;
            scene.initialize();
        }

        public void StartNewGame()
        {
            data = new GameDataManager(catalog);
            InputCore.LoadSystemInputBindings(this);
            Input.Initialize(this, false);
            ChangeScene(Scenes.MAP);
        }

        /// <summary>
        /// Starts the map scene from save slot index; false, with nothing changed, for an empty slot.
        /// </summary>
        public bool LoadGame(int index)
        {
            var loaded = GameDataManager.Load(catalog, index);
            if (loaded == null)
                return false;
            data = loaded;
            Input.Initialize(this, false);
            ChangeScene(Scenes.MAP);
            return true;
        }

        /// <summary>
        /// Runs frames every FRAME_SECONDS of real time until Exit; endOfFrame is called after each.
        /// </summary>
        public void Run(Action endOfFrame = null)
        {
            var clock = Stopwatch.StartNew();
            long frames = 0;
            while (!exit)
            {
                Step();
                endOfFrame?.Invoke();
                frames++;
                var wait = frames * FRAME_SECONDS * 1000 - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
            scene?.finalize();
        }

        /// <summary>
        /// One frame: input, the current scene's update and its drawing, timed for the performance
        /// overlay, which debugSettings draws; then the debug window's messages, on this thread.
        /// </summary>
        public void Step()
        {
            ProcessingTimer.ClearAll();
            ProcessingTimer.StartTotalTime("total");
            ProcessingTimer.StartUpdateTime(ProcessingTimer.UpdateCategoly.System.ToString());
            setElapsedTime(FRAME_SECONDS);
            Input.Update();
            Touch.GetInstance().Update();
            focusTracker.Update();
            var now = scene;
            ProcessingTimer.ReStartUpdateTime((mapScene == null ? ProcessingTimer.UpdateCategoly.Menu
                : mapScene.isBattle ? ProcessingTimer.UpdateCategoly.Battle : ProcessingTimer.UpdateCategoly.Event).ToString());
            now.Update();
            ProcessingTimer.ResetUpdateTime();
            if (scene == now)
                now.Draw();
            ProcessingTimer.ResetTotalTime();
            if (debugSettings.drawPerformance)
            {
                performanceDrawer = performanceDrawer ?? new PerformanceDrawer(Microsoft.Xna.Framework.Vector2.Zero);
                performanceDrawer.Update(FRAME_SECONDS);
                performanceDrawer.Draw();
            }
            if (isDebugWindowVisible())
                System.Windows.Forms.Application.DoEvents();
        }

        public void Exit()
        {
            exit = true;
        }

        public void DoSave(int index)
        {
            data.Save(index);
        }

        public LayoutDrawerFocusTracker GetLayoutDrawerFocusTracker()
        {
            return focusTracker;
        }

        public static float getElapsedTime()
        {
            return sElapsedTime;
        }

        /// <summary>
        /// The frame's elapsed seconds, scaled by the game speed unless ignoreGameSpeed.
        /// </summary>
        public static void setElapsedTime(float seconds, bool ignoreGameSpeed = false)
        {
            sElapsedTime = ignoreGameSpeed ? seconds : seconds * sGameSpeed;
        }

        /// <summary>
        /// A negative speed puts the normal speed (1) back.
        /// </summary>
        public static void setGameSpeed(float speed)
        {
            sGameSpeed = speed < 0 ? 1 : speed;
        }

        /// <summary>
        /// How many 60 FPS frames this frame's elapsed time is worth (1 at 60 FPS and speed 1).
        /// </summary>
        public static float getRelativeParam60FPS()
        {
            return sElapsedTime * 60;
        }

        public static bool isStandalone()
        {
            return sIsPlayEngine;
        }

        /// <summary>
        /// Writes a line to the debug log file, and to the debug window's log when it is open.
        /// </summary>
        public static void PushLog(LogType type, string sender, string message, bool isSystem = true)
        {
            Logger.Put(string.Format("[{0}] {1} : {2}", type, sender, message));
            if (instance?.isDebugWindowVisible() == true)
                instance.debugDialog.PushLog(new DebugDialog.LogEntry { type = type, sender = sender, message = message });
        }

        static readonly Regex sVariableTag = new Regex(@"\\[vV]\[(.*?)\]");

        /// <summary>
        /// Puts each \v[name] in text: the variable's value, the sender event's own variable
        /// first. Without skipRefCheck a name that no variable has is logged.
        /// </summary>
        public string replaceForFormat(string text, Guid sender = default(Guid), bool skipRefCheck = true)
        {
            if (text == null)
                return null;
            return sVariableTag.Replace(text, m =>
            {
                var name = m.Groups[1].Value;
                var variable = data.system.GetVariableReference(name, sender) ?? data.system.GetVariableReference(name, Guid.Empty);
                if (variable == null && !skipRefCheck)
                    PushLog(LogType.EVENT, sender.ToString(), "Undefined variable : " + name);
                return variable?.getString() ?? "0";
            });
        }
    }
}
