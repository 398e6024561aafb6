/*
 * Holds one battle participant's name, base combat numbers, resistances, effect ids and three
 * status layers that GetStatus adds together. HitPoint and MagicPoint read and write a fourth
 * layer, the consumption values, under status ids taken from the current catalog's game settings.
 * Subclasses supply whether the character is a hero, its source cast and how it moves when
 * attacking.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// The statuses one character fights with. The *Base values come from the character itself;
    /// hit and magic points left are kept in battleStatusData under the game's HP and MP status ids.
    /// </summary>
    public abstract class BattleCharacterBase
    {
        /// <summary>
        /// Values spent during battle, kept apart from the base, equipment and condition layers.
        /// </summary>
        public class BattleStatusData
        {
            public StatusValue consumptionStatusValue = new StatusValue();
        }

        public string Name;
        public BattleStatusData battleStatusData = new BattleStatusData();
        public StatusValue baseStatusValue = new StatusValue();
        public StatusValue equipmentStatusValue = new StatusValue();
        public StatusValue conditionStatusValue = new StatusValue();

        public int MaxHitPointBase;
        public int MaxMagicPointBase;
        public int MaxDamageBase;
        public int AttackBase;
        public int ElementAttack;
        public int DefenseBase;
        public int PowerBase;
        public int MagicBase;
        public int VitalityBase;
        public int SpeedBase;
        public int EvasionBase;
        public int DexterityBase;
        public int CriticalBase;
        public int CriticalDamagePercentBase;
        public int CriticalEvasionPercentBase;

        public Guid AttackAttribute;
        public List<Hero.ConditionInfo> AttackCondition = new List<Hero.ConditionInfo>();
        /// <summary>
        /// Keyed by attack attribute Guid.
        /// </summary>
        public Dictionary<Guid, int> ResistanceAttackAttributeBase = new Dictionary<Guid, int>();
        public Dictionary<Guid, int> ResistanceAilmentStatus = new Dictionary<Guid, int>();
        public Guid AttackEffect;
        public Guid CriticalEffect;
        public Guid DeathEffect;

        /// <summary>
        /// Read on every access, so it follows whichever catalog is current; it is null while
        /// Catalog.sInstance is null.
        /// </summary>
        static GameSettings Settings => Catalog.sInstance?.getGameSettings();

        public int HitPoint
        {
            // Without settings both HitPoint and MagicPoint fall back to Guid.Empty as the key, so
            // they would share one entry.
            get { return battleStatusData.consumptionStatusValue.GetStatus(Settings?.maxHPStatusID ?? Guid.Empty); }
            set { battleStatusData.consumptionStatusValue.SetStatus(Settings?.maxHPStatusID ?? Guid.Empty, value); }
        }

        /// <summary>
        /// Equipment and conditions do not change this; it is the base value alone.
        /// </summary>
        public int MaxHitPoint => MaxHitPointBase;

        public int MagicPoint
        {
            get { return battleStatusData.consumptionStatusValue.GetStatus(Settings?.maxMPStatusID ?? Guid.Empty); }
            set { battleStatusData.consumptionStatusValue.SetStatus(Settings?.maxMPStatusID ?? Guid.Empty, value); }
        }

        // Weapon attack plus the character's power; 0 means it cannot hurt anyone.
        public int Attack => AttackBase + PowerBase;

        public abstract bool IsHero { get; }
        public abstract Hero Hero { get; }
        public abstract Cast GetSource();
        public abstract bool isMovableToForward(bool inAttack);
        public abstract bool isUseWalkInAttack();

        // The status named by key: the character's own value with equipment and conditions added.
        public int GetStatus(GameSettings gs, string key)
        {
            // The key is resolved through the passed settings on each call; an unknown key gives
            // 0.
            var info = gs.GetCastStatusParamInfo(key);
            if (info == null)
            {
                return 0;
            }
            // The three layers are plain integers added together; for example, base 10, equipment
            // 5 and a condition of -3 give 12.
            return baseStatusValue.GetStatus(info.guId) + equipmentStatusValue.GetStatus(info.guId) + conditionStatusValue.GetStatus(info.guId);
        }
    }
}
