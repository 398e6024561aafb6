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
            public MapObject.CollisionInfo.Shape shape;
            public Vector3 size = new Vector3(1, 1, 1);
            public Vector3 position;
            public int axis;
            public ResourceRef<RomItem> mesh = new ResourceRef<RomItem>();
        }

        public ResourceRef<RomItem> gfxResourceId = new ResourceRef<RomItem>();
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
        public int Resolution = 100;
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
        public class CollisionInfo
        {
            public enum Type { ThingCollision, Rigidbody, StaticBody, Collider, TriggerVolume, INTERNAL_COLLISION, RAYCAST, KINEMATIC, DYNAMIC, STATIC }
            // Unnamed 0 is a box.
            public enum Shape { CAPSULE = 1 }

            public Type type;
            public Shape shape;
            public string name = "";
            public string attachnode = "";
            public Vector3 size = new Vector3(1, 1, 1);
            public float height;
            public float mass = 1;
            public float friction = 0.5f;
            public float restitution;
            public float linearDamping;
            public float angularDamping;
            public bool useSixDof;
        }

        // Map objects loaded from the system collision file, by Guid.
        public static Dictionary<Guid, MapObject> sStackHeightSource = new Dictionary<Guid, MapObject>();

        public bool isFoothold;
        public List<CollisionInfo> collisionMap;
    }
}
