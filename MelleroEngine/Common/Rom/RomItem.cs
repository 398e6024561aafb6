using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Base of every item the catalog holds. Items are stored as JSON made of their public fields.
    /// </summary>
    public class RomItem
    {
        public string name = "";
        public Guid guId = Guid.NewGuid();
        public string tags = "";
        public string category = "";
        internal Catalog ownerCatalog;

        public string Name => name;

        // The folder that lists this item, in the catalog the item was added to.
        public Folder Parent => ownerCatalog?.getFiltered<Folder>().FirstOrDefault(x => x.ChildIds.Contains(guId));

        internal static readonly JsonSerializerSettings sJsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new FieldsOnlyResolver(),
        };

        // Computed (read-only) properties stay out of the JSON; fields and settable properties go in.
        class FieldsOnlyResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo && !property.Writable)
                    property.Ignored = true;
                return property;
            }
        }

        // A clone keeps the source's guId; callers give it a new one when it must not replace the source.
        public static T Clone<T>(RomItem src) where T : RomItem
        {
            if (src == null) return null;
            var json = JsonConvert.SerializeObject(src, typeof(RomItem), sJsonSettings);
            return (T)JsonConvert.DeserializeObject<RomItem>(json, sJsonSettings);
        }

        public virtual void copyFrom(RomItem src)
        {
            var copy = Clone<RomItem>(src);
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsInitOnly && field.DeclaringType.IsInstanceOfType(copy))
                    field.SetValue(this, field.GetValue(copy));
            }
        }

        // Points the Guid fields that name a key of newIdDic at the item it maps to.
        public virtual void ChangeId(Dictionary<Guid, RomItem> newIdDic)
        {
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.Name == nameof(guId) || field.FieldType != typeof(Guid)) continue;
                if (newIdDic.TryGetValue((Guid)field.GetValue(this), out var item))
                    field.SetValue(this, item.guId);
            }
        }

        // A chunk is its length followed by the bytes its save writes, so a reader can skip what it does not know.
        public static void writeChunk(BinaryWriter writer, IChunk chunk)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms))
                {
                    chunk.save(w);
                    w.Flush();
                    writer.Write((int)ms.Length);
                    writer.Write(ms.ToArray());
                }
            }
        }

        public static void readChunk(BinaryReader reader, IChunk chunk)
        {
            var length = reader.ReadInt32();
            using (var r = new BinaryReader(new MemoryStream(reader.ReadBytes(length))))
                chunk.load(r);
        }
    }
}
