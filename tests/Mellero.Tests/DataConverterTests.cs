/*
 * Checks how older catalogs are converted when the player opens them. Each test edits the sample,
 * saves it as JSON with an older romVersion into a folder, runs the player program's Main on that
 * folder, then inspects the catalog Main loaded. Covered conversions are command rewrites, skill
 * cure and revive rules, cast events on maps, item dexterity and new-item script triggers, a font
 * scale for one known game, and the reordering of character sheet images in the game folder. One
 * test then plays the converted game from the title into its first map.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using Newtonsoft.Json.Linq;
using SharpZalvabexIO;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;
using Character = Mellero.Common.Resource.Character;

namespace Mellero.Tests
{
    public class DataConverterTests
    {
        /// <summary>
        /// Guids of items in the sample catalog that the tests edit and then look up after
        /// conversion.
        /// </summary>
        static readonly Guid SLIME = new Guid("d89500c4-6210-4856-b8cc-3d6c8969e56b");
        static readonly Guid SLIME_EVENT = new Guid("876028d1-ebce-4676-bea3-905e8e770f2f");
        static readonly Guid VILLAGER_SCRIPT = new Guid("c1e4f47e-f845-4a0b-846b-e16f90da5b8a");

        static string newFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // The sample, changed by edit, as ROM version `version` saved it in folder, started with the
        // player's own Main and no keys: the catalog the player converted and plays.
        static Catalog playOlder(int version, Action<Catalog> edit, string folder = null)
        {
            var catalog = SampleCatalog();
            edit(catalog);
            var file = new MemoryStream();
            catalog.save(file, false);
            // Only romVersion is changed in the saved JSON, so the loader treats the sample's
            // current data as written by that version.
            var json = JObject.Parse(Encoding.UTF8.GetString(file.ToArray()));
            json["romVersion"] = version;
            folder = folder ?? newFolder();
            File.WriteAllText(Path.Combine(folder, "catalog.json"), json.ToString());

            // Main is private and lives in the player assembly, so it is found by name through
            // reflection and invoked with the folder as its only argument.
            var main = Type.GetType("Mellero.Player.Program, MelleroPlayer").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main runs with the working directory and console that later tests share, so both are
            // saved here and put back in finally.
            var (dir, output) = (Directory.GetCurrentDirectory(), Console.Out);
            var screen = new StringWriter();
            // No keys; standard input stays empty, as the player's key reader may still read it.
            Console.SetIn(new StringReader(""));
            try
            {
                Console.SetOut(screen);
                // Main must return 0, and its screen output is captured so the title can be
                // checked for below.
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { folder } }));
            }
            finally
            {
                Directory.SetCurrentDirectory(dir);
                Console.SetOut(output);
                // The load version is static; resetting it keeps later loads in this process at
                // the current version.
                Catalog.sLoadRomVersion = Catalog.ROM_VERSION;
            }
            Assert.Contains("New Game", screen.ToString());
            // sInstance is the catalog Main loaded and converted, not the one saved above.
            return Catalog.sInstance;
        }

        [Fact]
        public void OldCommandsAreRewrittenAndTheGamePlaysFromTheTitleIntoTheMap()
        {
            var hero = new Guid("4b9792c5-a72d-44f9-8b1f-aa3531aebed2");
            var catalog = playOlder(9, c =>
            {
                var commands = c.getItemFromGuid<Script>(VILLAGER_SCRIPT).commands;
                commands.Add(Command(Script.Command.FuncType.ADD_FULL_RECOVERY, 0, new Script.GuidAttr(hero), new Script.IntAttr(1)));
                commands.Add(Command(Script.Command.FuncType.PLAY_MOTION_OLD, 0, new Script.StringAttr("wave")));
            });
            // The sample script's first six commands are skipped, leaving the two added above.
            var converted = catalog.getItemFromGuid<Script>(VILLAGER_SCRIPT).commands.Skip(6).ToList();
            // Before 50 the hero came first: it moves between two new values, and a set flag adds one.
            Assert.Equal(new[] { 0, 0, 0, 1, 1 }, converted[0].attrList.Select(x => x.GetInt()));
            Assert.Equal(hero, converted[0].attrList[1].GetGuid());
            Assert.Equal(Script.Command.FuncType.PLAY_MOTION, converted[1].type);

            var game = new GameMain(catalog);
            game.Step();
            Controller.pushKey((int)KeyCode.Z);
            // One step before the key lets the title come up first; Village is then the map the
            // new game starts on.
            StepWhileTitle(game);
            Assert.Equal("Village", game.mapScene.map.name);
        }

        [Fact]
        public void OldSkillsAssignWhatTheyCuredOnEnemiesAndOnlyRevivesKeepOnlyForDown()
        {
            var poison = Condition.predefinedConditions[0];
            var knockedOut = Condition.predefinedConditions[3];
            var catalog = playOlder(58, c =>
            {
                var skills = c.getFiltered<NSkill>();
                skills[0].option.onlyForDown = skills[1].option.onlyForDown = true;
                skills[1].friendEffect.EditRecoveryList.Add(knockedOut);
                skills[1].enemyEffect.EditRecoveryList.Add(poison);
            });
            // In the sample, the first skill is read as heal and the second as fire.
            var (heal, fire) = (catalog.getFiltered<NSkill>()[0], catalog.getFiltered<NSkill>()[1]);
            // fire's enemy recovery of poison must have become an assignment of poison.
            Assert.Equal(new[] { poison }, fire.enemyEffect.EditAssignList);
            Assert.Empty(fire.enemyEffect.EditRecoveryList);
            // The knocked-out condition the old version lacked is made before the rule reads it.
            Assert.True(fire.OnlyForDown);
            // heal also had onlyForDown set but revives nothing, so the flag must be dropped.
            Assert.False(heal.OnlyForDown);
        }

        [Fact]
        public void AnOldCastEventOnTheMapGetsItsOwnCastGuidAndStillShowsTheCast()
        {
            var catalog = playOlder(67, c =>
            {
                c.getItemFromGuid<Cast>(SLIME).eventRef = SLIME_EVENT;
                c.getItemFromGuid<Event>(SLIME_EVENT).CastGuid = SLIME;
            });
            var placed = catalog.getFiltered<Map>()[0].events.Single(x => x.guId == SLIME_EVENT);
            Assert.NotEqual(Guid.Empty, placed.guIdCast);

            var game = NewGame(catalog);
            // The map character is found by its event guid, and its battle source must still be
            // the slime cast.
            var slime = game.mapScene.mapCharList.Single(x => x.rom?.guId == SLIME_EVENT);
            Assert.Equal(SLIME, slime.battleStatus.GetSource()?.guId);
        }

        [Fact]
        public void OldItemsGetNormalDexterityAndNoTriggerOnTheirNewScript()
        {
            // script is set inside the edit so the new sheet's script can be looked up after
            // conversion, since guids survive the save.
            Guid script = Guid.Empty;
            var catalog = playOlder(73, c =>
            {
                var items = c.getFiltered<NItem>();
                items[3].equipable.dexterity = 100;
                var ev = new Event { name = "Shine" };
                script = ev.addNewSheet(c, "Shine", Script.Trigger.TALK).script;
                c.addItem(ev);
                items[3].scriptOnNew = ev.guId;
            });
            var shield = catalog.getFiltered<NItem>()[3];
            // Dexterity 100 in the old data must read as 5 after conversion.
            Assert.Equal(5, shield.Dexterity);
            Assert.Equal(Script.Trigger.NOTHING, catalog.getItemFromGuid<Script>(script).trigger);
        }

        [Fact]
        public void TheKnownGameWithTheLargeFontGetsItsFontScaleLowered()
        {
            Guid script = Guid.Empty;
            var catalog = playOlder(9, c =>
            {
                c.getGameSettings(true).guId = new Guid("fcd30960-d1d8-41a6-b7f9-9f7aec391342");
                var ev = new Event { name = "Prison", guId = new Guid("e757da55-9063-400f-bc6a-08822ce09dce") };
                script = ev.addNewSheet(c, "Prison", Script.Trigger.TALK).script;
                c.addItem(ev);
            });
            var first = catalog.getItemFromGuid<Script>(script).commands[0];
            Assert.Equal(Script.Command.FuncType.CMD_SETTING_FONT_SCALE, first.type);
            // The inserted command comes first and must set a scale below 1.
            Assert.InRange(first.attrList[0].GetFloat(), 0.1f, 0.99f);
        }

        // A 4-direction sheet 1 px wide with rows 2 px high, each row its own shade.
        static void drawSheet(string path)
        {
            using (var bmp = new Bitmap(1, 8))
            {
                for (int y = 0; y < 8; y++)
                    bmp.SetPixel(0, y, Color.FromArgb(255, y / 2 * 60, 0, 0));
                bmp.Save(path);
            }
        }

        [Fact]
        public void OldCharacterSheetsInTheGameFolderAreReorderedOnceAndCurrentOnesLeftAlone()
        {
            Action<Catalog> addSheet = c => c.addItem(new Character { name = "Walker", path = "walker.png" });
            var folder = newFolder();
            drawSheet(Path.Combine(folder, "walker.png"));
            playOlder(51, addSheet, folder);
            // Main resolves walker.png in the game folder and rewrites it in place, so the file is
            // read back from there.
            using (var bmp = new Bitmap(Path.Combine(folder, "walker.png")))
                // Source rows 0, 1, 2, 3 move to 2, 0, 1, 3.
                Assert.Equal(new[] { 60, 120, 0, 180 }, new[] { 0, 2, 4, 6 }.Select(y => (int)bmp.GetPixel(0, y).R));

            drawSheet(Path.Combine(folder, "walker.png"));
            var before = File.ReadAllBytes(Path.Combine(folder, "walker.png"));
            // The same sheet at the current version must leave the file byte for byte as drawn.
            playOlder(Catalog.ROM_VERSION, addSheet, folder);
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(folder, "walker.png")));
        }
    }
}
