/*
 * Keeps a raw native material info pointer exactly as passed to the constructor, with no null
 * check.
 */
using static SharpBrimeTix.MaterialInstance;
using static SharpBrimeTix.Material;
using static SharpZalvabexMath.Vector3;

namespace SharpBrimeTix
{
    class MaterialInfo
    {
        unsafe private brimeTix.mtlInfo* obj = null;

        unsafe public MaterialInfo(brimeTix.mtlInfo* @base)
        {
            obj = @base;
        }
    }
}
