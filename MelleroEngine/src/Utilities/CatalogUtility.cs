using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine.Utilities
{
    /// <summary>
    /// The running catalog's data, for code that holds no catalog.
    /// </summary>
    public static class CatalogUtility
    {
        public static GameSettings getGameSettings()
        {
            return Catalog.sInstance.getGameSettings();
        }
    }
}
