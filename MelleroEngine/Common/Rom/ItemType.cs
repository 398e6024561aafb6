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
        ARMOR4,
        ARMOR_ALL,
    }
}
