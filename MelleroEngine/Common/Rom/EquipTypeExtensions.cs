namespace Mellero.Common.Rom
{
    public static class EquipTypeExtensions
    {
        // The item list an equipment slot of this type offers.
        public static ItemType EquipTypeToItemType(this EquipParamInfo.EquipType type)
        {
            return type == EquipParamInfo.EquipType.Weapon ? ItemType.WEAPON : ItemType.SHIELD;
        }
    }
}
