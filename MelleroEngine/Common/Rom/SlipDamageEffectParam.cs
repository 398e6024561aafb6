using System;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Damage (or healing) a condition does to the status StatusId every SlipDamageCycle steps,
    /// up to SlipDamageLimit.
    /// </summary>
    public class SlipDamageEffectParam : EffectParamBase
    {
        // Unnamed 0 is in battle.
        public enum SituationType
        {
            Map = 1,
        }

        // StepsCycle counts time, DistanceCycle the distance walked.
        public enum SlipDamageCycleType
        {
            StepsCycle,
            DistanceCycle,
        }

        public SituationType Situation;
        public Guid StatusId;
        public Condition.SlipDamageType SlipDamageType;
        public int SlipDamageParam;
        public int SlipDamageCycle;
        public SlipDamageCycleType MapSlipDamageCycle;
        public int SlipDamageLimit;
    }
}
