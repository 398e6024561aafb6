using System;
using System.Collections.Generic;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// User tags: words in an item's tag text, "#fire #water", split at spaces, commas and line
    /// breaks. Tags collects every tag the catalog's items use.
    /// </summary>
    public class TagDataManager
    {
        static readonly char[] sSeparators = { ' ', '\u3000', '\t', '\r', '\n', ',' };

        public List<string> Tags = new List<string>();

        /// <summary>
        /// The words of text; removeSharp drops their leading '#', and without allowMinus words
        /// starting with '-' (exclude rules) are left out.
        /// </summary>
        public static List<string> ParseTag(string text, bool removeSharp, bool allowMinus)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(text))
                return result;
            foreach (var word in text.Split(sSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!allowMinus && word.StartsWith("-"))
                    continue;
                result.Add(removeSharp ? word.TrimStart('#') : word);
            }
            return result;
        }

        public void CollectItemTags(RomItem item)
        {
            foreach (var tag in ParseTag(item.tags, true, false))
            {
                if (tag != "" && !Tags.Contains(tag))
                    Tags.Add(tag);
            }
        }
    }
}
