using System;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A map made ready for play: the map, its render settings and terrain queries. The drawing
    /// half lives with the engine.
    /// </summary>
    public partial class MapData
    {
        // How a stair cell slopes: toward which side it rises, or which corner a ridge/valley is on.
        public enum STAIR_STAT
        {
            NONE,
            POS_X,
            NEG_X,
            POS_Z,
            NEG_Z,
            RIDGE_POSZ_POSX,
            RIDGE_POSZ_NEGX,
            RIDGE_NEGZ_POSX,
            RIDGE_NEGZ_NEGX,
            VALLEY_POSZ_POSX,
            VALLEY_POSZ_NEGX,
            VALLEY_NEGZ_POSX,
            VALLEY_NEGZ_NEGX,
        }

        public Map mapRom;
        public RenderSettings renderSettings;
        public uint displayID;
        // Told (stage, steps done, steps in all) while the terrain is built.
        public Action<string, int, int> progressListener;
        int progressMax;
        int progressCount;

        public MapData(Action<string, int, int> progressListener)
        {
            this.progressListener = progressListener;
        }

        public void setRomWithoutGraphics(Map map)
        {
            mapRom = map;
            renderSettings = Catalog.sInstance?.getItemFromGuid<RenderSettings>(map.RenderSettings);
        }

        // The engine's half lets go of what it built.
        partial void destroyEngine();

        public void Destroy()
        {
            destroyEngine();
            mapRom = null;
            renderSettings = null;
        }

        public void reportMaxProgress(int max)
        {
            progressMax = max;
            progressCount = 0;
        }

        public void reportProgress(string stage)
        {
            progressCount++;
            progressListener?.Invoke(stage, progressCount, progressMax);
        }

        // In terrain units, as stored in the map.
        public float getTerrainHeight(int x, int z)
        {
            return mapRom.getTerrainHeight(x, z);
        }

        // The world height of the ground under (x, z).
        public float getAdjustedHeight(float x, float z)
        {
            return getTerrainHeight((int)Math.Floor(x), (int)Math.Floor(z)) / (float)mapRom.mapHeightScaleFactor;
        }

        // A stair graphic is one the map lists among its stair chips.
        public bool isStair(Guid gfxId)
        {
            return mapRom.getStairListRev().ContainsKey(gfxId);
        }

        public MapChip getTerrainInfo(int attrib)
        {
            return mapRom.getChipList().TryGetValue(attrib, out var guid) ? Catalog.sInstance?.getItemFromGuid<MapChip>(guid) : null;
        }
    }
}
