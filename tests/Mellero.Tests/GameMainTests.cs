using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Mellero.Tests
{
    // Its static helpers are the other tests' too.
    public class GameMainTests
    {
        // The folder of one of the repo's games (sample, sample_fieldbattle).
        internal static string GameFolder(string name = "sample")
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, name, "catalog.json")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, name);
        }

        // The repo's sample game (or the game in folder name), converted on load as the player does,
        // with an empty save folder of its own.
        internal static Catalog SampleCatalog(string name = "sample")
        {
            var catalog = new Catalog(true);
            using (var stream = File.OpenRead(Path.Combine(GameFolder(name), "catalog.json")))
                catalog.load(stream, Catalog.OVERWRITE_RULES.OVERWRITE);
            DataConverter.doConvert(catalog);
            GameDataManager.sSaveDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            return catalog;
        }

        // A new game of the catalog, one frame in, with the text drawn so far taken.
        internal static GameMain NewGame(Catalog catalog)
        {
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        // The sample, new, on the Village map: the hero at (1.5, 2.5) facing the villager (or
        // where change makes the game start).
        internal static GameMain SampleGame(Action<Catalog> change = null)
        {
            var catalog = SampleCatalog();
            change?.Invoke(catalog);
            return NewGame(catalog);
        }

        // The sample, new, in the House: the hero at (x, 1.5) turned up to the shopkeeper (x 0.5),
        // the sign (1.5) or the innkeeper (2.5).
        internal static GameMain InTheHouse(float x, Action<Catalog> change = null)
        {
            var game = SampleGame(c =>
            {
                var gs = c.getGameSettings();
                gs.startMap = c.getItemFromName("House", typeof(Map)).guId;
                gs.startPos = new Vector3(x, 0, 1.5f);
                change?.Invoke(c);
            });
            Press(game, KeyCode.UpArrow);
            return game;
        }

        static GameMain StartTitle()
        {
            var game = new GameMain(SampleCatalog());
            game.Step();
            return game;
        }

        // Presses each key for one frame, then lets one more frame pass.
        internal static void Press(GameMain game, params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Controller.pushKey((int)key);
                game.Step();
                game.Step();
            }
        }

        internal static void Press(GameMain game, KeyCode key, int times)
        {
            for (int i = 0; i < times; i++)
                Press(game, key);
        }

        internal static void StepWhileTitle(GameMain game)
        {
            for (int i = 0; i < 60 && game.nowScene == GameMain.Scenes.TITLE; i++)
                game.Step();
        }

        // Runs the game, pressing the keys every other frame, until it exits or 120 frames have
        // passed: the text it drew and the frames it ran.
        internal static (List<string>, int) RunKeys(GameMain game, params KeyCode[] keys)
        {
            var queue = new Queue<KeyCode>(keys);
            var shown = new List<string>();
            int frames = 0;
            game.Run(() =>
            {
                shown.AddRange(Graphics.TakeDrawnText());
                if (++frames % 2 == 0 && queue.Count > 0)
                    Controller.pushKey((int)queue.Dequeue());
                else if (frames > 120)
                    game.Exit();
            });
            return (shown, frames);
        }

        // From the Village's start, round the wall by the bottom row, clear of the chest and the
        // slime, and up to the wall's foot at (3, 3).
        internal static void RoundTheWall(GameMain game)
        {
            Press(game, KeyCode.LeftArrow, 10);
            Press(game, KeyCode.DownArrow, 20);
            Press(game, KeyCode.RightArrow, 30);
            Press(game, KeyCode.UpArrow, 10);
        }

        internal static MapCharacter Character(GameMain game, string name)
        {
            return game.mapScene.mapCharList.Single(x => x.rom?.name == name);
        }

        internal static Script.Command Command(Script.Command.FuncType type, int indent, params Script.Attr[] attrs)
        {
            var command = new Script.Command { type = type, indent = indent };
            command.attrList.AddRange(attrs);
            return command;
        }

        [Fact]
        public void NewGameOnTheTitleStartsTheMap()
        {
            var game = StartTitle();
            Assert.Contains("New Game", Graphics.TakeDrawnText());
            Controller.pushKey((int)KeyCode.Z);
            StepWhileTitle(game);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.Equal("Village", game.mapScene.map.name);
        }

        [Fact]
        public void ContinueOnTheTitleListsTheSlotsAndCancelGoesBack()
        {
            var game = StartTitle();
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            Assert.Contains("Slot 3 (empty)", Graphics.TakeDrawnText());
            Press(game, KeyCode.X);
            var text = Graphics.TakeDrawnText();
            Assert.DoesNotContain("Load which slot?", text);
            Assert.Contains("Continue", text);
            Assert.Equal(GameMain.Scenes.TITLE, game.nowScene);
        }

        [Fact]
        public void ExitOnTheTitleAsksThenEndsTheGame()
        {
            var game = StartTitle();
            var (shown, frames) = RunKeys(game, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z);
            Assert.Contains("Quit the game?", shown);
            Assert.InRange(frames, 1, 120);
        }

        [Fact]
        public void ItemTagsDropSharpAndFiltersKeepExcludeRules()
        {
            Assert.Equal(new List<string> { "fire", "ice" }, TagDataManager.ParseTag("#fire, #ice -#water", true, false));
            Assert.Equal(new List<string> { "#fire", "-#water" }, TagDataManager.ParseTag("#fire -#water", false, true));
        }

        [Fact]
        public void StatusDiffTextTakesItsSignFromTheResources()
        {
            Assert.Equal("+3", GameContentCreator.GetStatusDiffText(12, 15, out _));
        }
    }
}
