using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Common
{
    /// <summary>
    /// Holds every RomItem of a game by Guid, in the order they were added, with the game settings
    /// and the layout properties. A catalog file is this content written as JSON.
    /// </summary>
    public class Catalog
    {
        public const int ROM_VERSION = 75;

        public static Catalog sInstance;
        public static int sLoadRomVersion = ROM_VERSION;
        public static readonly Guid sSoundPack1DlcGuid = new Guid("5C1F7E42-93A0-4B8D-A6E1-2D7B04C9F311");
        public static readonly Guid sEffectPack1DlcGuid = new Guid("A8D35B16-0C4E-4F72-9B1A-61E9C3D0A724");
        public static readonly Guid sSgb1hdDlcGuid = new Guid("3E90C7A5-D214-4A6B-8F03-B5C81E26D957");

        static readonly Dictionary<short, Type> sSignatureTypes = new Dictionary<short, Type>
        {
            { 4392, typeof(GfxResourceBase) },
        };

        public enum OVERWRITE_RULES
        {
            OVERWRITE,      // the existing item takes the new item's content and stays in place
            REPLACE,        // the new item takes the existing item's place
            INORDER,        // the existing item is removed and the new one goes to the end
            NOT_OVERWRITE,  // the existing item is kept and the new one dropped
            ALWAYS,         // the new item is always added, under a new Guid when its own is taken
            AUTO_RENAME,    // as ALWAYS, and a name already used by an item of the same type gets a number
        }

        // The catalog file: what save writes and load reads.
        class CatalogFile
        {
            public int romVersion;
            public Util.EditorVersion editorVersion;
            public GameSettings gameSettings;
            public LayoutProperties layoutProperties;
            public List<RomItem> items = new List<RomItem>();
        }

        protected Dictionary<Guid, RomItem> itemDic = new Dictionary<Guid, RomItem>();
        List<RomItem> itemList = new List<RomItem>();
        GameSettings gameSettings;
        LayoutProperties layoutProperties;
        internal Util.EditorVersion lastEditorVersion = new Util.EditorVersion(0, 0, 0, 0);

        public Catalog(bool setInstance)
        {
            if (setInstance)
                sInstance = this;
        }

        public GameSettings getGameSettings(bool create = false)
        {
            if (gameSettings == null && create)
                gameSettings = new GameSettings();
            return gameSettings;
        }

        public LayoutProperties getLayoutProperties()
        {
            if (layoutProperties == null)
                layoutProperties = new LayoutProperties();
            return layoutProperties;
        }

        public RomItem getItemFromGuid(Guid guid, bool mustExist = false)
        {
            if (itemDic.TryGetValue(guid, out var item))
                return item;
            // The game settings are a RomItem too, kept beside the item list.
            if (gameSettings != null && gameSettings.guId == guid)
                return gameSettings;
            if (mustExist)
                throw new KeyNotFoundException(guid.ToString());
            return null;
        }

        public T getItemFromGuid<T>(Guid guid) where T : RomItem
        {
            return getItemFromGuid(guid) as T;
        }

        public RomItem getItemFromName(string name, Type type)
        {
            return itemList.FirstOrDefault(x => type.IsInstanceOfType(x) && x.name == name);
        }

        public List<RomItem> getFilteredItemList(Type type, bool includeSubclass = false)
        {
            return itemList.Where(x => includeSubclass ? type.IsInstanceOfType(x) : x.GetType() == type).ToList();
        }

        public List<RomItem> getFilteredItemList<T>() where T : RomItem
        {
            return getFilteredItemList(typeof(T), true);
        }

        // Each item of type T with its place in the catalog.
        public List<Tuple<T, int>> getIndexedItemList<T>() where T : RomItem
        {
            return itemList.Select((x, i) => Tuple.Create(x as T, i)).Where(x => x.Item1 != null).ToList();
        }

        public List<T> getFiltered<T>() where T : RomItem
        {
            return itemList.OfType<T>().ToList();
        }

        public List<RomItem> getFullList()
        {
            return new List<RomItem>(itemList);
        }

        public List<ExtraChunk> getFilteredExtraChunkList(Guid chunkId)
        {
            return itemList.OfType<ExtraChunk>().Where(x => x.chunkId == chunkId).ToList();
        }

        public List<Guid> getItemOrderGuids()
        {
            return itemList.Select(x => x.guId).ToList();
        }

        // Items named in guids come first, in that order; the others follow in their current order.
        public void reorderItemsByGuid(List<Guid> guids)
        {
            var rank = new Dictionary<Guid, int>();
            for (int i = 0; i < guids.Count; i++)
                rank[guids[i]] = i;
            itemList = itemList.Select((x, i) => new { x, key = rank.TryGetValue(x.guId, out var r) ? r : guids.Count + i })
                .OrderBy(x => x.key).Select(x => x.x).ToList();
        }

        public static Type getTypeFromSignature(short signature)
        {
            return sSignatureTypes.TryGetValue(signature, out var type) ? type : null;
        }

        public static RomItem createItem(Type type)
        {
            return (RomItem)Activator.CreateInstance(type);
        }

        // The folder with this signature and no parent; created when missing unless create is false.
        public Folder getRootFolderFromSignature(short signature, bool create = true)
        {
            var folder = itemList.OfType<Folder>().FirstOrDefault(x => x.Signature == signature && x.Parent == null);
            if (folder == null && create)
            {
                folder = new Folder { Signature = signature };
                addItem(folder);
            }
            return folder;
        }

        public void addItem(RomItem item, OVERWRITE_RULES rule = OVERWRITE_RULES.OVERWRITE)
        {
            item.ownerCatalog = this;
            if (!itemDic.TryGetValue(item.guId, out var existing))
            {
                if (rule == OVERWRITE_RULES.AUTO_RENAME)
                    renameIfUsed(item);
                itemDic.Add(item.guId, item);
                itemList.Add(item);
                return;
            }
            switch (rule)
            {
                case OVERWRITE_RULES.NOT_OVERWRITE:
                    return;
                case OVERWRITE_RULES.OVERWRITE when existing.GetType() == item.GetType():
                    existing.copyFrom(item);
                    return;
                case OVERWRITE_RULES.OVERWRITE:
                case OVERWRITE_RULES.REPLACE:
                    itemList[itemList.IndexOf(existing)] = item;
                    itemDic[item.guId] = item;
                    return;
                case OVERWRITE_RULES.INORDER:
                    itemList.Remove(existing);
                    itemList.Add(item);
                    itemDic[item.guId] = item;
                    return;
                default:
                    item.guId = Guid.NewGuid();
                    addItem(item, rule);
                    return;
            }
        }

        void renameIfUsed(RomItem item)
        {
            var names = new HashSet<string>(itemList.Where(x => x.GetType() == item.GetType()).Select(x => x.name));
            var baseName = item.name;
            for (int i = 2; names.Contains(item.name); i++)
                item.name = baseName + "_" + i;
        }

        public void deleteItem(RomItem item)
        {
            if (item == null || !itemDic.Remove(item.guId))
                return;
            item.Parent?.ChildIds.Remove(item.guId);
            itemList.Remove(item);
        }

        public void deleteItem(Guid guid)
        {
            deleteItem(getItemFromGuid(guid));
        }

        // Re-keys items whose guId changed: each key is the old Guid of the item it maps to.
        public void ChangeDLCItemDic(Dictionary<Guid, RomItem> dictionary)
        {
            foreach (var pair in dictionary)
            {
                itemDic.Remove(pair.Key);
                itemDic[pair.Value.guId] = pair.Value;
            }
        }

        // stampEditorVersion writes the running editor version instead of the one last loaded.
        public void save(Stream stream, bool stampEditorVersion)
        {
            var file = new CatalogFile
            {
                romVersion = ROM_VERSION,
                editorVersion = stampEditorVersion ? Util.EditorVersion.Current : lastEditorVersion,
                gameSettings = gameSettings,
                layoutProperties = layoutProperties,
                items = itemList,
            };
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true);
            writer.Write(JsonConvert.SerializeObject(file, RomItem.sJsonSettings));
            writer.Flush();
        }

        // updateLoadVersion makes sLoadRomVersion the file's ROM version, which data conversion reads.
        public void load(Stream stream, OVERWRITE_RULES rule, bool updateLoadVersion = true)
        {
            string json;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                json = reader.ReadToEnd();
            var file = JsonConvert.DeserializeObject<CatalogFile>(json, RomItem.sJsonSettings);
            if (updateLoadVersion)
                sLoadRomVersion = file.romVersion;
            lastEditorVersion = file.editorVersion ?? lastEditorVersion;
            if (file.gameSettings != null)
                gameSettings = file.gameSettings;
            if (file.layoutProperties != null)
                layoutProperties = file.layoutProperties;
            foreach (var item in file.items)
            {
                if (item is ResourceItem resource)
                    resource.source = ResourceItem.sCurrentSourceMode;
                addItem(item, rule);
            }
        }

        // A system resource file: its resources are marked as coming from the system.
        public void loadSgr(Stream stream, OVERWRITE_RULES rule, bool updateLoadVersion)
        {
            ResourceItem.sCurrentSourceMode = ResourceSource.SYSTEM;
            load(stream, rule, updateLoadVersion);
        }
    }
}
