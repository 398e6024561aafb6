using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// A command a battle offers a character (attack, guard, skills, items, ...).
    /// </summary>
    public class BattleCommand : RomItem
    {
        public enum CommandType
        {
            Attack,
            Guard,
            Charge,
            Skill,
            Magic,
            Item,
            Potential,
            Equip,
            Flee,
            Called,
            Customized,
        }

        public CommandType type;
    }
}
