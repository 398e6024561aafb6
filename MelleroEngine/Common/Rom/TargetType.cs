/*
 * NSkill.Option.target holds one of these; no member sets a number, so each value is its position
 * from zero.
 */
namespace Mellero.Common.Rom
{
    // Who a skill or an item reaches.
    public enum TargetType
    {
        TargetMyself,
        TargetOnlyMe,
        ExceptMe,
        TargetAll,
        /// <summary>
        /// TargetSelected0 to TargetSelected7 have values 4 to 11.
        /// </summary>
        TargetSelected0,
        TargetSelected1,
        TargetSelected2,
        TargetSelected3,
        TargetSelected4,
        TargetSelected5,
        TargetSelected6,
        TargetSelected7,
        SINGLE_ALLY,
        SINGLE_ENEMY,
        AllMembers,
        AllMembersNotEquipped,
        All,
        friendAll,
        enemyAll,
        anyAll,
        Event,
    }
}
