/*
 * Carries one on/off switch for a map effect from the extended id set.
 */
namespace Mellero.Common.Rom
{
    public class MapImpactColorParamEffectParam : MapImpactExtendEffectParamBase
    {
        public bool Enabled;
    }
}
