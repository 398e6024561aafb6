using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// Message text: wrapping it into lines that fit a width, and message entries, the text of one
    /// message split into parts at its speaker (name plate) commands.
    /// </summary>
    public class MessageReader
    {
        /// <summary>
        /// Splits at line breaks, then wraps each line where it would pass width at the given
        /// scale: after the last space that still fits, or else after the last character that
        /// fits. A line keeps at least one character. A width of 0 or less only splits at breaks.
        /// </summary>
        public static string[] SplitStringInnerWidth(string text, int width, TextDrawer textDrawer, float scale, SharpBrimeTix.Font font)
        {
            var lines = new List<string>();
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                var rest = line;
                while (width > 0 && rest.Length > 1 && textDrawer.MeasureString(font, rest).X * scale > width)
                {
                    int length = rest.Length - 1;
                    while (length > 1 && textDrawer.MeasureString(font, rest.Substring(0, length)).X * scale > width)
                    {
                        length--;
                    }
                    int space = rest.LastIndexOf(' ', length);
                    if (space > 0)
                    {
                        length = space + 1;
                    }
                    lines.Add(rest.Substring(0, length));
                    rest = rest.Substring(length);
                }
                lines.Add(rest);
            }
            return lines.ToArray();
        }

        public class MessageEntry
        {
            /// <summary>
            /// A run of message text and the speaker shown on the name plate while it is shown.
            /// </summary>
            public class MessageParts
            {
                public string text = "";
                public string namePlateString = "";
            }

            // \NPL[name], \NPC[name] and \NPR[name] set the speaker (plate on the left, centre or
            // right) from there on.
            static readonly Regex sNamePlateCommand = new Regex(@"\\NP[LCR]\[(.*?)\]");

            public string text;
            // How long the message stays before it closes by itself.
            public float time;
            public List<MessageParts> parts = new List<MessageParts>();
            // The colour the parts are drawn in; current is the part on screen, moved on by the
            // window as the message proceeds.
            internal Color color = Color.White;
            internal int lineOffset;
            internal int current;

            public MessageEntry(SharpBrimeTix.Font font = null)
            {
            }

            /// <summary>
            /// Rebuilds parts from text: a part starts at each name plate command. In part text
            /// "\n" is a line break and "\-" (a pause in the talking) shows nothing. Text before
            /// the first command makes a part only when it is not empty.
            /// </summary>
            public void separateByCommands(float scale, Color color)
            {
                this.color = color;
                parts.Clear();
                var namePlate = "";
                int start = 0;
                foreach (Match command in sNamePlateCommand.Matches(text))
                {
                    AddPart(text.Substring(start, command.Index - start), namePlate);
                    namePlate = command.Groups[1].Value;
                    start = command.Index + command.Length;
                }
                AddPart(text.Substring(start), namePlate);
            }

            void AddPart(string partText, string namePlate)
            {
                partText = partText.Replace("\\n", "\n").Replace("\\-", "");
                if (partText != "" || namePlate != "")
                {
                    parts.Add(new MessageParts() { text = partText, namePlateString = namePlate });
                }
            }

            /// <summary>
            /// True when no part has text; with ignoreWhiteSpace, blank text counts as none.
            /// </summary>
            public bool isEmpty(bool ignoreWhiteSpace)
            {
                return parts.TrueForAll(part => ignoreWhiteSpace ? string.IsNullOrWhiteSpace(part.text) : part.text == "");
            }

            public void addCommand(MessageParts part)
            {
                parts.Add(part);
            }

            public void addCommands(MessageEntry entry)
            {
                parts.AddRange(entry.parts);
            }

            /// <summary>
            /// The part on screen, or the last part once the message has gone past its end; null
            /// with no parts.
            /// </summary>
            public MessageParts getCurrentPartOrLastPart()
            {
                if (parts.Count == 0)
                {
                    return null;
                }
                return parts[System.Math.Min(current, parts.Count - 1)];
            }

            public void SetLineOffset(int lineOffset)
            {
                this.lineOffset = lineOffset;
            }
        }
    }
}
