using System;

namespace Mellero.Common.Rom
{
    // Names another item, such as the common event a skill runs; KeepLayout leaves the menu open.
    public class ReferenceIdEffectParam : EffectParamBase
    {
        public Guid RefId;
        public bool KeepLayout;
    }
}
