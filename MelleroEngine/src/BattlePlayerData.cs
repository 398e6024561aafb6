using Mellero.Common.GameData;

namespace Mellero.Engine
{
    /// <summary>
    /// A party member as a battle shows it.
    /// </summary>
    public class BattlePlayerData
    {
        public Hero Hero;
        public string Name;
    }
}
