using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// A graphic placed in the world (model, particle, animation set) with its collision settings.
    /// </summary>
    public class GfxResourceBase : ResourceItem
    {
        public class InternalCollision
        {
            public CollisionInfo.Shape shape;
            public Vector3 size = new Vector3(1, 1, 1);
            public Vector3 position;
            public int axis;
            public ResourceRef<RomItem> mesh = new ResourceRef<RomItem>();
            public Guid terrainRef;

            public SharpZalvabexMath.Matrix4 getOffsetMatrix(SharpZalvabexMath.Vector3 scale)
            {
                return SharpZalvabexMath.Matrix4.translate(position.X * scale.x, position.Y * scale.y, position.Z * scale.z);
            }
        }

        // The distances at which a model drops to its next level of detail.
        public class LODSettings
        {
            public List<float> thresholds = new List<float>();

            // lod0Only keeps the model at full detail at any distance.
            public void ApplyLODThreshold(SharpBrimeTix.ModelInstance model, SharpBrimeTix.ModelData data, bool lod0Only = false)
            {
                model.setLODThreshold(lod0Only ? new float[0] : thresholds.ToArray());
            }
        }

        public ResourceRef<ResourceItem> gfxResourceId = new ResourceRef<ResourceItem>();
        public LODSettings LODSet = new LODSettings();
        public ResourceRef<RomItem> physicsId = new ResourceRef<RomItem>();
        public bool useInternalCollision;
        public InternalCollision internalCollision = new InternalCollision();
        public bool overrideWalkable;
        public Guid terrainRef;

        public Guid GetTerrainRef()
        {
            return terrainRef;
        }

        // The graphic it shows is missing from the catalog.
        public bool IsError()
        {
            return gfxResourceId.getGuid() != Guid.Empty && gfxResourceId.getResource(ownerCatalog) == null;
        }
    }

    public class SliceAnimationSet : GfxResourceBase
    {
        public enum BillboardType { }

        public class Item
        {
            public enum AnimationType { RepeatLoop, ReverseLoop }

            public string name = "";
            public ResourceRef<Texture> texture = new ResourceRef<Texture>();
            public AnimationType animationType = AnimationType.RepeatLoop;
            public int speed = 100;
            public float yAngleOffset;
            public float yPosOffset;
        }

        public List<Item> items = new List<Item>();
        public int Scale = 100;
        public uint Resolution = 100;
        public bool UseAlpha = true;
        public bool UseLighting;
        public BillboardType billboardType;

        // A face portrait as a set under the face's Guid showing its image as a texture; both go into
        // Catalog.sInstance. Null when the face has no image.
        public static SliceAnimationSet convert(Face face)
        {
            if (string.IsNullOrEmpty(face.path))
                return null;
            var texture = new Texture { name = face.name, path = face.path, category = face.category, source = face.source, dlcGuid = face.dlcGuid };
            var set = new SliceAnimationSet { guId = face.guId, name = face.name, category = face.category, source = face.source, dlcGuid = face.dlcGuid };
            var item = new Item { name = face.name };
            item.texture.setResource(texture);
            set.items.Add(item);
            Catalog.sInstance.addItem(texture);
            Catalog.sInstance.addItem(set);
            return set;
        }
    }

    // Unnamed 0 is a ground chip.
    public enum ChipType { STAIR = 1 }

    public class MapChip : ResourceItem
    {
        public ChipType type;
        public bool walkable = true;
        public bool liquid;
        public Guid se;
        public string normalMap = "";
        public string maskMap = "";
        public string stairsFilePath = "";
        public string stairsNormalMap = "";
        public string stairsMaskMap = "";
        public List<Guid> conditionAttrs = new List<Guid>();
        [Newtonsoft.Json.JsonIgnore]
        public Color? cachedColor;

        // The attributes standing on this chip gives, that exist in the catalog.
        public List<Guid> GetConditionAttrGuids(Catalog catalog)
        {
            return conditionAttrs.FindAll(x => catalog.getItemFromGuid(x) != null);
        }
    }

    public class MapObject : GfxResourceBase
    {
        // One cell of the collision grid: how high the object stands there, in old height units.
        public struct CollisionInfo
        {
            public int height;
        }

        // Map objects loaded from the system collision file, by Guid.
        public static Dictionary<Guid, MapObject> sStackHeightSource = new Dictionary<Guid, MapObject>();

        public bool isFoothold;
        // The grid of cells the object covers, centred on where it is placed.
        public CollisionInfo[,] collisionMap;
    }
}
