/*
 * An empty preset type whose nested settings class has no members.
 */
namespace Mellero.Common.Rom
{
    public class BasePreset
    {
        public class BasePresetSettings
        {
        }
    }
}
