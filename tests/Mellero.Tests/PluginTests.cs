/*
 * Runs the sample game with a test class put in place of the lamp event's plugin. The tests check
 * the order the plugin hooks run in, which methods the plugin command may call, and what a
 * throwing hook stops. sampleGame clears the static call list and builds the game from the
 * sample's folder, then restores the working directory. Only after that does it point the lamp's
 * event at the plugin type and register the type by full name, and then it starts a new game. Both
 * test classes write to Recorder.calls, so each test relies on that clear at its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BririVan;
using Mellero.Common.Rom;
using Mellero.Engine;
using Mellero.Engine.SharpScript;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class PluginTests
    {
        // Records its hooks; stands in for a game's plugin on the sample's lamp.
        public class Recorder : BakinObject
        {
            /// <summary>
            /// Static, so Recorder and Failing both write to it; sampleGame clears it for each
            /// test.
            /// </summary>
            internal static List<string> calls = new List<string>();
            /// <summary>
            /// mapChr is the character the plugin runs on, and the hooks test expects it to be the
            /// Lamp.
            /// </summary>
            public override void Start() => calls.Add("Start " + mapChr.Name);
            public override void BeforeUpdate() => calls.Add("BeforeUpdate");
            public override void Update() => calls.Add("Update");
            public override void FixedUpdate() => calls.Add("FixedUpdate");
            public override void AfterDraw() => calls.Add("AfterDraw");
            public override void Destroy() => calls.Add("Destroy");
            [BakinFunction]
            public void Mark() => calls.Add("Mark");
            /// <summary>
            /// Without the attribute, the plugin command must not reach this method.
            /// </summary>
            public void Unmarked() => calls.Add("Unmarked");
        }

        public class Failing : BakinObject
        {
            public override void Update()
            {
                Recorder.calls.Add("Update");
                // The call is recorded before the throw, so a test can count how often the hook
                // ran.
                throw new InvalidOperationException();
            }
        }

        // A new game of the sample; with plugin, the lamp's event names that class instead.
        static GameMain sampleGame(Type plugin = null)
        {
            Recorder.calls.Clear();
            var catalog = SampleCatalog();
            GameMain game;
            var dir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(GameFolder());
            // The working directory changes only while GameMain is built and is restored in
            // finally, even if construction throws.
            try
            {
                game = new GameMain(catalog);
            }
            finally
            {
                Directory.SetCurrentDirectory(dir);
            }
            if (plugin != null)
            {
                ((Event)catalog.getItemFromName("Lamp", typeof(Event))).pluginClass = plugin.FullName;
                // Both the event and the type table use FullName, so the string the event holds is
                // the key under which the type is found.
                game.pluginTypes[plugin.FullName] = plugin;
            }
            // The new game starts after registration, so the lamp on the first map is created with
            // the plugin.
            game.StartNewGame();
            return game;
        }

        [Fact]
        public void TheSampleLampFlickersOnDecideAndItsEventLightsIt()
        {
            var game = sampleGame();
            // Round the wall, then up beside the lamp at (5, 1).
            RoundTheWall(game);
            Press(game, KeyCode.RightArrow, 10);
            Press(game, KeyCode.UpArrow, 20);
            Press(game, KeyCode.RightArrow, 3);
            // Drops the text drawn while walking, so only the text of the talk is checked.
            Graphics.TakeDrawnText();
            Press(game, KeyCode.Z);
            var text = Graphics.TakeDrawnText();
            Assert.Contains("The lamp flickers.", text);
            // The lamp event's own script runs after the flicker and counts one lighting.
            Assert.Contains("The lamp burns brightly. It has been lit 1 times.", text);
        }

        [Fact]
        public void HooksRunInFrameOrderAndDestroyOnMapChange()
        {
            var game = sampleGame(typeof(Recorder));
            // One frame runs Start and then each per-frame hook once.
            game.Step();
            var house = game.catalog.getItemFromName("House", typeof(Map));
            // Moving to House at (1.5, 0, 1.5) and stepping leaves the Village, which destroys the
            // lamp's plugin last.
            game.mapScene.ReserveMapChange(house.guId, new Microsoft.Xna.Framework.Vector3(1.5f, 0, 1.5f), 0);
            game.Step();
            Assert.Equal(new[] { "Start Lamp", "BeforeUpdate", "Update", "FixedUpdate", "AfterDraw", "Destroy" }, Recorder.calls);
        }

        [Fact]
        public void ThePluginCommandCallsOnlyAttributedMethods()
        {
            var game = sampleGame(typeof(Recorder));
            game.Step();
            var lamp = Character(game, "Lamp");
            var script = new Script { trigger = Script.Trigger.TALK };
            foreach (var name in new[] { "Unmarked", "Mark" })
            {
                var command = new Script.Command { type = Script.Command.FuncType.PLUGIN };
                command.pushAttr(name);
                // Two plugin commands, Unmarked first and then Mark, each naming its method
                // through pushAttr.
                script.commands.Add(command);
            }
            var runner = new ScriptRunner(game.mapScene, lamp, script);
            runner.Run();
            // Run and one Update carry out the commands.
            runner.Update();
            Assert.Contains("Mark", Recorder.calls);
            Assert.DoesNotContain("Unmarked", Recorder.calls);
            // The plugin is handed the runner that called it.
            Assert.Same(runner, lamp.plugin.runner);
        }

        [Fact]
        public void AHookThatThrowsStopsItsScriptOnly()
        {
            var game = sampleGame(typeof(Failing));
            game.Step();
            game.Step();
            // Update is recorded once over two frames, so after the throw that plugin's hooks do
            // not run again, while the game itself keeps stepping.
            Assert.Equal(new[] { "Update" }, Recorder.calls);
        }

        [Fact]
        public void HelperTagsAreFoundInLowerCaseAndTheirContentsTaken()
        {
            var helper = new HelperClass();
            var tags = string.Join(Environment.NewLine, "Size(3,4)", "Color(Red)");
            Assert.Equal("color(red)", helper.GetTag(tags, "color"));
            // The tags are searched in lower case, so "color" finds color(red) and "Color" finds
            // nothing.
            Assert.Null(helper.GetTag(tags, "Color"));
            Assert.Equal("3,4", helper.GetTagContents(helper.GetTag(tags, "size")));
            // GetTagContents returns what lies inside the parentheses, "3,4", and an empty string
            // for a tag without any.
            Assert.Equal("", helper.GetTagContents("size"));
        }
    }
}
