/*
 * Plays the sample game through key presses and checks the map: walking and walls, a talk with a
 * choice, the chest, the door to the House, the slime's battle, the sign and the inn. Each test
 * starts a fresh game and reads results from the drawn text, the party's data and the hero's
 * position.
 */
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class MapSceneTests
    {
        [Fact]
        public void WalkingMovesTheHeroAndTheWallStopsIt()
        {
            var game = SampleGame();
            Press(game, KeyCode.RightArrow, 20);
            // From the start at x 1.5, the hero stops just short of the wall at x 3, and its row
            // stays 2.5.
            Assert.InRange(game.mapScene.hero.pos.X, 2.9f, 3f);
            Assert.Equal(2.5f, game.mapScene.hero.pos.Z);
        }

        [Fact]
        public void TalkingRunsTheMessageThenTheChoiceAndItsReply()
        {
            var game = SampleGame();
            Press(game, KeyCode.Z);
            Assert.Contains("Welcome to the village, traveler!", Graphics.TakeDrawnText());
            Press(game, KeyCode.Z);
            // The second message offers the choice; Down picks its second answer, so only that
            // answer's reply is shown.
            Assert.Contains("Leave me alone.", Graphics.TakeDrawnText());
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("Suit yourself...", text);
            Assert.DoesNotContain("Enjoy your stay.", text);
            Press(game, KeyCode.Z);
            // Once the last message is closed the player is no longer locked.
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void TheChestTileGivesAPotionAndMoneyOnce()
        {
            var game = SampleGame();
            var potion = game.catalog.getItemFromName("Potion", typeof(NItem));
            Press(game, KeyCode.RightArrow, 10);
            Press(game, KeyCode.DownArrow, 10);
            Assert.Contains("You found a Potion and 50 G!", Graphics.TakeDrawnText());
            // Two Potions at the start plus the chest's one, and 100 G plus 50 G.
            Assert.Equal(3, game.data.party.GetItemNum(potion.guId));
            Assert.Equal(150, game.data.party.GetMoney());
            // Its switch turns it to the empty second page.
            Assert.Equal(1, Character(game, "Chest").currentPage);
        }

        [Fact]
        public void TheDoorLeadsIntoTheHouse()
        {
            var game = SampleGame();
            // Round the wall, along row 3, then up onto the door at (5, 2).
            RoundTheWall(game);
            // Still in the Village here: the door is only reached by the step up.
            Press(game, KeyCode.RightArrow, 20);
            Assert.Equal("Village", game.mapScene.map.name);
            Press(game, KeyCode.UpArrow, 10);
            Assert.Equal("House", game.mapScene.map.name);
            // The hero arrives in the House at x 1.5.
            Assert.Equal(1.5f, game.mapScene.hero.pos.X);
        }

        [Fact]
        public void TheSlimesBattleIsWonAndItsBranchTold()
        {
            var game = SampleGame();
            // Round the wall, then down beside the slime at (4, 4) and turned to it.
            RoundTheWall(game);
            Press(game, KeyCode.DownArrow, 10);
            // Right turns the hero to the slime before Z speaks to it.
            Press(game, KeyCode.RightArrow, KeyCode.Z);
            Assert.Contains("A slime blocks the way!", Graphics.TakeDrawnText());
            Press(game, KeyCode.Z);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("The slime was defeated.", text);
            // The battle ends in a win, so the branch for running away is not told.
            Assert.DoesNotContain("You ran away.", text);
        }

        [Fact]
        public void TheSignShowsItsTitleThenItsMessage()
        {
            var game = InTheHouse(1.5f);
            Press(game, KeyCode.Z);
            Assert.Contains("Inn & Shop", Graphics.TakeDrawnText());
            Press(game, KeyCode.Z);
            Assert.Contains("You read the sign.", Graphics.TakeDrawnText());
        }

        [Fact]
        public void TheInnTakesItsPriceAndHealsTheParty()
        {
            var game = InTheHouse(2.5f);
            var mira = game.data.party.GetMember(1);
            mira.hitpoint = 5;
            mira.consistency();

            // Stay.
            Press(game, KeyCode.Z, KeyCode.Z);

            Assert.Contains("Good morning! You look well rested.", Graphics.TakeDrawnText());
            // The stay costs 10 G of the starting 100, and Mira is back to her full 70 HP.
            Assert.Equal(90, game.data.party.GetMoney());
            Assert.Equal(70, mira.hitpoint);
        }
    }
}
