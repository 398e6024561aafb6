/*
 * Describes one enemy in a battle: its monster data, a level and an optional layout position.
 * ToArray builds the enemies for a fight from monster GUIDs, looked up in a catalog, and lines up
 * optional layouts and levels with them by position.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class BattleEnemyInfo
    {
        private Cast monster;
        /// <summary>
        /// Only the Layout setter sets this, so an assigned zero vector can be told apart from a
        /// layout that was never set.
        /// </summary>
        private bool layout_valid;
        private Vector3 layout;
        private int level = 1;
        public EnemyParty enemyParty;

        public BattleEnemyInfo(Cast inMonster, int inLevel = -1)
        {
            monster = inMonster;
            // -1 means "use the monster's own level", or 1 when there is no monster; for example,
            // a cast of level 5 with no inLevel gives 5.
            level = inLevel == -1 ? (inMonster != null ? inMonster.level : 1) : inLevel;
        }

        public System.Guid Id
        {
            get
            {
                // Guid.Empty when there is no monster.
                return monster?.guId ?? System.Guid.Empty;
            }
        }

        public int Level
        {
            get
            {
                return level;
            }

            set
            {
                level = value;
            }
        }

        public Vector3 Layout
        {
            get
            {
                return layout;
            }

            set
            {
                layout_valid = true;
                layout = value;
            }
        }

        public int EncountType
        {
            get
            {
                // -1 when there is no monster.
                return monster?.EncountType ?? -1;
            }
        }

        public bool IsLayoutValid()
        {
            return layout_valid;
        }

        /// <summary>
        /// Layouts and levels are matched to the input index, not the output index; for example, if
        /// inList[1] is not a Cast, the output has two entries and the third GUID still gets
        /// inLayouts[2].
        /// </summary>
        public static BattleEnemyInfo[] ToArray(Catalog catalog, System.Guid[] inList, Vector3[] inLayouts = null, int[] inLevels = null)
        {
            List<BattleEnemyInfo> ret = new List<BattleEnemyInfo>();

            // 敵パーティ情報を作成
            for (int i = 0; i < (inList != null ? inList.Length : 0); i++)
            {
                Cast item = catalog.getItemFromGuid(inList[i]) as Cast;
                if (item != null)
                {
                    BattleEnemyInfo info = new BattleEnemyInfo(item);
                    if (inLayouts != null && i < inLayouts.Length)
                    {
                        info.Layout = inLayouts[i];
                    }
                    if (inLevels != null && i < inLevels.Length)
                    {
                        info.Level = inLevels[i];
                    }
                        
                    ret.Add(info);
                }
            }

            return ret.ToArray();
        }
    }
}
