using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class BattleTests
    {
        static void press(GameMain game, KeyCode key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                Controller.pushKey((int)key);
                game.Step();
                game.Step();
            }
        }

        // Presses key times and counts the frames a battle starts in; after each, the next frame
        // is the map again, shown on the map's display.
        static int battlesWhileWalking(GameMain game, KeyCode key, int times)
        {
            int battles = 0;
            for (int i = 0; i < times * 2; i++)
            {
                if (i % 2 == 0)
                    Controller.pushKey((int)key);
                game.Step();
                if (game.mapScene.isBattle)
                {
                    battles++;
                    Assert.Equal((uint)DisplayIdUtil.SceneType.BATTLE, game.gameView.displayID);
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
            var catalog = GameMainTests.SampleCatalog();
            var setting = ((Map)catalog.getItemFromName("Field", typeof(Map))).mapBattleSetting;
            setting.encountMinSteps = setting.encountMaxSteps = 2;
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();
            // Round the wall by the bottom row, then up the column x = 4 to the door at (4, 0).
            press(game, KeyCode.LeftArrow, 10);
            press(game, KeyCode.DownArrow, 20);
            press(game, KeyCode.RightArrow, 30);
            press(game, KeyCode.UpArrow, 10);
            press(game, KeyCode.RightArrow, 10);
            Assert.Equal(0, battlesWhileWalking(game, KeyCode.UpArrow, 30));
            Assert.Equal("Field", game.mapScene.map.name);

            // 4.5 cells walked at one battle each 2 cells.
            Assert.Equal(2, battlesWhileWalking(game, KeyCode.DownArrow, 25) + battlesWhileWalking(game, KeyCode.LeftArrow, 20));
            Assert.Equal("Field", game.mapScene.map.name);
            Assert.Equal(0.5f, game.mapScene.hero.pos.X, 3);

            setting.encountPercent = 0;
            Assert.Equal(0, battlesWhileWalking(game, KeyCode.RightArrow, 40));
        }
    }
}
