/*
 * The kinds a cast can be; a new Cast defaults to Hero, the first.
 */
namespace Mellero.Common.Rom
{
    public enum CastType
    {
        Hero,
        Monster,
        HeroAndMonster,
        BreakTerrain,
        PLAYER,
        NPC,
        OBJECT,
        ENEMY,
        buff,
        debuff,
        heal,
        remove,
    }
}
