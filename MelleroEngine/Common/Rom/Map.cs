using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A map: a Width by Height grid of terrain cells (a height and a chip index each) and what
    /// is placed on it. Cell (x, z) is at index z * Width + x.
    /// </summary>
    public class Map : RomItem
    {
        // The built-in battle field used when no map serves as one.
        public static readonly Guid DEFAULT_3D_BATTLEBG = new Guid("6B0A6F2E-3C5D-4E81-9A47-0D2B8C91F5A3");

        // Every face of a cell shows the cell's chip.
        public enum AttribDir
        {
            NONE,
            CENTER,
            UP,
        }

        public enum CameraControlMode
        {
            NORMAL,
            VIEW,
            FirstPerson,
        }

        // What is drawn beyond the edge of the map.
        public enum OutsideType
        {
            BlackClear,
            MapDisplay,
            ImageDisplay,
            InfiniteMapDisplay,
        }

        // Unnamed 0 is a plain colour background.
        public enum BgType
        {
            MODEL = 1,
        }

        public class MapObjectBase
        {
            public Vector3 pos;
        }

        public class EventRef : MapObjectBase
        {
            public Guid guId;
            // Tells apart two placements of the same event; saved event states are keyed by it.
            public Guid UniqueGuid = Guid.NewGuid();
            public Guid guIdCast;
            public Vector3 rotate;
            public Vector3 scale = new Vector3(1, 1, 1);
            public bool floated;
            public bool savePosition;
            public bool Visibility = true;
            public bool UseGravity = true;
            public bool posyLoaded = true;
            public bool rotateLoaded = true;
        }

        public class MapObjectRef : MapObjectBase
        {
            public Guid guId;
            public Vector3 rotate;
            public Vector3 scale = new Vector3(1, 1, 1);
            public bool posyLoaded = true;
        }

        public class Place : MapObjectBase
        {
            // Unnamed 0 is an ordinary spot.
            public enum PlaceType
            {
                CAMERA = 1,
            }

            public int id;
            public string name = "";
            public PlaceType type;

            public Place(Map map)
            {
                if (map != null)
                    id = map.places.Count == 0 ? 0 : map.places.Max(x => x.id) + 1;
            }

            public void setType(PlaceType type)
            {
                this.type = type;
            }
        }

        // A stair on a cell: stat is a MapData.STAIR_STAT, height the steps per terrain unit.
        public class StairRef : MapObjectBase
        {
            public Guid gfxId;
            public int stat;
            public int height = 4;
        }

        public class SlopeStairsRef : StairRef
        {
            public enum Type
            {
                WALK,
            }

            public Type type;
        }

        public class Encount
        {
            public Guid enemy;
            public int weight = 1;
            public int minLevel = 1;
            public int maxLevel = 1;
        }

        // Where the enemies stand: EnemyLayoutsEveryNumber[n - 1] holds the places for n enemies.
        public class BattleLayout
        {
            public Vector3[][] EnemyLayoutsEveryNumber;
        }

        public class BattleSetting
        {
            public Guid battleBg;
            public int battleBgCenterX;
            public int battleBgCenterZ;
            public int maxMonsters = 3;
            public List<Encount> encounts = new List<Encount>();
            public BattleLayout layout;
            // Steps between encounters are drawn from min to max; percent is the chance then.
            public int encountMinSteps = 10;
            public int encountMaxSteps = 30;
            public int encountPercent = 100;

            public bool ContainsAvailableEncount(Catalog catalog)
            {
                return getAvailableEncounts(catalog).Count > 0;
            }

            // The encounters whose enemy is still in the catalog.
            public List<Encount> getAvailableEncounts(Catalog catalog)
            {
                return encounts.Where(x => catalog.getItemFromGuid(x.enemy) != null).ToList();
            }
        }

        // A battle setting that replaces the map's own inside areaRect.
        public class AreaBattleSetting : BattleSetting
        {
            public Guid guId = Guid.NewGuid();
            public string name = "";
            public bool enable = true;
            public Rectangle areaRect;
        }

        public class RenderParams
        {
            public Guid reflection;
            public Guid lut;
            public bool useDeferred;
        }

        public int Width;
        public int Height;
        public int[] heightMap = new int[0];
        public int[] attribMap = new int[0];
        public int mapHeightScaleFactor = 4;
        public Dictionary<int, Guid> chipList = new Dictionary<int, Guid>();
        public Dictionary<int, Guid> stairList = new Dictionary<int, Guid>();
        Dictionary<Guid, int> chipListRev;
        Dictionary<Guid, int> stairListRev;

        public List<EventRef> events = new List<EventRef>();
        public List<MapObjectRef> mapobjects = new List<MapObjectRef>();
        public List<MapObjectBase> localLights = new List<MapObjectBase>();
        public List<Place> places = new List<Place>();
        public List<StairRef> stairs = new List<StairRef>();
        public List<MapObjectBase> allMapObjects = new List<MapObjectBase>();

        public int MapNumber;
        public bool displayMapName = true;
        public bool allowWalkOuter;
        public OutsideType outsideType;
        public Rectangle mapDisplayRange;
        public int clusterSize = 16;
        public int textureResolution = 64;
        public bool receiveDecal = true;
        public float patternAnimInterval = 0.5f;
        public bool LOD0Only;

        public BattleSetting mapBattleSetting = new BattleSetting();
        // The music of battles on this map; Empty plays none.
        public Guid battleBgm;
        public Guid battleBgs;
        public List<AreaBattleSetting> areaBattleSettings = new List<AreaBattleSetting>();

        public Guid RenderSettings;
        public RenderParams renderParams = new RenderParams();
        public Guid skyModel;
        public Guid envEffectGuid;
        public Guid mapCamera;
        public CameraControlMode cameraModeForConvert;
        public ThirdPersonCameraSettings tpCamera;

        public int GameWorldWidth;
        public int GameWorldHeight;
        public int GameWorldMapStartX;
        public int GameWorldMapStartY;
        public Guid GameWorldMap;

        public Guid EnvEffectGuid
        {
            get { return envEffectGuid; }
            set { envEffectGuid = value; }
        }

        public bool InnerOfData(float x, float z)
        {
            return x >= 0 && z >= 0 && x < Width && z < Height;
        }

        int cellIndex(int x, int z, int[] cells)
        {
            int i = z * Width + x;
            return x >= 0 && z >= 0 && x < Width && i < cells.Length ? i : -1;
        }

        // outside is the height given for a cell outside the map.
        public int getTerrainHeight(int x, int z, int outside = 0)
        {
            int i = cellIndex(x, z, heightMap);
            return i < 0 ? outside : heightMap[i];
        }

        public void setTerrainHeight(int x, int z, int height)
        {
            if (heightMap.Length < Width * Height)
                Array.Resize(ref heightMap, Width * Height);
            int i = cellIndex(x, z, heightMap);
            if (i >= 0)
                heightMap[i] = height;
        }

        // The chip index of the cell, -1 outside the map.
        public int getTerrainAttrib(int x, int z, AttribDir dir = AttribDir.NONE)
        {
            int i = cellIndex(x, z, attribMap);
            return i < 0 ? -1 : attribMap[i];
        }

        public Dictionary<int, Guid> getChipList()
        {
            return chipList;
        }

        public Dictionary<int, Guid> getStairList()
        {
            return stairList;
        }

        // The reverse lists are kept beside the lists; whoever adds to one adds to both.
        public Dictionary<Guid, int> getChipListRev()
        {
            if (chipListRev == null)
                chipListRev = chipList.ToDictionary(x => x.Value, x => x.Key);
            return chipListRev;
        }

        public Dictionary<Guid, int> getStairListRev()
        {
            if (stairListRev == null)
                stairListRev = stairList.ToDictionary(x => x.Value, x => x.Key);
            return stairListRev;
        }

        public List<StairRef> getStairs()
        {
            return stairs;
        }

        public List<EventRef> getEvents()
        {
            return events;
        }

        public EventRef getEvent(int index)
        {
            return index < events.Count ? events[index] : null;
        }

        public List<MapObjectRef> getMapObjects()
        {
            return mapobjects;
        }

        // A new place with the next free id; snap puts it at the centre of its cell.
        public Place addPlace(float x, float y, float z, bool snap = true)
        {
            var place = new Place(this);
            place.pos = snap ? new Vector3((int)x + 0.5f, y, (int)z + 0.5f) : new Vector3(x, y, z);
            places.Add(place);
            allMapObjects.Add(place);
            return place;
        }

        // The display range set on the map, clamped to the map; the whole map when none is set.
        public Rectangle GetCalculatedDisplayRange()
        {
            if (mapDisplayRange.Width <= 0 || mapDisplayRange.Height <= 0)
                return new Rectangle(0, 0, Width, Height);
            int left = Math.Max(0, Math.Min(mapDisplayRange.X, Width - 1));
            int top = Math.Max(0, Math.Min(mapDisplayRange.Y, Height - 1));
            return new Rectangle(left, top, Math.Min(mapDisplayRange.Width, Width - left), Math.Min(mapDisplayRange.Height, Height - top));
        }

        public Rectangle GetCalculatedDisplayRange2()
        {
            return GetCalculatedDisplayRange();
        }

        // The map a battle on this map is fought on: the setting's own when it is a map, else this one.
        public Guid getBattleBg(Catalog catalog, BattleSetting setting)
        {
            if (setting != null && catalog.getItemFromGuid(setting.battleBg) is Map)
                return setting.battleBg;
            return guId;
        }

        // A background that is not a map (older data) becomes the built-in battle field.
        public static Guid doConvertBattleBg(Catalog catalog, Guid battleBg)
        {
            return catalog.getItemFromGuid(battleBg) is Map ? battleBg : DEFAULT_3D_BATTLEBG;
        }

        public bool isReadOnly()
        {
            return guId == DEFAULT_3D_BATTLEBG;
        }
    }
}
