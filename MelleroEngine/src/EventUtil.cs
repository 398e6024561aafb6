using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public static class EventUtil
    {
        // The name new event sheets get.
        public static string newSheetName = "";
    }

    public static class VariableUtils
    {
        /// <summary>
        /// Gives every switch and variable that event sheets use by index but the definitions do
        /// not hold a global entry named prefix + index.
        /// </summary>
        public static void addUsingVariableIndexList(Catalog catalog, string prefix)
        {
            var defs = catalog.getGameSettings(true).varDefs;
            foreach (Event ev in catalog.getFilteredItemList(typeof(Event), true))
            {
                foreach (var cond in ev.sheetList.SelectMany(x => x.condList))
                {
                    if (!string.IsNullOrEmpty(cond.name))
                        continue;
                    if (cond.type == Event.Condition.Type.SWITCH)
                        add(defs, VariableDefs.VarType.SW, cond.index, prefix);
                    else if (cond.type == Event.Condition.Type.VARIABLE || cond.type == Event.Condition.Type.STRING_VARIABLE)
                        add(defs, VariableDefs.VarType.VAR, cond.index, prefix);
                }
            }
        }

        static void add(VariableDefs defs, VariableDefs.VarType type, int index, string prefix)
        {
            if (defs.getVariableEntry(Guid.Empty, type, index) == null)
                defs.addEntry(new VariableDefs.Entry { id = index, type = type, name = prefix + index });
        }
    }

    /// <summary>
    /// The motions a model offers under the names the game plays them by.
    /// </summary>
    public class MotionSet : ResourceItem
    {
        public class Item
        {
            public string name = "";
            // The motion's name inside the model, and the name it had in older projects.
            public string stackName = "";
            public string oldName = "";
            public ResourceRef<RomItem> motionResource = new ResourceRef<RomItem>();
        }

        // The motions the engine plays by itself.
        static readonly string[] sReservedMotionNames = { "wait", "walk", "run", "jumpup", "landing", "KO" };

        public List<Item> items = new List<Item>();

        public static bool isReservedMotionName(string name)
        {
            return sReservedMotionNames.Contains(name);
        }
    }
}
