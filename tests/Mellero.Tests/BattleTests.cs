/*
 * Plays the sample games frame by frame, feeding keys through Controller.pushKey and the shared
 * Press helpers, and checks the map scene, party and drawn text. It covers random encounters while
 * walking in the field and the Bat being removed by a shot or on contact with its money paid once.
 * It also covers a party killed in the poison swamp, which is held on a Game Over layout until Z
 * is pressed or, without that layout, goes straight to the title.
 */
using System;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class BattleTests
    {
        // The field battle sample, converted as the player does, new, on its Meadow: the hero at
        // (1.5, 2.5) facing the Bat two cells to the right; the bottom two rows are a poison swamp.
        static GameMain fieldBattleGame(Action<Catalog> change = null)
        {
            var catalog = SampleCatalog("sample_fieldbattle");
            // change runs before NewGame, so catalog edits such as removed layouts are in place
            // when the game is built.
            change?.Invoke(catalog);
            return NewGame(catalog);
        }

        // Presses key times and counts the frames a battle starts in; after each, the next frame
        // is the map again, shown on the map's display.
        static int battlesWhileWalking(GameMain game, KeyCode key, int times)
        {
            int battles = 0;
            // Two frames per press: the key is pushed only on even frames, so every press is
            // followed by a frame without it. For times 30 that is 60 frames, plus one more for
            // each battle.
            for (int i = 0; i < times * 2; i++)
            {
                if (i % 2 == 0)
                    Controller.pushKey((int)key);
                game.Step();
                if (game.mapScene.isBattle)
                {
                    battles++;
                    Assert.Equal((uint)DisplayIdUtil.SceneType.BATTLE, game.gameView.displayID);
                    // This extra step is not counted in i, so a battle does not shorten the walk.
                    game.Step();
                    Assert.False(game.mapScene.isBattle);
                    Assert.Equal((uint)DisplayIdUtil.SceneType.MAP, game.gameView.displayID);
                }
            }
            return battles;
        }

        [Fact]
        public void WalkingInTheFieldStartsABattleEveryStepsTheDataGives()
        {
            var catalog = SampleCatalog();
            var setting = ((Map)catalog.getItemFromName("Field", typeof(Map))).mapBattleSetting;
            // Equal minimum and maximum fix the steps between battles at 2, so the counts below
            // are exact.
            setting.encountMinSteps = setting.encountMaxSteps = 2;
            var game = NewGame(catalog);
            // Round the wall, then up the column x = 4 to the door at (4, 0).
            RoundTheWall(game);
            Press(game, KeyCode.RightArrow, 10);
            Assert.Equal(0, battlesWhileWalking(game, KeyCode.UpArrow, 30));
            Assert.Equal("Field", game.mapScene.map.name);

            // 4.5 cells walked at one battle each 2 cells.
            Assert.Equal(2, battlesWhileWalking(game, KeyCode.DownArrow, 25) + battlesWhileWalking(game, KeyCode.LeftArrow, 20));
            Assert.Equal("Field", game.mapScene.map.name);
            Assert.Equal(0.5f, game.mapScene.hero.pos.X, 3);

            // setting is the catalog's own Map object, and the assertion relies on the running
            // game reading it, so a 0 percent chance stops battles without a new game.
            setting.encountPercent = 0;
            Assert.Equal(0, battlesWhileWalking(game, KeyCode.RightArrow, 40));
        }

        [Fact]
        public void AShotHitsTheBatAndBothAreRemovedWithItsMoneyPaidOnce()
        {
            var game = fieldBattleGame();
            Press(game, KeyCode.RightArrow, 10);
            Assert.Contains("Bat", game.mapScene.mapCharList.Select(x => x.Name));
            // A fires the shot after ten frames of walking right have left the Bat still on the
            // map.
            Press(game, KeyCode.A);
            Assert.Equal(new[] { "Player" }, game.mapScene.mapCharList.Select(x => x.Name));
            // One payment leaves the party with 5; the shot and the Bat both being removed must
            // not pay it twice.
            Assert.Equal(5, game.data.party.GetMoney());
        }

        [Fact]
        public void TheBatWalksAtTheStillHeroAndIsRemovedOnContact()
        {
            var game = fieldBattleGame();
            var pos = game.mapScene.hero.pos;
            // No key is pushed for 200 frames, so only the Bat moves, and the hero's position must
            // be unchanged after the contact.
            for (int i = 0; i < 200; i++)
                game.Step();
            Assert.DoesNotContain("Bat", game.mapScene.mapCharList.Select(x => x.Name));
            Assert.Equal(5, game.data.party.GetMoney());
            Assert.Equal(pos, game.mapScene.hero.pos);
        }

        [Fact]
        public void ThePartyFallingInTheSwampShowsGameOverThenTheTitle()
        {
            var game = fieldBattleGame();
            Press(game, KeyCode.DownArrow, 10);
            // Ten frames down put the hero in the swamp, where Poison must be the member's only
            // condition.
            Assert.Equal("Poison", game.data.party.members[0].conditionInfoDic.Values.Single().rom.name);
            Press(game, KeyCode.LeftArrow, 10);
            Assert.Contains("10", Graphics.TakeDrawnText());
            Assert.Equal(20, game.data.party.members[0].hitpoint);
            Press(game, KeyCode.RightArrow, 20);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("Game Over", text);
            Assert.DoesNotContain("New Game", text);
            // The player is held under it.
            var pos = game.mapScene.hero.pos;
            Press(game, KeyCode.LeftArrow, 3);
            Assert.Equal(pos, game.mapScene.hero.pos);
            // While Game Over shows, the scene is still MAP and arrow keys do not move the hero;
            // two Z presses then go to the title.
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);

            Press(game, KeyCode.Z, 2);
            Assert.Equal(GameMain.Scenes.TITLE, game.nowScene);
            Assert.Contains("New Game", Graphics.TakeDrawnText());
        }

        [Fact]
        public void WithoutAGameOverLayoutThePartyFallingGoesStraightToTheTitle()
        {
            // Removing every layout node used for GameOver leaves nothing to hold the party's fall
            // on screen.
            var game = fieldBattleGame(x => x.getLayoutProperties().UserLayoutNodes.RemoveAll(n => n.Usage == LayoutProperties.LayoutNode.UsageInGame.GameOver));
            Press(game, KeyCode.DownArrow, 10);
            Press(game, KeyCode.LeftArrow, 10);
            Press(game, KeyCode.RightArrow, 20);
            Assert.Equal(GameMain.Scenes.TITLE, game.nowScene);
        }
    }
}
