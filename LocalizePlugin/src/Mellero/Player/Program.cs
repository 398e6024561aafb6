using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LocalizePlugin;
using Mellero.Common;
using Mellero.Engine;
using Mellero.Player.Properties;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Player
{
    /// <summary>
    /// Plays the game in the folder given as the argument. Keys come from standard input, one
    /// KeyCode name a line; the text each frame draws goes to standard output whenever it changes.
    /// The player ends when the game exits or, once every key read has been pressed, at the end of
    /// standard input. With TEST_PLAY before the folder it plays in test play, beside the debug
    /// window.
    /// </summary>
    static class Program
    {
        const string CATALOG_FILE = "catalog.json";
        const string TEST_PLAY = "--testplay";

        static readonly ConcurrentQueue<KeyCode> keys = new ConcurrentQueue<KeyCode>();
        static volatile bool inputEnded;

        [STAThread]
        static int Main(string[] args)
        {
            bool testPlay = args.Length == 2 && args[0] == TEST_PLAY;
            if (args.Length != (testPlay ? 2 : 1))
            {
                Console.Error.WriteLine("usage: MelleroPlayer [" + TEST_PLAY + "] <game folder>");
                return 2;
            }
            var folder = Path.GetFullPath(args[args.Length - 1]);
            var path = Path.Combine(folder, CATALOG_FILE);
            if (!File.Exists(path))
            {
                Console.Error.WriteLine(Resources.str_WarningCantFindFile, path);
                return 1;
            }

            var catalog = new Catalog(true);
            try
            {
                using (var stream = File.OpenRead(path))
                    catalog.load(stream, Catalog.OVERWRITE_RULES.OVERWRITE);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(Resources.str_WarningBrokenFile, path);
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            // Resource paths in the catalog are relative to the game folder, also while it is
            // converted (old character sheets are rewritten there); saves go beside them.
            Directory.SetCurrentDirectory(folder);
            // A catalog saved by an older version is brought up to date before it is played.
            DataConverter.doConvert(catalog);
            // LocalizeData keeps its languages as neutral cultures: "fr-FR" plays the "fr" texts.
            if (LocalizeData.ExistsInCatalog(catalog))
                catalog = new LocalizedCatalog(catalog).ApplyLocalization(CultureInfo.CurrentUICulture.Name.Split('-')[0]);

            GameDataManager.sSaveDir = Path.Combine(folder, "save");

            var game = new GameMain(catalog);
            if (testPlay)
            {
                game.IsTestPlayMode = true;
                game.debugDialog = new DebugDialog(Resources.str_Debug_EventSwitchOff, Resources.str_Debug_EventSwitchOn);
                game.debugDialog.Show();
            }
            new Thread(ReadKeys) { IsBackground = true }.Start();

            List<string> shown = null;
            bool pushed = false;
            game.Run(() =>
            {
                var text = Graphics.TakeDrawnText();
                if (shown == null || !text.SequenceEqual(shown))
                {
                    foreach (var line in text)
                        Console.WriteLine(line);
                    Console.WriteLine();
                    shown = text;
                }
                // A key is pressed every other frame at most, so the same key twice is two presses.
                if (!pushed && keys.TryDequeue(out var key))
                {
                    SharpZalvabexIO.Controller.pushKey((int)key);
                    pushed = true;
                }
                else
                {
                    pushed = false;
                    if (inputEnded && keys.IsEmpty)
                        game.Exit();
                }
            });
            // The debug window is closed here, on its own thread: left to the finalizers at exit, its
            // tool strip lays itself out with fonts already freed, and the player crashes.
            game.debugDialog?.Dispose();
            return 0;
        }

        static void ReadKeys()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Enum.TryParse(line.Trim(), out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key))
                    keys.Enqueue(key);
                else if (line.Trim() != "")
                    Console.Error.WriteLine("unknown key: " + line);
            }
            inputEnded = true;
        }
    }
}
