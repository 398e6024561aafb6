using System;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Marks a member whose texts are translated; an indexed collection takes its entries from
    /// StartIndex on, the ones before are translated elsewhere.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LocalizableAttribute : System.Attribute
    {
        public LocalizableTargetKind TargetKind;
        public int StartIndex;

        public LocalizableAttribute(LocalizableTargetKind targetKind, int startIndex = 0)
        {
            TargetKind = targetKind;
            StartIndex = startIndex;
        }
    }
}
