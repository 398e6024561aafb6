/*
 * Answers typed queries over one effect list by filtering it with OfType or with each entry's
 * virtual Type. Most lookups return lazy sequences, or the first match and null when there is
 * none; CreateEffectParamList and GetAttachConditionList build new lists.
 * Condition.IsMapSlipDamage reads GetAbnormalActionList only when UseOldEffectParam is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The effects of an item, skill or condition. Data from before the effect list keeps
    /// UseOldEffectParam and its owner's own values.
    /// </summary>
    public class EffectParamSettings
    {
        public bool UseOldEffectParam;
        public List<EffectParamBase> EffectParamList = new List<EffectParamBase>();
        public List<Guid> attachConditions = new List<Guid>();

        public IEnumerable<ConsumptionStatusChangeEffectParam> GetConsumptionStatusValueChangeEffectParamList()
        {
            return EffectParamList.OfType<ConsumptionStatusChangeEffectParam>();
        }

        // The effects other than status changes.
        public IEnumerable<EffectParamBase> GetEtcEffectParamList()
        {
            // Lazy: the filter runs again on each enumeration, so entries added later show up, and
            // subclasses of either excluded type are excluded too.
            return EffectParamList.Where(x => !(x is StatusChangeEffectParam) && !(x is ConsumptionStatusChangeEffectParam));
        }

        public StatusChangeEffectParam GetStatusChangeEffectParam(Guid statusId)
        {
            // When a status appears twice the first entry wins; null when it is absent.
            return EffectParamList.OfType<StatusChangeEffectParam>().FirstOrDefault(x => x.StatusId == statusId);
        }

        public ReferenceIdEffectParam GetReferenceIdEffectParam(int paramId)
        {
            return EffectParamList.OfType<ReferenceIdEffectParam>().FirstOrDefault(x => x.ParamId == paramId);
        }

        public EffectParamBase GetMapImpactEffectParam(int paramId)
        {
            return EffectParamList.OfType<MapImpactEffectParamBase>().FirstOrDefault(x => x.ParamId == paramId);
        }

        public IEnumerable<EffectParamBase> GetAbnormalActionList()
        {
            return EffectParamList.OfType<SlipDamageEffectParam>();
        }

        // Old-style settings list no effects unless withOldEffectParam is set.
        public List<EffectParamBase> CreateEffectParamList(EffectParamBase.EffectType type, bool withOldEffectParam)
        {
            // Entries whose class does not override Type report 0 and never match any named type;
            // ConsumptionStatusChangeEffectParam is one of them.
            if (UseOldEffectParam && !withOldEffectParam)
                return new List<EffectParamBase>();
            return EffectParamList.Where(x => x.Type == type).ToList();
        }

        public List<Hero.ConditionInfo> GetAttachConditionList()
        {
            // Every attached condition gets value 1, and a Guid listed twice yields two entries.
            return attachConditions.Select(x => new Hero.ConditionInfo { condition = x, value = 1 }).ToList();
        }
    }
}
