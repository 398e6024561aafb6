using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    public class BattleCharacterPosition
    {
        // The centre of the built-in battle field, where its ground is at height 0.
        public static readonly Vector3 DEFAULT_BATTLE_FIELD_CENTER = Vector3.Zero;
    }
}
