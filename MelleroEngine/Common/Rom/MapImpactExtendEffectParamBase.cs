/*
 * Extends the map effect ids with StampColorId, numbered after the base's 1 and 2.
 */
namespace Mellero.Common.Rom
{
    public class MapImpactExtendEffectParamBase : MapImpactEffectParamBase
    {
        public const int StampColorId = 3;
    }
}
