namespace Mellero.Engine
{
    // The battle status of a character on the field map, kept in step with its hero.
    public interface IMapCharacterBattleStatus
    {
        void consistency();
    }
}
