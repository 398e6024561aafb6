// Input device stand-in: the native half of SharpZalvabexIO. Opens no device.
namespace SharpZalvabexIO
{
    public static class IO
    {
    }

    internal static unsafe class OnBeGCollectedEvent
    {
        public static zalvabexIO.Controller* CreateIOController() => null;
    }
}
