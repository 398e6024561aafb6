using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A state a cast can be in (poison, sleep, knocked out, ...): what it stops, what it costs
    /// per turn or step, and what ends it.
    /// </summary>
    public class Condition : RomItem
    {
        // The conditions every game starts with: poison, sleep, paralysis, knocked out,
        // defenseless, confusion.
        public static readonly Guid[] predefinedConditions =
        {
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C01"),
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C02"),
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C03"),
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C04"),
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C05"),
            new Guid("5A93C0D4-71E2-4B8F-A0C6-3D2E8F1B4C06"),
        };

        public enum SlipDamageType
        {
            HpFLAT,
            Percent,
            fixed_value,
            present_value_rate,
            max_value_rate,
        }

        // What ends the condition.
        [Flags]
        public enum RecoveryType
        {
            Cancel = 1,
            afterTime = 2,
            afterSteps = 4,
        }

        // Once: a second infliction does nothing; Single: only one such condition at a time.
        public enum StackType
        {
            Once,
            Single,
        }

        public Icon.Ref icon = new Icon.Ref();
        public Guid model;
        public Color textColor = Color.White;
        public Color windowColor = Color.White;
        public Guid effect;
        public Guid MotionGuid;
        public string motion = "";
        public string messageForContinue = "";
        public string messageForFinished = "";
        public string messageForAlly = "";

        public StackType stack;
        public bool deadCondition;
        public bool actionDisabled;
        // Filter tags (as "#CommandSkill") of the battle commands the condition takes away.
        public string disabledBattleCommandTags = "";
        public bool attack;
        public TargetType attackTarget;
        public int damageValue;
        public int probabilityRate;
        public bool battleFinished;
        public int expRate;
        public List<Guid> EditReleaseConditionList = new List<Guid>();

        public bool slipDamage;
        public int battleSlipDamageCycle;
        public SlipDamageType battleSlipDamageType;
        public int battleSlipDamageParam;
        public int mapSlipDamageCycle;
        public SlipDamageType mapSlipDamageType;
        public int mapSlipDamageParam;
        public bool changeTrainOrder;
        public bool transparent;

        public EffectParamSettings EffectParamSettings = new EffectParamSettings();

        public string Motion
        {
            get { return motion; }
            set { motion = value; }
        }

        public int MapSlipDamageCycle => mapSlipDamageCycle;

        public bool IsDeadCondition => deadCondition;
        public Icon.Ref Icon => icon;

        public bool IsMapSlipDamage => EffectParamSettings.UseOldEffectParam
            ? slipDamage && mapSlipDamageCycle != 0
            : EffectParamSettings.GetAbnormalActionList().OfType<SlipDamageEffectParam>().Any(x => x.Situation == SlipDamageEffectParam.SituationType.Map && x.SlipDamageCycle != 0);

        // Conditions from before the effect list keep their own slip damage and map effects.
        public void InitializeEffectParamSettings(GameSettings gs)
        {
            EffectParamSettings.UseOldEffectParam = true;
        }
    }
}
