using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A fixed group of enemies met together; entry i of each list belongs to EnemyCasts[i].
    /// </summary>
    public class EnemyParty : RomItem
    {
        public class EditParam
        {
            public List<Guid> EnemyCasts = new List<Guid>();
            public int[] EnemyLevels;
            public Vector3[] EnemyLayouts;
        }

        public EditParam editParam = new EditParam();
        public bool UseMapBattleBg = true;
        public Guid battleBg;
        public Guid ShareBattleEventsGuid;

        // The setting with the party's own battle field in place of the map's.
        public Map.BattleSetting DoOverride(Map.BattleSetting setting)
        {
            return new Map.BattleSetting
            {
                battleBg = battleBg,
                battleBgCenterX = setting?.battleBgCenterX ?? 0,
                battleBgCenterZ = setting?.battleBgCenterZ ?? 0,
                maxMonsters = setting?.maxMonsters ?? 0,
                encounts = setting?.encounts ?? new List<Map.Encount>(),
                layout = setting?.layout,
                encountMinSteps = setting?.encountMinSteps ?? 0,
                encountMaxSteps = setting?.encountMaxSteps ?? 0,
                encountPercent = setting?.encountPercent ?? 0,
            };
        }
    }
}
