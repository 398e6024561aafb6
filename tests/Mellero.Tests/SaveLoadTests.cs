/*
 * Plays the sample's save and load paths through the menu, map events and the title screen.
 * Results are checked by the party's money and by reading slots back through GameDataManager.Load.
 * savedGame leaves slot 0 holding 70 G while the running game is a new one with 100 G, so 70 means
 * a load happened and 100 means it did not. villagerRuns replaces the villager's talk commands in
 * the catalog before NewGame builds the game, so a Z press from the start runs them.
 */
using System;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;
using static Mellero.Common.Rom.LayoutProperties.LayoutNode;
using static Mellero.Tests.GameMainTests;

namespace Mellero.Tests
{
    public class SaveLoadTests
    {
        // The sample, new, on the Village map, with slot 0 saved holding 70 G.
        static GameMain savedGame()
        {
            var game = new GameMain(SampleCatalog());
            game.StartNewGame();
            // A new game holds 100 G, so subtracting 30 saves 70 in slot 0.
            game.data.party.SubtractMoney(30);
            game.DoSave(0);
            // Starting over puts the party back at 100 G. The cleared text leaves each test only
            // what it draws itself.
            game.StartNewGame();
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        // The hero walks from the start up into the corridor cell (1, 1) and turns to dir.
        static void toCorridor(GameMain game, KeyCode dir)
        {
            Press(game, KeyCode.UpArrow, 8);
            Press(game, dir);
            // The checks confirm the eight Up presses ended in cell (1, 1) before the turn is
            // relied on.
            Assert.Equal(1, (int)game.mapScene.hero.pos.X);
            Assert.Equal(1, (int)game.mapScene.hero.pos.Z);
        }

        // The villager's talk sheet runs these commands instead of its own.
        static GameMain villagerRuns(Catalog catalog, params Script.Command[] commands)
        {
            var script = (Script)catalog.getItemFromName("Villager", typeof(Script));
            // Clearing first makes the given commands the whole talk script.
            script.commands.Clear();
            script.commands.AddRange(commands);
            return NewGame(catalog);
        }

        static Guid layoutNamed(Catalog catalog, string name)
        {
            foreach (var node in catalog.getLayoutProperties().AllLayoutNodes)
                if (node.Name == name)
                    return node.Guid;
            // Guid.Empty when no layout node has that name.
            return Guid.Empty;
        }

        [Fact]
        public void ContinueLoadsAtTheChoiceAndTheNextKeyReachesTheMap()
        {
            var game = savedGame();
            game.ChangeScene(GameMain.Scenes.TITLE);
            game.Step();
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            // Down moves to the second title entry and two Z presses follow. The map scene with 70
            // G shows slot 0 was loaded.
            Press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.Equal(70, game.data.party.GetMoney());
            // The next key after loading opens the menu, so input reaches the map.
            Press(game, KeyCode.X);
            Assert.True(game.mapScene.menuWindow.isVisibleMainMenu());
        }

        [Fact]
        public void AnOccupiedSlotAsksAndNoKeepsTheOldSave()
        {
            var game = savedGame();
            Press(game, KeyCode.X);
            Press(game, KeyCode.DownArrow, 10);
            Press(game, KeyCode.Z);
            // X, ten Downs and Z open the save screen. Z on slot 0, which holds a save, asks
            // before overwriting.
            Press(game, KeyCode.Z);
            Assert.Contains("Overwrite this save?", Graphics.TakeDrawnText());
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            // Down then Z answers No, and slot 0 still holds 70.
            Assert.Equal(70, GameDataManager.Load(game.catalog, 0).party.GetMoney());
            Press(game, KeyCode.Z);
            Press(game, KeyCode.Z);
            // Asking again and taking the default answer writes the current 100 G.
            Assert.Equal(100, GameDataManager.Load(game.catalog, 0).party.GetMoney());
        }

        [Fact]
        public void TheSavePointsScreenSavesInAnEmptySlot()
        {
            var game = savedGame();
            toCorridor(game, KeyCode.LeftArrow);
            Press(game, KeyCode.Z);
            Assert.Contains("Save which slot?", Graphics.TakeDrawnText());
            // Turning left in the corridor faces the save point. Down moves from slot 0 to the
            // empty slot 1.
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            Assert.Equal(100, GameDataManager.Load(game.catalog, 1).party.GetMoney());
            Press(game, KeyCode.X);
            // After X closes the screen, playerLocked is back at 0, so the hero can move again.
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void TheLoadPointLoadsTheChosenSlot()
        {
            var game = savedGame();
            toCorridor(game, KeyCode.RightArrow);
            Press(game, KeyCode.Z);
            // Turning right faces the load point, and two Z presses load slot 0: 70 G, with the
            // hero unlocked.
            Press(game, KeyCode.Z);
            Assert.Equal(70, game.data.party.GetMoney());
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void ReturnToTitleThenNewGameStartsFresh()
        {
            var game = savedGame();
            // The data object is kept to prove New Game builds a new one, and the added 50 G must
            // not carry over.
            var started = game.data;
            game.data.party.AddMoney(50);
            Press(game, KeyCode.X);
            // Eleven Downs reach the return-to-title entry.
            Press(game, KeyCode.DownArrow, 11);
            Press(game, KeyCode.Z);
            Assert.Contains("Return to the title?", Graphics.TakeDrawnText());
            Press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.TITLE, game.nowScene);
            Press(game, KeyCode.Z);
            // On the title, two Z presses start a new game on the map with a fresh 100 G.
            Press(game, KeyCode.Z);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.NotSame(started, game.data);
            Assert.Equal(100, game.data.party.GetMoney());
        }

        [Fact]
        public void QuitInTheMenuAsksThenEndsTheGame()
        {
            var game = savedGame();
            var (shown, frames) = RunKeys(game, KeyCode.X, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Z, KeyCode.Z);
            Assert.Contains("Quit the game?", shown);
            // The quit is expected within 1 to 120 frames after the keys.
            Assert.InRange(frames, 1, 120);
        }

        [Fact]
        public void AChangedLayoutIsTheSaveScreenAnEventOpens()
        {
            var catalog = SampleCatalog();
            var direct = layoutNamed(catalog, "Save direct");
            var game = villagerRuns(catalog,
                Command(Script.Command.FuncType.CHANGE_LAYOUT, 0, new Script.IntAttr((int)UsageInGame.ItemMenu), new Script.GuidAttr(direct)),
                Command(Script.Command.FuncType.SAVE, 0));
            Press(game, KeyCode.Z);
            Assert.Contains("Save which slot?", Graphics.TakeDrawnText());
            // The swap is kept in the system data under ItemMenu.
            Assert.Equal(direct, game.data.system.changedLayouts[UsageInGame.ItemMenu]);
            Press(game, KeyCode.X);
            Assert.False(game.mapScene.menuWindow.isVisibleSave());
            // X closes the save screen and the hero is unlocked again.
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void AnEventOpensTheItemMenu()
        {
            var game = villagerRuns(SampleCatalog(), Command(Script.Command.FuncType.ITEM_MENU, 0));
            Press(game, KeyCode.Z);
            // The item menu opened by the event lists the party's items, two Potions among them.
            Assert.Contains("Potion x2", Graphics.TakeDrawnText());
            Press(game, KeyCode.X);
            Assert.False(game.mapScene.menuWindow.isVisibleItemMenu());
            Assert.Equal(0, game.mapScene.playerLocked);
        }
    }
}
