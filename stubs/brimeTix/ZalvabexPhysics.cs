// Physics stand-in: the SharpZalvabexPhysics types 001 names.
namespace SharpZalvabexPhysics
{
    public class PhysicsNode
    {
    }
}
