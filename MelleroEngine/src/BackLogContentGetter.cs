/*
 * Builds the backlog text element's content by joining the stored backlog into one message entry.
 * GetContent calls JoinBackLog, which walks the system backlog records, converts each one with
 * CreateMessageEntry and adds the non-empty ones to a single entry, with an empty part between
 * them. The joined entry goes into result.MessageEntry with word wrapping turned on. In preview a
 * fixed placeholder is returned and no backlog data is read. CheckBackLogEmpty uses the same
 * conversion, so a record it reports empty is one JoinBackLog skips.
 */
using System;

using System.Text.RegularExpressions;
using SharpZalvabexMath;
using SharpBrimeTix;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.GameContentParser.CachedResult;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine
{
    namespace GameContentGetter
    {
        internal class BackLogContentGetter : AbstractContentGetter
        {
            internal BackLogContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
                : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail) { }

            protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
            {
                if (content.type == ContentType.BackLog)
                {
                    // バックログ

                    if (isPreview)
                    {
                        return "BackLogPreview";
                    }
                    else
                    {
                        // The backlog text travels in MessageEntry, not in the return value; this
                        // path still returns an empty string.
                        result.MessageEntry = JoinBackLog();
                        result.NeedWordWrap = true;
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                }
                return "";
            }

            static public MessageReader.MessageEntry JoinBackLog()
            {
                MessageReader.MessageEntry comd = new MessageReader.MessageEntry();

                foreach (BackLog r in GameMain.instance?.data.system.backLogs)
                {
                    MessageReader.MessageEntry log = CreateMessageEntry(r);
                    // Emptiness is judged on the converted entry, after the marker rewrite, not on
                    // the raw log text.
                    if (!log.isEmpty(true))
                    {
                        // The separator is added only once comd already has parts, so there is no
                        // leading blank, and three non-empty logs get two separators.
                        if (comd.parts.Count > 0)
                        {
                            comd.addCommand(new MessageReader.MessageEntry.MessageParts() { text = "" });
                        }
                        comd.addCommands(log);
                    }
                }
                comd.time = 32767; // 自動で消すときは無限表示
                return comd;
            }

            static public MessageReader.MessageEntry CreateMessageEntry(BackLog log)
            {
                // Example: \NPL[Ann]Hi\- becomes [Ann]\nHi. The lazy group stops at the first
                // closing bracket, the captured name is kept in brackets followed by a backslash-n
                // escape, and every \- is deleted.
                MessageReader.MessageEntry entry = new MessageReader.MessageEntry()
                {// NPL,NPR,NPCが描画に反映されてないので、直接処理を入れとく
                    text = Regex.Replace(log.text, @"\\NP[LCR]\[(.*?)\]", "[$1]\\n")
                           .Replace("\\-", ""), // []ルビとしゃべりポーズを取る
                };
                entry.separateByCommands(1.0f, Microsoft.Xna.Framework.Color.White);
                return entry;
            }

            static public bool CheckBackLogEmpty(BackLog log)
            {
                return CreateMessageEntry(log).isEmpty(true);
            }
        }
    }
}
