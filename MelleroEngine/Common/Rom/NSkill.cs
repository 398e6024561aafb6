/*
 * Describes a skill as a catalog item: an Option block holds its target, its costs and where it
 * may be used, and two SkillEffect blocks hold what it does, one for allies and one for enemies.
 * The read-only properties only forward to option and the two effects. RomItem's JSON contract
 * leaves such properties out, so what is stored is the fields. Each SkillEffect has its own
 * EffectParamSettings, so the old-style values are switched per effect rather than per skill.
 * Condition lists are kept as Guids and turned into condition entries of value 1 only when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A skill: what it costs (option) and what it does to allies (friendEffect) and to enemies
    /// (enemyEffect).
    /// </summary>
    public class NSkill : RomItem
    {
        public class SuccessfulEffectSettings
        {
            [Flags]
            public enum ECallTypeFlags
            {
            }
        }

        public class Option
        {
            public TargetType target;
            public bool onlyForDown;
            public Guid commonExec;
            public int consumptionHitpoint;
            public int consumptionMagicpoint;
            public Guid consumptionItem;
            public int consumptionItemAmount;
            public bool availableInField = true;
            public bool availableInBattle = true;
        }

        // The old-style values count only while EffectParamSettings.UseOldEffectParam is set.
        public class SkillEffect
        {
            public int hitpoint;
            public int hitpointPercent;
            public int hitpoint_magicPercent;
            public int hitpoint_powerPercent;
            public string hitpointFormula = "";
            public int magicpoint;
            public int magicpointPercent;
            public Guid AttributeGuid;
            public List<Guid> EditRecoveryList = new List<Guid>();
            public List<Guid> EditAssignList = new List<Guid>();
            public EffectParamSettings EffectParamSettings = new EffectParamSettings();

            /// <summary>
            /// Each read builds a new list of new entries, so changing the result leaves
            /// EditRecoveryList as it was; edit the Guid list to change what is stored.
            /// </summary>
            public List<Hero.ConditionInfo> RecoveryList => EditRecoveryList.Select(x => new Hero.ConditionInfo { condition = x, value = 1 }).ToList();
            public List<Hero.ConditionInfo> AssignList => EditAssignList.Select(x => new Hero.ConditionInfo { condition = x, value = 1 }).ToList();

            // Whether the effect lifts a knocked-out condition, i.e. revives.
            public bool HasDeadCondition(Catalog catalog = null)
            {
                catalog = catalog ?? Catalog.sInstance;
                // A Guid that names no Condition, or a condition that is not a dead one, counts as
                // false; an empty list gives false.
                return EditRecoveryList.Any(x => (catalog.getItemFromGuid(x) as Condition)?.IsDeadCondition ?? false);
            }

            public void InitializeEffectParamSettings(GameSettings gs)
            {
                // friendEffect and enemyEffect each need this call, since each holds its own
                // settings.
                EffectParamSettings.UseOldEffectParam = true;
            }
        }

        public string description = "";
        [Localizable(LocalizableTargetKind.IndexedCollection, 1)]
        public FlavorTexts flavorTexts = new FlavorTexts();
        public Icon.Ref icon = new Icon.Ref();
        /// <summary>
        /// Created with the skill, which lets the forwarding properties below read option and the
        /// two effects without null checks.
        /// </summary>
        public Option option = new Option();
        public SkillEffect friendEffect = new SkillEffect();
        public SkillEffect enemyEffect = new SkillEffect();
        public Guid OptionDataMotionGuid;
        public string OptionDataMotion = "";
        public string StandByMotion = "";
        public bool UsePictBook = true;
        public Guid pictBookSkill;
        public Guid srcGuid;

        public NSkill() { }

        // A skill of an old ROM version; the new skill takes its Guid.
        public NSkill(Mellero.Engine.DataConverter.Skill skill)
        {
            // guId and srcGuid get the same value: the converted skill keeps the old identity and
            // records where it came from.
            guId = srcGuid = skill.guId;
            name = skill.name;
            description = skill.description;
            icon = skill.icon;
        }

        public string Description => description;
        public Icon.Ref Icon => icon;
        public SkillEffect FriendEffect => friendEffect;
        public SkillEffect EnemyEffect => enemyEffect;
        public Guid PictBookSkill => pictBookSkill;
        public int ConsumptionHitpoint => option.consumptionHitpoint;
        public int ConsumptionMagicpoint => option.consumptionMagicpoint;
        public Guid ConsumptionItem => option.consumptionItem;
        public int ConsumptionItemAmount => option.consumptionItemAmount;
        public bool AvailableInField => option.availableInField;
        public bool AvailableInBattle => option.availableInBattle;

        /// <summary>
        /// Being settable, this property is kept by RomItem's JSON contract and is written besides
        /// option.onlyForDown.
        /// </summary>
        public bool OnlyForDown
        {
            get { return option.onlyForDown; }
            set { option.onlyForDown = value; }
        }

        public string GetFlavorText(int index)
        {
            return flavorTexts[index];
        }

        // The cost in the index-th consumption status: 0 hit points, 1 magic points.
        public string GetConsumptionSPText(int index)
        {
            // Example: consumptionMagicpoint 12 with index 1 gives "12"; any index other than 0 or
            // 1 gives an empty string.
            switch (index)
            {
                case 0: return ConsumptionHitpoint.ToString();
                case 1: return ConsumptionMagicpoint.ToString();
                default: return "";
            }
        }
    }
}
