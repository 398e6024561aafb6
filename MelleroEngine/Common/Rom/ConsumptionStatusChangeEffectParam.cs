using System;

namespace Mellero.Common.Rom
{
    // Heals (or spends) the consumption status Id; a percent change is taken of BaseStatusId.
    public class ConsumptionStatusChangeEffectParam : EffectParamBase
    {
        public Guid Id;
        public Guid BaseStatusId;
        public int ChangeParam;
        public Util.StatusChangeType ChangeType;
    }
}
