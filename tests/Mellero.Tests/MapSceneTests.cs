using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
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

        static Script.Command command(Script.Command.FuncType type, int indent, params Script.Attr[] attrs)
        {
            var command = new Script.Command { type = type, indent = indent };
            command.attrList.AddRange(attrs);
            return command;
        }

        static void press(GameMain game, KeyCode key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                Controller.pushKey((int)key);
                game.Step();
                game.Step();
            }
        }

        // The sample game, new, on the Village map: the hero at (1.5, 2.5) facing the villager.
        static GameMain sampleGame()
        {
            var game = new GameMain(GameMainTests.SampleCatalog());
            game.StartNewGame();
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        [Fact]
        public void WalkingMovesTheHeroAndTheWallStopsIt()
        {
            var game = sampleGame();
            press(game, KeyCode.RightArrow, 20);
            Assert.InRange(game.mapScene.hero.pos.X, 2.9f, 3f);
            Assert.Equal(2.5f, game.mapScene.hero.pos.Z);
        }

        [Fact]
        public void TalkingRunsTheMessageThenTheChoiceAndItsReply()
        {
            var game = sampleGame();
            press(game, KeyCode.Z, 1);
            Assert.Contains("Welcome to the village, traveler!", Graphics.TakeDrawnText());
            press(game, KeyCode.Z, 1);
            Assert.Contains("Leave me alone.", Graphics.TakeDrawnText());
            press(game, KeyCode.DownArrow, 1);
            press(game, KeyCode.Z, 1);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("Suit yourself...", text);
            Assert.DoesNotContain("Enjoy your stay.", text);
            press(game, KeyCode.Z, 1);
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void TheChestTileGivesAPotionAndMoneyOnce()
        {
            var game = sampleGame();
            var potion = game.catalog.getItemFromName("Potion", typeof(NItem));
            press(game, KeyCode.RightArrow, 10);
            press(game, KeyCode.DownArrow, 10);
            Assert.Contains("You found a Potion and 50 G!", Graphics.TakeDrawnText());
            Assert.Equal(3, game.data.party.GetItemNum(potion.guId));
            Assert.Equal(150, game.data.party.GetMoney());
            // Its switch turns it to the empty second page.
            Assert.Equal(1, game.mapScene.mapCharList.Single(x => x.rom?.name == "Chest").currentPage);
        }

        [Fact]
        public void TheDoorLeadsIntoTheHouse()
        {
            var game = sampleGame();
            // Round the wall by the bottom row, clear of the chest and the slime, then up onto the door at (5, 2).
            press(game, KeyCode.LeftArrow, 10);
            press(game, KeyCode.DownArrow, 20);
            press(game, KeyCode.RightArrow, 30);
            press(game, KeyCode.UpArrow, 10);
            press(game, KeyCode.RightArrow, 20);
            Assert.Equal("Village", game.mapScene.map.name);
            press(game, KeyCode.UpArrow, 10);
            Assert.Equal("House", game.mapScene.map.name);
            Assert.Equal(1.5f, game.mapScene.hero.pos.X);
        }

        [Fact]
        public void AVariableConditionPicksTheBranch()
        {
            var (catalog, map) = newGame();
            addEvent(catalog, map, new Vector3(2.5f, 0, 3.5f), Script.Trigger.TALK,
                command(Script.Command.FuncType.CMD_IF_VARIABLE, 0, new Script.VariableAttr("count"), new Script.IntAttr(0), new Script.IntAttr(3)),
                command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(1000)),
                command(Script.Command.FuncType.BRANCH, 0, new Script.IntAttr(1)),
                command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(50)));
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();

            press(game, KeyCode.Z, 1);

            Assert.Equal(50, game.data.party.GetMoney());
        }
    }
}
