using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;
using static Mellero.Common.Rom.LayoutProperties.LayoutNode;

namespace Mellero.Tests
{
    public class SaveLoadTests
    {
        static void press(GameMain game, KeyCode key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Controller.pushKey((int)key);
                game.Step();
                game.Step();
            }
        }

        // The sample, new, on the Village map, with slot 0 saved holding 70 G.
        static GameMain savedGame()
        {
            var game = new GameMain(GameMainTests.SampleCatalog());
            game.StartNewGame();
            game.data.party.SubtractMoney(30);
            game.DoSave(0);
            game.StartNewGame();
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        // The hero walks from the start up into the corridor cell (1, 1) and turns to dir.
        static void toCorridor(GameMain game, KeyCode dir)
        {
            press(game, KeyCode.UpArrow, 8);
            press(game, dir);
            Assert.Equal(1, (int)game.mapScene.hero.pos.X);
            Assert.Equal(1, (int)game.mapScene.hero.pos.Z);
        }

        // The villager's talk sheet runs these commands instead of its own.
        static GameMain villagerRuns(Catalog catalog, params Script.Command[] commands)
        {
            var script = (Script)catalog.getItemFromName("Villager", typeof(Script));
            script.commands.Clear();
            script.commands.AddRange(commands);
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();
            return game;
        }

        static Script.Command command(Script.Command.FuncType type, params Script.Attr[] attrs)
        {
            var command = new Script.Command { type = type };
            command.attrList.AddRange(attrs);
            return command;
        }

        static Guid layoutNamed(Catalog catalog, string name)
        {
            foreach (var node in catalog.getLayoutProperties().AllLayoutNodes)
                if (node.Name == name)
                    return node.Guid;
            return Guid.Empty;
        }

        [Fact]
        public void ContinueLoadsAtTheChoiceAndTheNextKeyReachesTheMap()
        {
            var game = savedGame();
            game.ChangeScene(GameMain.Scenes.TITLE);
            game.Step();
            press(game, KeyCode.DownArrow);
            press(game, KeyCode.Z);
            press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.Equal(70, game.data.party.GetMoney());
            press(game, KeyCode.X);
            Assert.True(game.mapScene.menuWindow.isVisibleMainMenu());
        }

        [Fact]
        public void AnOccupiedSlotAsksAndNoKeepsTheOldSave()
        {
            var game = savedGame();
            press(game, KeyCode.X);
            press(game, KeyCode.DownArrow, 10);
            press(game, KeyCode.Z);
            press(game, KeyCode.Z);
            Assert.Contains("Overwrite this save?", Graphics.TakeDrawnText());
            press(game, KeyCode.DownArrow);
            press(game, KeyCode.Z);
            Assert.Equal(70, GameDataManager.Load(game.catalog, 0).party.GetMoney());
            press(game, KeyCode.Z);
            press(game, KeyCode.Z);
            Assert.Equal(100, GameDataManager.Load(game.catalog, 0).party.GetMoney());
        }

        [Fact]
        public void TheSavePointsScreenSavesInAnEmptySlot()
        {
            var game = savedGame();
            toCorridor(game, KeyCode.LeftArrow);
            press(game, KeyCode.Z);
            Assert.Contains("Save which slot?", Graphics.TakeDrawnText());
            press(game, KeyCode.DownArrow);
            press(game, KeyCode.Z);
            Assert.Equal(100, GameDataManager.Load(game.catalog, 1).party.GetMoney());
            press(game, KeyCode.X);
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void TheLoadPointLoadsTheChosenSlot()
        {
            var game = savedGame();
            toCorridor(game, KeyCode.RightArrow);
            press(game, KeyCode.Z);
            press(game, KeyCode.Z);
            Assert.Equal(70, game.data.party.GetMoney());
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void ReturnToTitleThenNewGameStartsFresh()
        {
            var game = savedGame();
            var started = game.data;
            game.data.party.AddMoney(50);
            press(game, KeyCode.X);
            press(game, KeyCode.DownArrow, 11);
            press(game, KeyCode.Z);
            Assert.Contains("Return to the title?", Graphics.TakeDrawnText());
            press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.TITLE, game.nowScene);
            press(game, KeyCode.Z);
            press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.NotSame(started, game.data);
            Assert.Equal(100, game.data.party.GetMoney());
        }

        [Fact]
        public void QuitInTheMenuAsksThenEndsTheGame()
        {
            var game = savedGame();
            var keys = new Queue<KeyCode>(new[] { KeyCode.X, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Z, KeyCode.Z });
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
        public void AChangedLayoutIsTheSaveScreenAnEventOpens()
        {
            var catalog = GameMainTests.SampleCatalog();
            var direct = layoutNamed(catalog, "Save direct");
            var game = villagerRuns(catalog,
                command(Script.Command.FuncType.CHANGE_LAYOUT, new Script.IntAttr((int)UsageInGame.ItemMenu), new Script.GuidAttr(direct)),
                command(Script.Command.FuncType.SAVE));
            press(game, KeyCode.Z);
            Assert.Contains("Save which slot?", Graphics.TakeDrawnText());
            Assert.Equal(direct, game.data.system.changedLayouts[UsageInGame.ItemMenu]);
            press(game, KeyCode.X);
            Assert.False(game.mapScene.menuWindow.isVisibleSave());
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void AnEventOpensTheItemMenu()
        {
            var game = villagerRuns(GameMainTests.SampleCatalog(), command(Script.Command.FuncType.ITEM_MENU));
            press(game, KeyCode.Z);
            Assert.Contains("Potion x2", Graphics.TakeDrawnText());
            press(game, KeyCode.X);
            Assert.False(game.mapScene.menuWindow.isVisibleItemMenu());
            Assert.Equal(0, game.mapScene.playerLocked);
        }
    }
}
