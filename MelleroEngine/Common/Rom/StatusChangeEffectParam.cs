using System;

namespace Mellero.Common.Rom
{
    // Changes a status while the item is held or used.
    public class StatusChangeEffectParam : EffectParamBase
    {
        public Guid StatusId;
        public int ChangeParam;
        public Util.StatusChangeType ChangeType;

        public override EffectType Type => EffectType.SimpleStatusChange;
    }
}
