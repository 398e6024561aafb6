namespace Mellero.Common.Rom
{
    // The kinds of item a list shows.
    public enum ItemType
    {
        NORMAL,
        Expendable,
        CONSUM,
        SELL,
        Skill,
        WEAPON,
        ARMOR,
        SHIELD,
        HELMET,
        ACCESSORY,
        ARROW,
        ARMOR1,
        ARMOR2,
        ARMOR3,
        ARMOR4,
        ARMOR_NECK,
        ARMOR_ALL,
    }
}
