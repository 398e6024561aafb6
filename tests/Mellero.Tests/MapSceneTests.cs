using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Mellero.Tests
{
    public class MapSceneTests
    {
        // A 5 by 5 map; the hero starts at (2, 2) facing down.
        static (Catalog, Map) newGame()
        {
            var catalog = new Catalog(true);
            var gs = catalog.getGameSettings(true);
            gs.InitializeCastStatusParamInfoList();
            gs.InitializeEquipParamInfoList();
            var hero = new Cast { name = "Hero" };
            var map = new Map { Width = 5, Height = 5, heightMap = new int[25], attribMap = new int[25] };
            catalog.addItem(hero);
            catalog.addItem(map);
            gs.party.Add(hero.guId);
            gs.startMap = map.guId;
            gs.startPos = new Vector3(2.5f, 0, 2.5f);
            gs.startDir = 1;
            return (catalog, map);
        }

        static Event addEvent(Catalog catalog, Map map, Vector3 pos, Script.Trigger trigger, params Script.Command[] commands)
        {
            var script = new Script { trigger = trigger };
            script.commands.AddRange(commands);
            var ev = new Event { name = "Event" };
            ev.sheetList.Add(new Event.Sheet { script = script.guId, collidable = trigger != Script.Trigger.TRAP });
            catalog.addItem(script);
            catalog.addItem(ev);
            map.events.Add(new Map.EventRef { guId = ev.guId, pos = pos });
            return ev;
        }

        [Fact]
        public void WalkingMovesTheHeroAndTheWallStopsIt()
        {
            var game = SampleGame();
            Press(game, KeyCode.RightArrow, 20);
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
            Assert.Contains("Leave me alone.", Graphics.TakeDrawnText());
            Press(game, KeyCode.DownArrow);
            Press(game, KeyCode.Z);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("Suit yourself...", text);
            Assert.DoesNotContain("Enjoy your stay.", text);
            Press(game, KeyCode.Z);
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
            Press(game, KeyCode.RightArrow, 20);
            Assert.Equal("Village", game.mapScene.map.name);
            Press(game, KeyCode.UpArrow, 10);
            Assert.Equal("House", game.mapScene.map.name);
            Assert.Equal(1.5f, game.mapScene.hero.pos.X);
        }

        [Fact]
        public void AVariableConditionPicksTheBranch()
        {
            var (catalog, map) = newGame();
            addEvent(catalog, map, new Vector3(2.5f, 0, 3.5f), Script.Trigger.TALK,
                Command(Script.Command.FuncType.CMD_IF_VARIABLE, 0, new Script.VariableAttr("count"), new Script.IntAttr(0), new Script.IntAttr(3)),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(1000)),
                Command(Script.Command.FuncType.BRANCH, 0, new Script.IntAttr(1)),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(50)));
            var game = NewGame(catalog);

            Press(game, KeyCode.Z);

            Assert.Equal(50, game.data.party.GetMoney());
        }
    }
}
