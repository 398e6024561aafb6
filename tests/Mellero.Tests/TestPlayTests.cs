/*
 * Exercises test play with the debug window: opening a chest fills the window's log, skills can be
 * given through its skill editor, messages can be skipped, the overlay draws timings, and the
 * player disposes the window when it ends. testPlay builds the sample game in test-play mode,
 * creates and shows a DebugDialog, starts a new game, steps one frame and clears the drawn text.
 * Tests read WinForms controls by name through find and raise a protected TreeView handler by
 * reflection. One test runs the player's Main entry point. Most tests wrap the dialog in using so
 * its window does not outlive the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mellero.Engine;
using Mellero.Player.Properties;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class TestPlayTests
    {
        // The sample, new, on the Village map, in test play with the debug window open, as the player starts it.
        static GameMain testPlay()
        {
            var game = new GameMain(SampleCatalog()) { IsTestPlayMode = true };
            game.debugDialog = new DebugDialog(Resources.str_Debug_EventSwitchOff, Resources.str_Debug_EventSwitchOn);
            game.debugDialog.Show();
            game.StartNewGame();
            game.Step();
            Graphics.TakeDrawnText();
            return game;
        }

        static T find<T>(Control form, string name) where T : Control
        {
            // Find with true searches nested containers as well; Single fails the test when the
            // name matches no control or more than one.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void TheChestsStopAndItsLogReachTheDebugWindow()
        {
            var game = testPlay();
            using (game.debugDialog)
            {
                Press(game, KeyCode.RightArrow, 10);
                Press(game, KeyCode.DownArrow, 10);
                // Each log row keeps its LogEntry in Tag, so the test checks the entry's type,
                // sender and message rather than the displayed columns.
                var log = find<ListView>(game.debugDialog, "listView_log").Items.Cast<ListViewItem>().Select(x => (DebugDialog.LogEntry)x.Tag);
                Assert.Contains(log, x => x.type == DebugDialog.LogEntry.LogType.EVENT && x.sender == "Chest" && x.message == "Message : You found a Potion and 50 G!");
                Assert.Contains("Chest: The event was stopped: chestOpened is set in its start conditions.", find<ListBox>(game.debugDialog, "listBox_stop").Items.Cast<string>());
                // sheetCheckTime above zero shows the chest's sheet conditions were checked.
                Assert.True(Character(game, "Chest").sheetCheckTime > 0);
                game.debugDialog.Close();
                // Closing the dialog is enough for the game to report its window as hidden.
                Assert.False(game.isDebugWindowVisible());
            }
        }

        [Fact]
        public void ASkillCheckedInTheEditorIsTheMembersSkill()
        {
            var game = testPlay();
            using (game.debugDialog)
            using (var edit = game.debugDialog.OpenSkillEdit())
            {
                // Pumps pending window messages before the editor's tree is read.
                Application.DoEvents();
                var tree = find<TreeView>(edit, "treeView_skill");
                var fire = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "Fire");
                // A click on the node's check box, at the right end of its row.
                var click = new TreeNodeMouseClickEventArgs(fire, MouseButtons.Left, 1, tree.ClientSize.Width - 14, fire.Bounds.Top + fire.Bounds.Height / 2);
                // OnNodeMouseClick is protected, so reflection calls it directly to raise the
                // click without a real mouse.
                typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { click });
                var alan = game.data.party.Players[0];
                Assert.Equal("Alan", alan.rom.name);
                // Fire is added after Alan's existing Heal, and the order of names is checked.
                Assert.Equal(new[] { "Heal", "Fire" }, alan.skills.Select(x => x.name));
            }
        }

        [Fact]
        public void MessageSkipEndsTheMessageWithoutTheDecideKey()
        {
            var game = testPlay();
            using (game.debugDialog)
            {
                game.MessageSkip = true;
                // With MessageSkip set, stepping alone ends the message.
                Press(game, KeyCode.Z);
                for (int i = 0; i < 10; i++)
                    game.Step();
                // The villager's choice follows its message, which no key ended.
                Assert.Contains("Thanks!", Graphics.TakeDrawnText());
            }
        }

        [Fact]
        public void TheDebugWindowAndItsSkillEditorAreDisposedWhenThePlayerEnds()
        {
            // Left to the finalizers at exit, their tool strips measure text with freed fonts: the player crashed.
            var sample = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the first folder holding sample/catalog.json.
            while (!File.Exists(Path.Combine(sample.FullName, "sample", "catalog.json")))
                sample = sample.Parent;
            // Main is a non-public static method, found through the assembly-qualified name of the
            // player's Program type.
            var main = Type.GetType("Mellero.Player.Program, MelleroPlayer").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The current directory and console output are saved and restored in finally, whatever
            // Main does to them.
            var (dir, output) = (Directory.GetCurrentDirectory(), Console.Out);
            // No keys: the game ends after its first frame.
            Console.SetIn(new StringReader(""));
            try
            {
                Console.SetOut(TextWriter.Null);
                // Main is handed the test-play flag and the sample folder, and must return 0.
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "--testplay", Path.Combine(sample.FullName, "sample") } }));
            }
            finally
            {
                Directory.SetCurrentDirectory(dir);
                Console.SetOut(output);
            }
            // GameMain.instance is the game that Main ran.
            Assert.True(GameMain.instance.debugDialog.IsDisposed);

            var game = testPlay();
            // Disposing the dialog must also dispose the skill editor opened from it.
            var edit = game.debugDialog.OpenSkillEdit();
            game.debugDialog.Dispose();
            Assert.True(edit.IsDisposed);
        }

        [Fact]
        public void ThePerformanceOverlayDrawsWhenTheDebugSettingsAsk()
        {
            var game = testPlay();
            using (game.debugDialog)
            {
                game.Step();
                // With drawPerformance off, no "total" label is drawn.
                Assert.DoesNotContain("total", Graphics.TakeDrawnText());
                game.debugSettings.drawPerformance = true;
                for (int i = 0; i < 30; i++)
                    game.Step();
                var text = Graphics.TakeDrawnText();
                Assert.Contains("total", text);
                Assert.Contains("Event", text);
                // Among the drawn strings there must be a timing that parses as a number above
                // zero.
                Assert.Contains(text, x => x != "0.0000" && double.TryParse(x, out var ms) && ms > 0);
            }
        }
    }
}
