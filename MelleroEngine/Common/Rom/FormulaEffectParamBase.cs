using System;

namespace Mellero.Common.Rom
{
    // A formula whose result changes the status TargetId.
    public class FormulaEffectParamBase : EffectParamBase
    {
        public Guid TargetId;
        public string RawFormula = "";

        public string Formula => RawFormula;

        public override EffectType Type => EffectType.Formula;
    }
}
