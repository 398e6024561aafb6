namespace Mellero.Engine
{
    /// <summary>
    /// The kind of game content a layout text tag asks for; each has its own content getter.
    /// </summary>
    public enum ContentCategory
    {
        Game,
        PartyCast,
        CurrentPartyCast,
        ReservePartyCast,
        CurrentCast,
        SaveData,
        CurrentSaveData,
        Item,
        CurrentItem,
        Skill,
        CurrentSkill,
        Equipment,
        Dictionary,
        CurrentDictionary,
        ItemDictionary,
        CurrentItemDictionary,
        SkillDictionary,
        CurrentSkillDictionary,
        Shop,
        SelectShop,
        Event,
        BackLog,
        Battle,
        InputConfig,
    }
}
