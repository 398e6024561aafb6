using System;

namespace Mellero.Common.Rom
{
    // The attribute a skill hits with; WeaponAttributeId stands for the user's weapon attribute.
    public class SkillAttributeEffectParam : EffectParamBase
    {
        public static readonly Guid WeaponAttributeId = new Guid("9D4E2B71-5A08-4C3F-B6E2-7F1A0C83D5E9");

        public Guid Id;

        public override EffectType Type => EffectType.SkillAttribute;
    }
}
