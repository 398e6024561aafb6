/*
 * Material groups as int codes; Count, at six, equals the number of groups before it.
 */
namespace SharpBrimeTix
{
    public enum MATERIALGROUP : int
    {
        Opaque = 0,
        Unlit = 1,
        SkyBox = 2,
        Translucent = 3,
        Gizmo = 4,
        Overlay = 5,
        Count = 6

    }
}
