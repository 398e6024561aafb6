using System;

namespace Mellero.Common
{
    /// <summary>
    /// One rule of a tag filter: a tag that names a TagTypes member (any case) filters on that
    /// property, any other tag on the user tags. IsMinusTag makes it an exclude rule.
    /// </summary>
    public class FilterTagProperty
    {
        public enum TagTypes
        {
            User,
            Found,
            AvailableField,
            AvailableBattle,
            CastTypeBuff,
            CastTypeDebuff,
            CastTypeHeal,
            CastTypeRemove,
            CommandFolder,
            CommandAttack,
            CommandGuard,
            CommandFlee,
            CommandItem,
            CommandSkill,
            CommandEquip,
            CommandOriginal,
            CommandCharge,
        }

        public string Tag { get; }
        public bool IsMinusTag { get; }
        public TagTypes TagType { get; }

        public FilterTagProperty(string tag, bool isMinusTag)
        {
            Tag = tag;
            IsMinusTag = isMinusTag;
            TagType = Enum.TryParse(tag, true, out TagTypes type) && !int.TryParse(tag, out _) ? type : TagTypes.User;
        }
    }
}
