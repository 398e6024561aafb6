/*
 * Reads a line-based text input configuration into an InputProperty holding key bindings, each
 * tagged with a game state, plus six dead-zone values. The public Read checks that the file exists
 * and hands parsing to the private Read overload. It then reports the line numbers of rejected
 * lines in one comma-joined warning. Parsing is stateful: the version string, the DirectInput
 * flag, the dead zones and the current game state are instance fields kept across calls, so a
 * later read on the same instance starts from earlier values. Write always throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Mellero.Common;
using static Mellero.Common.Util;

using Mellero.Engine.Properties;

namespace Mellero.Engine
{
    public class TextInputConfigStreamer : IInputConfigStreamer
    {
        public string ver;
        public bool useDInput;
        /// <summary>
        /// A Deadzone line needs at least three whitespace-separated words: the keyword, a
        /// DeadzoneButtons name and the amount.
        /// </summary>
        const int MINIMUM_SETTING_AMOUNT = 3;
        const float DEFAULT_DEADZONE = 0.3f;
        public const string CONFIG_EXTENSION = ".cfg";
        /// <summary>
        /// Each dead zone starts at DEFAULT_DEADZONE and changes only when a valid Deadzone line
        /// names it, so any zone the file leaves out stays at 0.3.
        /// </summary>
        float deadZoneLeftThumb = DEFAULT_DEADZONE;
        float deadZoneRightThumb = DEFAULT_DEADZONE;
        float deadZoneLeftTrigger = DEFAULT_DEADZONE;
        float deadZoneRightTrigger = DEFAULT_DEADZONE;
        float deadZoneMouse = DEFAULT_DEADZONE;
        float deadZoneMouseWheel = DEFAULT_DEADZONE;

        /// <summary>
        /// Set by :WALK or :MENU header lines and applied to every binding line after it until the
        /// next header; before any header it holds the enum's default value.
        /// </summary>
        Input.GameState currentRegisterGameState;

        public InputProperty Read(string fileName, bool noWarning = false)
        {
            if(!file.exists(fileName))
            {
                //指定ファイルが存在しなくてもエラーとしない。デフォルトのセッティングで動かす。
                if (!noWarning)
                {
                    MessageBox.Show(String.Format(Mellero.Engine.Properties.Resources.str_WarnimgCantFindFile2, fileName), Mellero.Engine.Properties.Resources.str_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // A missing file still succeeds, with no bindings and all six dead zones at the
                // default, whether or not the warning was shown.
                return new InputProperty(new List<BindProperty>(), DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE, DEFAULT_DEADZONE);
            }

            var readResult = new List<BindProperty>();

            // Returns the line numbers of rejected lines; the same parser backs ValidateSetting.
            var errorLines = Read(fileName, readResult);

            if (errorLines.Count > 0 && !noWarning)
            {
                string errorLinesString = "";
                foreach(var error in errorLines)
                {
                    errorLinesString += error + ",";
                }
                if(errorLinesString.Length > 0)
                {
                    errorLinesString = errorLinesString.Remove(errorLinesString.Length - 1, 1);
                }
                // When GameMain supplies a DialogInvoker, the box is shown through its Invoke;
                // otherwise it is shown directly on the calling thread.
                if(GameMain.instance?.DialogInvoker != null)
                {
                    GameMain.instance.DialogInvoker.Invoke(new Action(()=> {
                        MessageBox.Show(String.Format(Mellero.Engine.Properties.Resources.str_WarnimgConfigFileLine, errorLinesString), Mellero.Engine.Properties.Resources.str_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }));
                }
                else
                {
                    MessageBox.Show(String.Format(Mellero.Engine.Properties.Resources.str_WarnimgConfigFileLine, errorLinesString), Mellero.Engine.Properties.Resources.str_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            // Dead zones come from the fields, so values set by an earlier read on this instance
            // carry over.
            return new InputProperty(readResult, deadZoneLeftThumb, deadZoneRightThumb, deadZoneLeftTrigger, deadZoneRightTrigger, deadZoneMouse, deadZoneMouseWheel);
        }

        /// <summary>
        /// Fills result with bindings and returns the 1-based numbers of rejected lines. Checks run
        /// in a fixed order, so a "Ver " or "Use DirectInput" line is taken before the blank,
        /// comment and header tests.
        /// </summary>
        List<int> Read(string fileName, List<BindProperty> result)
        {
            List<int> errorLines = new List<int>();

            BindPropertyGenerator generator = new BindPropertyGenerator();

            using (StreamReader sr = file.getStreamReader(fileName, Encoding.UTF8))
            {
                string line = string.Empty;
                int i = 0;

                // The counter i rises for every physical line, blank and comment lines included,
                // so the reported numbers match the file.
                while (sr.Peek() >= 0)
                {
                    i++;
                    line = sr.ReadLine();
                    if (line.StartsWith("Ver "))
                    {
                        // Keeps everything after the four-character prefix, e.g. "Ver 1.2" gives
                        // "1.2".
                        ver = line.Substring(4, line.Length-4);
                        continue;
                    }
                    // Any line with this prefix sets the flag, and nothing here sets it back to
                    // false.
                    if(line.StartsWith("Use DirectInput"))
                    {
                        useDInput = true;
                        continue;
                    }
                    //空行は問題無し
                    if (line == "")
                    {
                        continue;
                    }
                    //コメント行も無視
                    if (line.Length >= 2 && line[0] == '/' && line[1] == '/')
                    {
                        continue;
                    }

                    //状態受付開始
                    if (line.StartsWith(":WALK"))
                    {
                        currentRegisterGameState = Input.GameState.WALK;
                        continue;
                    }
                    else if (line.StartsWith(":MENU"))
                    {
                        currentRegisterGameState = Input.GameState.MENU;
                        continue;
                    }

                    if (line.StartsWith("Deadzone"))
                    {
                        // "Deadzone MOUSE 0.5" splits into three words; tabs and repeated spaces
                        // are ignored.
                        string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        int wordIndex = 1;

                        if (words.Length < MINIMUM_SETTING_AMOUNT)
                        {
                            errorLines.Add(i);
                            continue;
                        }
                        
                        DeadzoneButtons target = DeadzoneButtons.NONE;
                        // Enum names are compared case-sensitively with the second word; an
                        // unknown name leaves target at NONE and the line is reported.
                        foreach (DeadzoneButtons deadzoneButtonType in Enum.GetValues(typeof(DeadzoneButtons)))
                        {
                            if(deadzoneButtonType.ToString() == words[wordIndex])
                            {
                                target = deadzoneButtonType;
                            }
                        }

                        if(target == DeadzoneButtons.NONE)
                        {
                            errorLines.Add(i);
                            continue;
                        }
                        else
                        {
                            float amount = 0;

                            wordIndex++;
                            try
                            {
                                // Words after the third are ignored. Any exception from Util.Parse
                                // reports the line and leaves the dead zone unchanged.
                                amount = Util.Parse(words[wordIndex]);
                            }
                            catch (Exception)
                            {
                                errorLines.Add(i);
                                continue;
                            }
                            // Negative amounts become 0, e.g. -0.2 gives 0; no upper bound is
                            // applied here.
                            amount = amount < 0 ? 0 : amount;
                            switch (target)
                            {
                                case DeadzoneButtons.PAD_LEFT_THUMB:     deadZoneLeftThumb    = amount; break;
                                case DeadzoneButtons.PAD_RIGHT_THUMB:    deadZoneRightThumb   = amount; break;
                                case DeadzoneButtons.PAD_LEFT_TRIGGER:   deadZoneLeftTrigger  = amount; break;
                                case DeadzoneButtons.PAD_RIGHT_TRIGGER:  deadZoneRightTrigger = amount; break;
                                case DeadzoneButtons.MOUSE:              deadZoneMouse        = amount; break;
                                case DeadzoneButtons.MOUSE_WHEEL:        deadZoneMouseWheel   = amount; break;
                            }
                        }

                        continue;
                    }


                    // Every other line goes to the generator. Null means the line was not
                    // understood and is reported; otherwise each returned binding is added.
                    var results = generator.Generate(line);
                    if (results != null)
                    {
                        foreach (var res in results)
                        {
                            //GameStateを各行から読み込むのではなく、直前の:WALK、:MENUで設定した状態を適用する
                            var newbp = new BindProperty(res.InputProperties, res.Action, currentRegisterGameState, res.IsMousePressOnDown);
                            result.Add(newbp);
                        }
                        continue;
                    }
                    else
                    {
                        errorLines.Add(i);
                    }
                }
            }

            return errorLines;
        }

        /// <summary>
        /// Parses into a list that is thrown away and returns only the rejected line numbers, but
        /// ver, useDInput, the dead zones and the current state on this instance still change.
        /// </summary>
        public List<int> ValidateSetting(string fileName)
        {
            var readResult = new List<BindProperty>();

            return Read(fileName, readResult);
        }

        public void Write(string fileName, InputProperty inputProperty)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// The member names are the exact tokens accepted after "Deadzone".
        /// </summary>
        enum DeadzoneButtons
        {
            NONE = -1,
            PAD_LEFT_THUMB,
            PAD_RIGHT_THUMB,
            PAD_LEFT_TRIGGER,
            PAD_RIGHT_TRIGGER,
            MOUSE,
            MOUSE_WHEEL,
            AMOUNT
        }
    }
}
