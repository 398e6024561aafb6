using System;
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Common
{
    /// <summary>
    /// The game's declared switches and variables. An entry with an event Guid is local to that event.
    /// </summary>
    public class VariableDefs
    {
        public enum VarType
        {
            SW,
            VAR,
            DOUBLE,
        }

        public class Entry
        {
            public int id;
            public string name = "";
            public VarType type;
            public Guid evGuid;
            public string path = "";

            public bool isLocal()
            {
                return evGuid != Guid.Empty;
            }
        }

        public List<Entry> entries = new List<Entry>();
        public bool loaded;

        public IEnumerable<Entry> getVariableEntries()
        {
            return entries;
        }

        public Entry getVariableEntry(Guid evGuid, string name)
        {
            return entries.FirstOrDefault(x => x.evGuid == evGuid && x.name == name);
        }

        // The event's own entry with this id comes before a global one.
        public Entry getVariableEntry(Guid evGuid, VarType type, int id)
        {
            return entries.Where(x => x.type == type && x.id == id && (x.evGuid == evGuid || x.evGuid == Guid.Empty))
                .OrderBy(x => x.evGuid == Guid.Empty).FirstOrDefault();
        }

        public int getUniqueID(Guid evGuid)
        {
            return entries.Where(x => x.evGuid == evGuid).Select(x => x.id + 1).DefaultIfEmpty(0).Max();
        }

        public void addEntry(Entry entry)
        {
            entries.Add(entry);
        }
    }
}
