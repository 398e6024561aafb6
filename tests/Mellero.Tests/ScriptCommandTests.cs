using System;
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
    public class ScriptCommandTests
    {
        static void press(GameMain game, params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Controller.pushKey((int)key);
                game.Step();
                game.Step();
            }
        }

        // The sample game, new, with the hero put on the Square at (x, z) facing dir.
        static GameMain onSquare(float x, float z, int dir)
        {
            var game = new GameMain(GameMainTests.SampleCatalog());
            game.StartNewGame();
            game.Step();
            var square = game.catalog.getItemFromName("Square", typeof(Map));
            game.mapScene.ReserveMapChange(square.guId, new Vector3(x, 0, z), dir);
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        static MapCharacter character(GameMain game, string name)
        {
            return game.mapScene.mapCharList.Single(x => x.rom?.name == name);
        }

        [Fact]
        public void TheHerbalistHurtsAndPoisonsThePartyThenHealsIt()
        {
            var game = onSquare(1.5f, 1.5f, 2);
            var party = game.data.party.members;
            var poison = game.catalog.getItemFromName("Poison", typeof(Condition)).guId;

            press(game, KeyCode.Z);
            Assert.Contains("Try my new herb! ...Oops, it stings.", Graphics.TakeDrawnText());
            press(game, KeyCode.Z);
            Assert.Contains("Someone is poisoned. Come back to me.", Graphics.TakeDrawnText());
            Assert.All(party, x => Assert.Equal(x.maxHitpoint - 20, x.hitpoint));
            Assert.All(party, x => Assert.True(x.conditionInfoDic.ContainsKey(poison)));
            press(game, KeyCode.Z, KeyCode.Z);
            Assert.Contains("There, all healed.", Graphics.TakeDrawnText());
            Assert.All(party, x => Assert.Equal(x.maxHitpoint, x.hitpoint));
            Assert.All(party, x => Assert.Empty(x.conditionInfoDic));
        }

        [Fact]
        public void TheTrainersExperienceRaisesAlansLevel()
        {
            var game = onSquare(3.5f, 3.5f, 3);
            var alan = game.data.party.members[0];
            var mira = game.data.party.members[1];

            press(game, KeyCode.Z, KeyCode.Z);

            Assert.Contains("Alan gained 100 experience.", Graphics.TakeDrawnText());
            Assert.Equal(100, alan.exp);
            // Level 2 takes 50 at Alan's growth rate, level 3 150.
            Assert.Equal(2, alan.level);
            Assert.Equal(1, mira.level);
        }

        [Fact]
        public void TheWandererWalksAboutInsideItsArea()
        {
            var game = onSquare(2.5f, 3.5f, 0);
            var wanderer = character(game, "Wanderer");
            var cells = new System.Collections.Generic.HashSet<(int, int)>();
            for (int i = 0; i < 1200; i++)
            {
                game.Step();
                cells.Add(((int)Math.Floor(wanderer.pos.X), (int)Math.Floor(wanderer.pos.Z)));
            }
            Assert.True(cells.Count > 1);
            Assert.All(cells, c => Assert.InRange(c.Item1, 3, 4));
            Assert.All(cells, c => Assert.InRange(c.Item2, 0, 2));
        }

        [Fact]
        public void TheScribeTakesTheTypedNameForAlan()
        {
            var game = onSquare(2.5f, 0.5f, 2);

            press(game, KeyCode.Z, KeyCode.Z);
            Assert.Contains("Name: ", string.Join("", Graphics.TakeDrawnText()));
            press(game, KeyCode.Backspace, KeyCode.Backspace, KeyCode.Backspace, KeyCode.Backspace, KeyCode.R, KeyCode.E, KeyCode.X);
            Assert.Contains("REX", string.Join("", Graphics.TakeDrawnText()));
            press(game, KeyCode.Enter);

            Assert.Contains("A fine name.", Graphics.TakeDrawnText());
            Assert.Equal("REX", game.data.party.getHeroName(game.data.party.members[0].rom.guId));
        }
    }
}
