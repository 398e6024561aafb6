using static XXSharpBrimeTix.MaterialInstance;
using static XXSharpBrimeTix.Material;
using static XXSharpZalvabexMath.Vector3;

namespace XXSharpBrimeTix
{
    class MaterialInfo
    {
        unsafe private brimeTix.mtlInfo* obj = null;

        /// <summary>
        /// Wraps the pointer as given, without taking ownership.
        /// </summary>
        unsafe public MaterialInfo(brimeTix.mtlInfo* @base)
        {
            obj = @base;
        }
    }
}
