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
        // A 5 by 5 map with a wall chip at (3, 1); the hero starts at (2, 2) facing down.
        static (Catalog, Map) newGame()
        {
            var catalog = new Catalog(true);
            var gs = catalog.getGameSettings(true);
            gs.InitializeCastStatusParamInfoList();
            gs.InitializeEquipParamInfoList();
            var hero = new Cast { name = "Hero" };
            var wall = new MapChip { walkable = false };
            var map = new Map { Width = 5, Height = 5, heightMap = new int[25], attribMap = new int[25] };
            map.chipList[1] = wall.guId;
            map.attribMap[1 * 5 + 3] = 1;
            catalog.addItem(hero);
            catalog.addItem(wall);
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

        [Fact]
        public void TalkingRunsTheSheetByItsBranches()
        {
            var (catalog, map) = newGame();
            var ev = addEvent(catalog, map, new Vector3(2.5f, 0, 3.5f), Script.Trigger.TALK,
                command(Script.Command.FuncType.SWITCH, 0, new Script.StringAttr("met"), new Script.IntAttr(1)),
                command(Script.Command.FuncType.CMD_IF_VARIABLE, 0, new Script.VariableAttr("count"), new Script.IntAttr(0), new Script.IntAttr(3)),
                command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(1000)),
                command(Script.Command.FuncType.BRANCH, 0, new Script.IntAttr(1)),
                command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(50)));
            var next = new Event.Sheet();
            next.condList.Add(new Event.Condition { type = Event.Condition.Type.SWITCH, name = "met" });
            ev.sheetList.Add(next);
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();

            press(game, KeyCode.Z, 1);

            Assert.True(game.data.system.GetSwitch("met"));
            Assert.Equal(50, game.data.party.GetMoney());
            Assert.Equal(1, game.mapScene.mapCharList.Single(x => x.rom == ev).currentPage);
            Assert.Equal(0, game.mapScene.playerLocked);
        }

        [Fact]
        public void HeroIsStoppedByAWallCellAndMovedByATrap()
        {
            var (catalog, map) = newGame();
            var field = new Map { Width = 3, Height = 3, heightMap = new int[9], attribMap = new int[9] };
            catalog.addItem(field);
            addEvent(catalog, map, new Vector3(1.5f, 0, 2.5f), Script.Trigger.TRAP,
                command(Script.Command.FuncType.MLOAD, 0, new Script.SpotAttr(new Vector3(1.5f, 0, 0.5f)) { mapGuid = field.guId }));
            var game = new GameMain(catalog);
            game.StartNewGame();
            game.Step();

            press(game, KeyCode.UpArrow, 10);
            press(game, KeyCode.RightArrow, 10);
            Assert.InRange(game.mapScene.hero.pos.X, 2.9f, 3f);

            press(game, KeyCode.DownArrow, 10);
            press(game, KeyCode.LeftArrow, 20);
            Assert.Same(field, game.mapScene.map);
            Assert.Equal(0.5f, game.mapScene.hero.pos.Z);
        }
    }
}
