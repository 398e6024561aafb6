using System;

namespace Mellero.Common.Rom
{
    // Forbids the items matching TargetTags in the equipment slot Id.
    public class UseTagEquipmentImpactEffectParam : EffectParamBase
    {
        public Guid Id;
        public string TargetTags = "";

        public override EffectType Type => EffectType.ImpactEquipment;
    }
}
