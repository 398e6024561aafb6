/*
 * Callback signatures for map setup, reset, and terrain selection or update notifications.
 */
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public delegate void onMapInitialize(Map data);

    public delegate void onMapReset();

    public delegate void onTerrainSelectionChange();

    public delegate void onTerrainUpdate(bool allClusters = true);
}
