/*
 * Drives the sample game and small hand-built games through script commands by pressing keys and
 * stepping frames, then checks drawn text, party state, character positions, the camera and the
 * music. Two helpers build the starting state. onSquare moves the sample's hero onto its Square
 * map. wallGame builds a five-by-five map holding one talk-triggered event whose script is the
 * given commands. onSquare empties the drawn-text buffer before returning, so a test's later
 * TakeDrawnText calls see only text from its own presses. Press, Character, SampleGame, NewGame
 * and Command come from GameMainTests.
 */
using System;
using System.Linq;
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
    public class ScriptCommandTests
    {
        // The sample game, new, with the hero put on the Square at (x, z) facing dir.
        static GameMain onSquare(float x, float z, int dir)
        {
            var game = SampleGame();
            var square = game.catalog.getItemFromName("Square", typeof(Map));
            // ReserveMapChange only queues the move; the Step below carries it out, and
            // TakeDrawnText then throws away whatever that frame drew.
            game.mapScene.ReserveMapChange(square.guId, new Vector3(x, 0, z), dir);
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        [Fact]
        public void TheHerbalistHurtsAndPoisonsThePartyThenHealsIt()
        {
            var game = onSquare(1.5f, 1.5f, 2);
            var party = game.data.party.members;
            var poison = game.catalog.getItemFromName("Poison", typeof(Condition)).guId;

            Press(game, KeyCode.Z);
            Assert.Contains("Try my new herb! ...Oops, it stings.", Graphics.TakeDrawnText());
            Press(game, KeyCode.Z);
            Assert.Contains("Someone is poisoned. Come back to me.", Graphics.TakeDrawnText());
            // Each member loses exactly 20 hitpoints and gets the poison condition's guid as a key
            // in its condition dictionary.
            Assert.All(party, x => Assert.Equal(x.maxHitpoint - 20, x.hitpoint));
            Assert.All(party, x => Assert.True(x.conditionInfoDic.ContainsKey(poison)));
            // Two more presses go past the remaining messages to the healing one.
            Press(game, KeyCode.Z, KeyCode.Z);
            Assert.Contains("There, all healed.", Graphics.TakeDrawnText());
            Assert.All(party, x => Assert.Equal(x.maxHitpoint, x.hitpoint));
            // The heal empties the whole condition dictionary, not just the poison entry.
            Assert.All(party, x => Assert.Empty(x.conditionInfoDic));
        }

        [Fact]
        public void TheTrainersExperienceRaisesAlansLevel()
        {
            var game = onSquare(3.5f, 3.5f, 3);
            var alan = game.data.party.members[0];
            var mira = game.data.party.members[1];

            Press(game, KeyCode.Z, KeyCode.Z);

            Assert.Contains("Alan gained 100 experience.", Graphics.TakeDrawnText());
            Assert.Equal(100, alan.exp);
            // Level 2 takes 50 at Alan's growth rate, level 3 150.
            Assert.Equal(2, alan.level);
            // The experience goes to Alan alone, so Mira, the second member, stays at level 1.
            Assert.Equal(1, mira.level);
        }

        [Fact]
        public void TheWandererWalksAboutInsideItsArea()
        {
            var game = onSquare(2.5f, 3.5f, 0);
            var wanderer = Character(game, "Wanderer");
            var cells = new System.Collections.Generic.HashSet<(int, int)>();
            // 1200 frames give the wanderer time to move between several cells; each frame records
            // the whole cell it stands in.
            for (int i = 0; i < 1200; i++)
            {
                game.Step();
                // Math.Floor rather than a cast, so a position such as -0.5 falls in cell -1
                // instead of 0.
                cells.Add(((int)Math.Floor(wanderer.pos.X), (int)Math.Floor(wanderer.pos.Z)));
            }
            // More than one cell proves it moved; the ranges below hold it to the two-by-two block
            // x 3..4, z 0..1.
            Assert.True(cells.Count > 1);
            Assert.All(cells, c => Assert.InRange(c.Item1, 3, 4));
            Assert.All(cells, c => Assert.InRange(c.Item2, 0, 1));
        }

        [Fact]
        public void TheScribeTakesTheTypedNameForAlan()
        {
            var game = onSquare(2.5f, 0.5f, 2);

            Press(game, KeyCode.Z, KeyCode.Z);
            // The prompt and the name being typed may be drawn as separate strings, so they are
            // joined before searching.
            Assert.Contains("Name: ", string.Join("", Graphics.TakeDrawnText()));
            // Four backspaces, one per letter of "Alan", empty the field before R, E and X are
            // typed.
            Press(game, KeyCode.Backspace, KeyCode.Backspace, KeyCode.Backspace, KeyCode.Backspace, KeyCode.R, KeyCode.E, KeyCode.X);
            Assert.Contains("REX", string.Join("", Graphics.TakeDrawnText()));
            Press(game, KeyCode.Enter);

            Assert.Contains("A fine name.", Graphics.TakeDrawnText());
            // The new name is looked up in the party by the hero's guid.
            Assert.Equal("REX", game.data.party.getHeroName(game.data.party.members[0].rom.guId));
        }

        // A 5 by 5 map with a wall at x = 3 and an event at (2.5, 2.5) that the hero at (1.5, 2.5)
        // faces; the party is the casts given.
        static GameMain wallGame(Script.Command[] commands, params Cast[] casts)
        {
            // Builds the catalog and settings by hand.
            var catalog = new Catalog(true);
            var gs = catalog.getGameSettings(true);
            gs.InitializeCastStatusParamInfoList();
            gs.InitializeEquipParamInfoList();
            var wall = new MapChip { walkable = false };
            var map = new Map { Width = 5, Height = 5, heightMap = new int[25], attribMap = new int[25] };
            // attribMap is row-major, index z * Width + x, so z * 5 + 3 is column x = 3 in every
            // row (row 2 gives index 13); the value 1 is a chip slot.
            for (int z = 0; z < 5; z++)
                map.attribMap[z * 5 + 3] = 1;
            // Slot 1 is bound to the unwalkable chip, which makes the marked column a wall.
            map.chipList[1] = wall.guId;
            var script = new Script { trigger = Script.Trigger.TALK };
            script.commands.AddRange(commands);
            var ev = new Event { name = "Walker" };
            ev.sheetList.Add(new Event.Sheet { script = script.guId });
            foreach (var item in new RomItem[] { wall, map, script, ev }.Concat(casts))
                catalog.addItem(item);
            map.events.Add(new Map.EventRef { guId = ev.guId, pos = new Vector3(2.5f, 0, 2.5f) });
            // Party order follows the casts order, so casts[0] becomes member 0.
            gs.party.AddRange(casts.Select(x => x.guId));
            gs.startMap = map.guId;
            gs.startPos = new Vector3(1.5f, 0, 2.5f);
            gs.startDir = 3;
            // NewGame starts the game from gs.startMap, gs.startPos and gs.startDir set above.
            return NewGame(catalog);
        }

        [Fact]
        public void AStepIntoTheWallEndsWhereTheWallIsAndTheScriptGoesOn()
        {
            var game = wallGame(new[]
            {
                Command(Script.Command.FuncType.WALK, 0, new Script.IntAttr(3), new Script.IntAttr(0)),
                Command(Script.Command.FuncType.MONEY, 0, new Script.IntAttr(5)),
            }, new Cast { name = "Hero" });
            var walker = Character(game, "Walker");

            Press(game, KeyCode.Z);
            // 120 frames let the walk run until the wall stops it.
            for (int i = 0; i < 120; i++)
                game.Step();

            // The wall column begins at x = 3, so the walker stays between its start at 2.5 and
            // the wall's edge.
            Assert.InRange(walker.pos.X, 2.5f, 3f);
            Assert.InRange(walker.pos.Z, 2f, 3f);
            // The money command comes after the walk, so 5 G shows the blocked walk did not halt
            // the script.
            Assert.Equal(5, game.data.party.GetMoney());
        }

        [Fact]
        public void AConditionCheckAsksAllOrAnyMember()
        {
            var poison = new Condition { name = "Poison" };
            // The same attributes are used by both checks: poison, with an empty guid in the
            // member slot.
            var attrs = new Script.Attr[] { new Script.IntAttr(0), new Script.GuidAttr(Guid.Empty), new Script.IntAttr(0), new Script.GuidAttr(poison.guId) };
            var first = new Cast { name = "First" };
            // The second argument of Command is the nesting level: each check is followed by its
            // level-1 body, then a BRANCH at level 0 and its level-1 other body.
            var game = wallGame(new[]
            {
                Command(Script.Command.FuncType.ADD_CONDITION_BY_INDEX, 0, new Script.IntAttr(0), new Script.GuidAttr(first.guId), new Script.IntAttr(0), new Script.GuidAttr(poison.guId)),
                Command(Script.Command.FuncType.CHECK_ALL_PARTY_CONDITION, 0, attrs),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(1)),
                Command(Script.Command.FuncType.BRANCH, 0, new Script.IntAttr(1)),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(10)),
                Command(Script.Command.FuncType.CHECK_ANY_PARTY_CONDITION, 0, attrs),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(100)),
                Command(Script.Command.FuncType.BRANCH, 0, new Script.IntAttr(1)),
                Command(Script.Command.FuncType.MONEY, 1, new Script.IntAttr(1000)),
            }, first, new Cast { name = "Second" });
            game.catalog.addItem(poison);

            Press(game, KeyCode.Z);

            // 110 = 10 + 100. Only First is poisoned, so the all-members check fails: the 1 is
            // skipped and the 10 after the branch is paid. The any-member check passes, so 100 is
            // paid and the 1000 after its branch is skipped.
            Assert.Equal(110, game.data.party.GetMoney());
        }

        [Fact]
        public void TheWatchmanTurnsTheCameraToTheWellAndBack()
        {
            var game = onSquare(3.5f, 4.5f, 3);
            var scene = game.mapScene;

            Press(game, KeyCode.Z);
            // 60 frames let the camera finish turning before it is measured.
            for (int i = 0; i < 60; i++)
                game.Step();
            Assert.Contains("Look over there, at the well!", Graphics.TakeDrawnText());
            // Assert.Equal with a precision compares after rounding to that many decimal places.
            Assert.Equal(45, scene.xAngle, 3);
            Assert.Equal(90, scene.yAngle, 3);
            // The camera stands 8 back from the well, looked at from eye height 1.
            var eye = SharpZalvabexMath.Matrix4.inverse(scene.CurrentVV).translation();
            Assert.Equal(8, (new Vector3(eye.x, eye.y, eye.z) - new Vector3(0.5f, 1, 4.5f)).Length(), 2);

            Press(game, KeyCode.Z);
            for (int i = 0; i < 60; i++)
                game.Step();
            // After the second press the angles are back to 30 and 0, and the eye sits on the
            // hero's position.
            Assert.Equal(30, scene.xAngle, 3);
            Assert.Equal(0, scene.yAngle, 3);
            eye = SharpZalvabexMath.Matrix4.inverse(scene.CurrentVV).translation();
            Assert.Equal(0, (new Vector3(eye.x, eye.y, eye.z) - scene.hero.pos).Length(), 2);
        }

        [Fact]
        public void TheMusicianSwitchesTheBgmOnAndOff()
        {
            var game = onSquare(1.5f, 4.5f, 2);

            Press(game, KeyCode.Z);
            Assert.Contains("The festival tune starts playing.", Graphics.TakeDrawnText());
            // The null-conditional makes the assertion fail plainly, rather than throw, when no
            // music plays.
            Assert.Equal("Festival", Audio.GetNowBgm(false)?.rom.name);
            Press(game, KeyCode.Z, KeyCode.Z);
            Assert.Contains("The music stops.", Graphics.TakeDrawnText());
            Assert.Null(Audio.GetNowBgm(false));
        }

        [Fact]
        public void EffectsStandAtTheFeetTheMiddleOrTheTopAsTheSpriteSays()
        {
            var game = onSquare(2.5f, 3.5f, 0);
            // Height of the effect point above the hero's feet for a sprite origin, found through
            // GetEffectPosType and GetCharacterPos.
            Func<NSprite.OrigPos, float> height = origPos => MapScene.GetCharacterPos(game.mapScene.hero, MapScene.GetEffectPosType(origPos)).y - game.mapScene.hero.pos.Y;

            Assert.Equal(0, height(NSprite.OrigPos.Foot));
            // The middle is half the collision box's top, maxY / 2.
            Assert.Equal(game.mapScene.hero.collisionStatus.maxY / 2, height(NSprite.OrigPos.Character));
            Assert.Equal(game.mapScene.hero.collisionStatus.maxY, height(NSprite.OrigPos.Head));
        }

        [Fact]
        public void AJumpRisesAndLandsThenTheCharacterGrows()
        {
            var game = wallGame(new[]
            {
                Command(Script.Command.FuncType.JUMP, 0, new Script.FloatAttr(1), new Script.FloatAttr(0.5f)),
                Command(Script.Command.FuncType.SCALE, 0, new Script.FloatAttr(2), new Script.FloatAttr(0.5f)),
            }, new Cast { name = "Hero" });
            var walker = Character(game, "Walker");

            Press(game, KeyCode.Z);
            float top = 0;
            // 90 frames cover both commands, 0.5 each in their attributes; top records the highest
            // point reached.
            for (int i = 0; i < 90; i++)
            {
                game.Step();
                top = Math.Max(top, walker.pos.Y);
                // It grows only once it is down.
                Assert.True(walker.getScaleY() == 1 || walker.pos.Y == 0);
            }

            // The highest point equals the jump height of 1, to three decimal places, and the
            // walker ends on the ground at its final scale of 2.
            Assert.Equal(1, top, 3);
            Assert.Equal(0, walker.pos.Y);
            Assert.Equal(2, walker.getScaleY());
        }
    }
}
