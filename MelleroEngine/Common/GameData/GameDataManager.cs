using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Common
{
    /// <summary>
    /// The state of one play: party, system data and where it starts. A save slot is this state
    /// written as JSON to saveN.json in the save folder; catalog items in it are written as Guids.
    /// </summary>
    public class GameDataManager
    {
        public static string sSaveDir = Path.Combine(BinaryReaderWrapper.getExecDir(false), "save");

        public Party party;
        public SystemData system = new SystemData();
        public StartSettings start = new StartSettings();
        public DateTime saveDate;

        [JsonConstructor]
        GameDataManager() { }

        // A new game, from the catalog's game settings.
        public GameDataManager(Catalog catalog)
        {
            var gs = catalog.getGameSettings();
            party = new Party(catalog);
            start.map = gs.startMap;
            start.pos = gs.startPos;
            start.dir = gs.startDir;
            start.followers.visible = gs.showFollowers;
        }

        static string getSavePath(int index, string saveDir)
        {
            return Path.Combine(saveDir ?? sSaveDir, "save" + index + ".json");
        }

        static JsonSerializerSettings getJsonSettings(Catalog catalog)
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = RomItem.sJsonSettings.TypeNameHandling,
                ObjectCreationHandling = RomItem.sJsonSettings.ObjectCreationHandling,
                ContractResolver = RomItem.sJsonSettings.ContractResolver,
                Converters = { new RomItemGuidConverter(catalog) },
            };
        }

        public void Save(int index, string saveDir = null)
        {
            saveDate = DateTime.Now;
            var path = getSavePath(index, saveDir);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, getJsonSettings(null)));
        }

        // The slot's game, with its catalog items looked up in catalog; null for an empty slot.
        public static GameDataManager Load(Catalog catalog, int index, string saveDir = null)
        {
            var path = getSavePath(index, saveDir);
            if (!File.Exists(path))
                return null;
            return JsonConvert.DeserializeObject<GameDataManager>(File.ReadAllText(path), getJsonSettings(catalog));
        }

        internal static DateTime? ReadSaveDate(int index)
        {
            var path = getSavePath(index, null);
            if (!File.Exists(path))
                return null;
            return JObject.Parse(File.ReadAllText(path)).Value<DateTime>(nameof(saveDate));
        }

        // Writes a catalog item as its Guid and reads it back from the catalog.
        class RomItemGuidConverter : JsonConverter
        {
            readonly Catalog catalog;

            public RomItemGuidConverter(Catalog catalog)
            {
                this.catalog = catalog;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(RomItem).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((RomItem)value).guId);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.Null ? null : catalog.getItemFromGuid(Guid.Parse((string)reader.Value));
            }
        }
    }
}
