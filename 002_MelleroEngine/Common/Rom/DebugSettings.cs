namespace Mellero.Common.Rom
{
    public class DebugSettings
    {
    }
}
