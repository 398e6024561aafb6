/*
 * Carries one on/off switch for a map effect that is chosen by its ParamId.
 */
namespace Mellero.Common.Rom
{
    public class MapImpactBoolParamEffectParam : MapImpactEffectParamBase
    {
        public bool Enabled;
    }
}
