using System;

namespace Mellero.Common.Rom
{
    // Gives the user Percent of the damage done to the status TargetId.
    public class DamageDrainEffectParam : EffectParamBase
    {
        public Guid TargetId;
        public int Percent;

        public override EffectType Type => EffectType.DamageDrain;
    }
}
