namespace Mellero.Common.Rom
{
    /// <summary>
    /// One effect of an item, skill or condition. ParamId is the id a settings lookup finds it by.
    /// </summary>
    public class EffectParamBase
    {
        // Unnamed 0: effects found through their own lookups.
        public enum EffectType
        {
            SimpleStatusChange = 1,
            Formula,
            SkillAttribute,
            DamageDrain,
            ImpactEquipment,
        }

        public int ParamId;

        public virtual EffectType Type => 0;
    }
}
