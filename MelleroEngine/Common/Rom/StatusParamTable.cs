using System;
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The value of each status at level 1 and what it gains per level.
    /// </summary>
    public class StatusParamTable
    {
        public class Entry
        {
            public Guid StatusId;
            public int baseValue;
            public int growth;
        }

        public List<Entry> entries = new List<Entry>();

        public int GetParam(Guid statusId, int level)
        {
            var entry = entries.FirstOrDefault(x => x.StatusId == statusId);
            return entry == null ? 0 : entry.baseValue + entry.growth * Math.Max(0, level - 1);
        }

        // Gives every status of the game an entry.
        public void Initialize(GameSettings gs)
        {
            foreach (var info in gs.CastStatusParamInfoList)
            {
                if (!entries.Any(x => x.StatusId == info.guId))
                    entries.Add(new Entry { StatusId = info.guId });
            }
        }
    }
}
