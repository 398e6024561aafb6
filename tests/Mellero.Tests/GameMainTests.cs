using System;
using System.Collections.Generic;
using System.IO;
using Mellero.Common;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class GameMainTests
    {
        // The repo's sample game, with an empty save folder of its own.
        internal static Catalog SampleCatalog()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "sample", "catalog.json")))
                dir = dir.Parent;
            var catalog = new Catalog(true);
            using (var stream = File.OpenRead(Path.Combine(dir.FullName, "sample", "catalog.json")))
                catalog.load(stream, Catalog.OVERWRITE_RULES.OVERWRITE);
            GameDataManager.sSaveDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            return catalog;
        }

        static GameMain StartTitle()
        {
            var game = new GameMain(SampleCatalog());
            game.Step();
            return game;
        }

        // Presses key for one frame, then lets one more frame pass.
        static void Press(GameMain game, KeyCode key)
        {
            Controller.pushKey((int)key);
            game.Step();
            game.Step();
        }

        static void StepWhileTitle(GameMain game)
        {
            for (int i = 0; i < 60 && game.nowScene == GameMain.Scenes.TITLE; i++)
                game.Step();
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
            var keys = new Queue<KeyCode>(new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z });
            var shown = new List<string>();
            int frames = 0;
            game.Run(() =>
            {
                shown.AddRange(Graphics.TakeDrawnText());
                if (++frames % 2 == 0 && keys.Count > 0)
                    Controller.pushKey((int)keys.Dequeue());
                else if (frames > 120)
                    game.Exit();
            });
            Assert.Contains("Quit the game?", shown);
            Assert.InRange(frames, 1, 120);
        }

        [Fact]
        public void LoadOnTheTitleStartsTheSavedGame()
        {
            var game = new GameMain(SampleCatalog());
            game.StartNewGame();
            game.data.system.SetVariable("steps", 7);
            game.DoSave(1);
            game.ChangeScene(GameMain.Scenes.TITLE);
            game.StartNewGame();
            game.ChangeScene(GameMain.Scenes.TITLE);

            game.titleScene.SetLoadIndex(1);
            StepWhileTitle(game);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.Equal(7, game.data.system.GetVariable("steps"));
        }

        [Fact]
        public void FormatPutsVariableValuesInText()
        {
            var game = new GameMain(SampleCatalog());
            game.data.system.SetVariable("gold", 12);
            Assert.Equal("You have 12 G", game.replaceForFormat(@"You have \v[gold] G"));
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

        [Fact]
        public void NanoSecondsAreAThousandMicroSeconds()
        {
            Assert.Equal(1e9, new StopWatch().Tick2NanoSecond(System.Diagnostics.Stopwatch.Frequency), 3);
        }
    }
}
