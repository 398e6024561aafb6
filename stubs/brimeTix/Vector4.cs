// SharpZalvabexMath.Vector4: named by the engine (an alias), no member used yet.
namespace SharpZalvabexMath
{
    public struct Vector4
    {
    }
}
