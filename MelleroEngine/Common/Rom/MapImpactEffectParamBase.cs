namespace Mellero.Common.Rom
{
    // An effect a condition has on the map, found by its ParamId.
    public class MapImpactEffectParamBase : EffectParamBase
    {
        public const int ChangeTrainOrderId = 1;
        public const int TransparentId = 2;
    }
}
