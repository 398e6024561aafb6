/*
 * Drives the sample game's main menu screens with key presses and checks them by the text they
 * draw. Each test builds its own game with SampleGame. textAfter clears the drawn-text record
 * before pressing, so only the text drawn during those presses comes back. openMenu builds on it
 * to open a main menu entry by its position. saveAndLoad sends the party through save slot 1 with
 * a new game in between, so anything seen afterwards can only have come back through the save. The
 * BGM volume is read through the static Audio class rather than through the game object.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class MenuScreensTests
    {
        // The text drawn while the keys are pressed.
        static List<string> textAfter(GameMain game, params KeyCode[] keys)
        {
            // Throws away what was drawn before, so the returned list holds only the text drawn
            // during these presses.
            Graphics.TakeDrawnText();
            Press(game, keys);
            return Graphics.TakeDrawnText();
        }

        // Saves in slot 1, starts a new game and loads the save.
        static void saveAndLoad(GameMain game)
        {
            game.DoSave(1);
            // The new game in between wipes the current state, so whatever the test finds after
            // loading came from slot 1.
            game.StartNewGame();
            game.LoadGame(1);
            // One frame runs after the load, before the test reads or presses anything.
            game.Step();
        }

        // X, then down to the main menu entry at index and decide.
        static List<string> openMenu(GameMain game, int index, KeyCode menuKey = KeyCode.X)
        {
            // For index 2 the keys are X, Down, Down, Z. menuKey lets a test open the menu with a
            // rebound key instead of X.
            return textAfter(game, new[] { menuKey }.Concat(Enumerable.Repeat(KeyCode.DownArrow, index)).Concat(new[] { KeyCode.Z }).ToArray());
        }

        /// <summary>
        /// Positions in the sample's main menu, counted from 0 as openMenu's Down presses count
        /// them.
        /// </summary>
        const int STATUS = 4, MONSTERS = 5, ITEM_BOOK = 6, SKILL_BOOK = 7, CONFIG = 8, CONTROLS = 9;

        [Fact]
        public void StatusShowsTheMembersValuesAsTheyAreNow()
        {
            var game = SampleGame();
            var alan = game.data.party.GetMember(0);
            // HP below its maximum, so the status screen must show 40/100 rather than the full
            // value.
            alan.hitpoint = 40;
            // Thunder is learned after the sample's Heal, and the skills line is expected to list
            // Heal, then Thunder.
            alan.AddSkills(new List<NSkill> { (NSkill)game.catalog.getItemFromName("Thunder", typeof(NSkill)) }, game.catalog, game.data.party, false);

            var text = openMenu(game, STATUS);

            Assert.Contains("Alan  Lv 1  HP 40/100  MP 20/20", text);
            Assert.Contains("Weapon: Bronze Sword  Shield: Nothing", text);
            Assert.Contains("Skills: Heal Thunder ", text);
        }

        [Fact]
        public void TheMonsterBookNamesOnlyTheCastsFound()
        {
            var game = SampleGame();

            var text = openMenu(game, MONSTERS);

            Assert.Contains("Mira", text);
            Assert.Contains("???", text);
            // Slime's name never appears, while an entry not yet found shows as ???.
            Assert.DoesNotContain("Slime", text);
            // Two rows down, that entry's level and HP are hidden as well as its name.
            Assert.Contains("???  Lv ???  HP ???", textAfter(game, KeyCode.DownArrow, KeyCode.DownArrow));
        }

        [Fact]
        public void TheItemBookTurnsToItsSecondPageForTheFifthItem()
        {
            var game = SampleGame();

            // The list shows four rows a page; Right turns the page.
            Assert.DoesNotContain("Iron Shield", openMenu(game, ITEM_BOOK));
            var text = textAfter(game, KeyCode.RightArrow);

            Assert.Contains("Iron Shield", text);
            Assert.Contains("A heavy shield that toughens its bearer.", text);
        }

        [Fact]
        public void TheFoundRecordHoldsWhatHeroesBringAndLearnAndIsSaved()
        {
            var game = SampleGame();
            // Thunder is not in the skill book before any member knows it. The two X presses then
            // close the book and the menu.
            Assert.DoesNotContain("Thunder", openMenu(game, SKILL_BOOK));
            Press(game, KeyCode.X, KeyCode.X);
            var thunder = (NSkill)game.catalog.getItemFromName("Thunder", typeof(NSkill));
            // Member 1 learns Thunder outside any menu, and the save round trip must carry it into
            // the found record.
            game.data.party.GetMember(1).AddSkills(new List<NSkill> { thunder }, game.catalog, game.data.party, false);
            saveAndLoad(game);

            var text = openMenu(game, SKILL_BOOK);

            Assert.Contains("Heal", text);
            Assert.Contains("Fire", text);
            Assert.Contains("Thunder", text);
        }

        [Fact]
        public void AVolumeSetInConfigReachesAudioAndIsSaved()
        {
            var game = SampleGame();
            openMenu(game, CONFIG);
            // Three Left presses lower the BGM master from 1 to 0.7, a tenth each.
            Press(game, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
            Assert.Equal(0.7f, Audio.getMasterBgmVolume(), 3);
            game.DoSave(1);
            game.StartNewGame();
            // A new game puts the master back at 1, so the 0.7 seen after loading can only come
            // from the save.
            Assert.Equal(1f, Audio.getMasterBgmVolume(), 3);

            game.LoadGame(1);
            game.Step();

            Assert.Equal(0.7f, Audio.getMasterBgmVolume(), 3);
            var text = openMenu(game, CONFIG);
            // The entry drawn after the last BGM label is its value in tenths, 7 for 0.7.
            Assert.Equal("7", text[text.LastIndexOf("BGM") + 1]);
        }

        [Fact]
        public void AReboundKeyDrivesTheMapUntilTheDefaultsAreRestored()
        {
            var game = SampleGame();
            openMenu(game, CONTROLS);
            // The walking menu key becomes M.
            Assert.Contains("Walk: menu  M", textAfter(game, KeyCode.DownArrow, KeyCode.Z, KeyCode.M));
            // Five Downs, Z, then X are pressed to leave the controls screen after rebinding.
            Press(game, Enumerable.Repeat(KeyCode.DownArrow, 5).Concat(new[] { KeyCode.Z, KeyCode.X }).ToArray());

            // X is no longer the menu key, so the menu and its Controls entry are not drawn.
            Assert.DoesNotContain("Controls", textAfter(game, KeyCode.X));
            openMenu(game, CONTROLS, KeyCode.M);
            // Defaults, yes, Close.
            Assert.Contains("Are you sure?", textAfter(game, Enumerable.Repeat(KeyCode.DownArrow, 4).Concat(new[] { KeyCode.Z }).ToArray()));
            // After confirming, the walking menu key reads X again.
            Assert.Contains("Walk: menu  X", textAfter(game, KeyCode.Z, KeyCode.F1));
            Press(game, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.X);

            // Once the defaults are back, M no longer opens the menu and X does.
            Assert.DoesNotContain("Controls", textAfter(game, KeyCode.M));
            Assert.Contains("Controls", textAfter(game, KeyCode.X));
        }

        [Fact]
        public void ALoadedGameKeepsItsKeys()
        {
            var game = SampleGame();
            // After this binding, Z no longer talks to the villager and C does.
            game.data.system.inputBindings.SetInputNameWithSwap(InputBindings.Category.KEYBOARD, InputBindings.Device.Key, 4, 0, "C");
            saveAndLoad(game);

            // Z no longer starts the villager's talk after loading, so the rebinding came back
            // with the save.
            Assert.DoesNotContain("Welcome to the village, traveler!", textAfter(game, KeyCode.Z));
            Assert.Contains("Welcome to the village, traveler!", textAfter(game, KeyCode.C));
        }

        [Fact]
        public void APreviewWithNoLayoutTogglesCollidersAndLeavesPositionsAsTheyAre()
        {
            var game = SampleGame();
            var preview = new LayoutDrawerPreview(game, game.catalog, null, false);

            preview.ToggleDrawCollider();

            // With no layout, snapping returns the position as it is: (13, 7) in, (13, 7) out.
            Assert.Equal(new Microsoft.Xna.Framework.Vector2(13, 7), preview.GetSnapPosition(new Microsoft.Xna.Framework.Vector2(13, 7)));
        }
    }
}
