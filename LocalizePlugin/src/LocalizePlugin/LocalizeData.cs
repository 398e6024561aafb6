/*
 * Stores a project's localization table (languages, translated texts, swapped resources and
 * layouts) and persists it as one extra chunk inside a Catalog. LoadFromCatalog reads the first
 * chunk carrying ChunkID into a new instance, and SaveToCatalog writes it back, creating the chunk
 * if needed. Each nested item type has its own save/load pair, and the outer save/load walk them
 * in a fixed order that must stay identical on both sides. MergeText reconciles stored texts with
 * a freshly collected list. Matching uses the Usage key, so stored translations and memos survive
 * while base values and setters come from the current project.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Script;
using static LocalizePlugin.LocalizeData.LocalizableText;

namespace LocalizePlugin {
    /// <summary>
    /// Root chunk for the localization data; every field below is written by save and restored by
    /// load.
    /// </summary>
    public class LocalizeData : IChunk {
        /// <summary>
        /// Marks the extra chunk in the catalog, so ExistsInCatalog, LoadFromCatalog and
        /// SaveToCatalog all find the data by this id.
        /// </summary>
        public static readonly Guid ChunkID = new Guid("FA43A17A-FF3E-48BA-9E63-CB765A2FC514");

        public const string AreaBattleSettingNameProperty = "AreaBattleSetting.name";

        /// <summary>
        /// Serialized between resources and layouts, so it keeps its slot in the stream even when
        /// empty.
        /// </summary>
        public string fallbackLang = "";
        public List<LanguageEntry> langs = new List<LanguageEntry> { };
        public List<LocalizableText> texts = new List<LocalizableText> { };
        public List<LocalizableResource> resources = new List<LocalizableResource> { };
        public List<LocalizableLayout> layouts = new List<LocalizableLayout> { };
        /// <summary>
        /// Maps a string key to a Guid; written as raw 16-byte Guids at the very end of the stream.
        /// </summary>
        public Dictionary<string, Guid> treeNodeStatus = new Dictionary<string, Guid> { };

        /// <summary>
        /// Seeds one language from the neutral part of the current culture, e.g. "ja-JP" gives
        /// "ja". Under the invariant culture the name is "", so the locale is "" too. load clears
        /// this list, so the seed only survives when nothing is loaded.
        /// </summary>
        public LocalizeData() {
            var culture = new CultureInfo(CultureInfo.CurrentCulture.Name.Split('-')[0]);
            var langEntry = new LanguageEntry { locale = culture.Name };
            langs.Add(langEntry);
        }

        public class LanguageEntry : IChunk {
            public string locale;

            public void save(BinaryWriter writer) {
                writer.Write(locale);
            }

            public void load(BinaryReader reader) {
                locale = reader.ReadString();
            }
        }

        /// <summary>
        /// One translatable string. Its identity is the Usage hash built from typeName,
        /// propertyName and guid. ownerName, baseValue and the setter are not serialized and are
        /// filled in again by MergeText.
        /// </summary>
        public class LocalizableText : IChunk {
            public string typeName; // Scene_MessageWindow_1_Dialogue
            public string ownerName; // Dialogue
            public string propertyName; // DIALOGUE, SPEAKERNAME
            public Guid guid;
            public Option option;
            /// <summary>
            /// Called by the BaseValue setter so a changed base text can be pushed back to wherever
            /// it came from.
            /// </summary>
            public Action<string> baseValueSetter;

            private string baseValue;
            public string BaseValue {
                get {
                    return baseValue;
                }
                // Assigning through the property invokes baseValueSetter, but the constructors set
                // the field directly and invoke nothing.
                set {
                    baseValue = value;
                    baseValueSetter?.Invoke(value);
                }
            }

            public Hashes hashes;

            /// <summary>
            /// Script texts match by ownerName alone; any other type is prefixed, e.g. typeName
            /// "Item" and ownerName "Potion" give "Item\Potion".
            /// </summary>
            public string MatchName {
                get {
                    var name = ownerName;
                    if (typeName != "Script") {
                        name = typeName + "\\" + ownerName;
                    }
                    return name;
                }
            }

            public bool IsMessageText {
                get {
                    return typeName == "Script" && (propertyName == "DIALOGUE" || propertyName == "MESSAGE" || propertyName == "TELOP");
                }
            }

            public bool IsEventText {
                get {
                    return typeName == "Script";
                }
            }

            /// <summary>
            /// Chains to the parameterless constructor so that hashes is created before the fields
            /// are set.
            /// </summary>
            public LocalizableText(string typeName, string ownerName, string propertyName, Guid guid, string baseValue, Action<string> baseValueSetter) : this() {
                this.typeName = typeName;
                this.ownerName = ownerName;
                this.propertyName = propertyName;
                this.guid = guid;
                this.baseValue = baseValue;
                this.baseValueSetter = baseValueSetter;
            }

            public string memo = "";
            public class Option {
                public enum Type {
                    NONE, /// コモンイベント / イベントシート / アクターマスター / アイテムマスター
                    EVENT_LINE, /// イベントシートの行
                }
                public Type type;
            }

            public class EventLineOption : Option {
                public Guid evGuid;
                /// <summary>
                /// -1 is the value until something assigns a real sheet index.
                /// </summary>
                public int sheetIndex = -1;
                public Command command;
                public EventLineOption(Guid guid, Command cmd) {
                    this.type = Option.Type.EVENT_LINE;
                    this.evGuid = guid;
                    this.command = cmd;
                }
            }

            /// <summary>
            /// Translations keyed by language id; the same ids are used by TryGetValue and
            /// serialized in save.
            /// </summary>
            public Dictionary<string, string> values = new Dictionary<string, string> { };

            public class TextEntry {
                public string langId;
                public string value;
            }

            public LocalizableText() {
                this.hashes = new Hashes(this);
            }

            /// <summary>
            /// Lazily builds the string keys used to match and compare texts. Each key is computed
            /// on first read and cached, so later changes to the owner's fields do not alter an
            /// already-read key.
            /// </summary>
            public class Hashes {
                string usage;
                string value;
                LocalizableText owner;
                public Hashes(LocalizableText owner) {
                    this.owner = owner;
                }

                /// <summary>
                /// Usageが全く同じ二つのエントリは同一参照として扱われる
                /// エントリ間のToStringが異なる場合は翻訳文の競合とみなす
                /// </summary>
                public string Usage {
                    // Example: typeName "Script", propertyName "DIALOGUE" and a guid give
                    // "Script\0DIALOGUE\0" followed by the guid string. ownerName and baseValue
                    // are not part of it.
                    get {
                        if (usage != null) return usage;
                        usage = owner.typeName + "\0" + owner.propertyName + "\0" + owner.guid.ToString();
                        return usage;
                    }
                }
                public string Value {
                    // baseValue is followed by "lang=value" pairs sorted as strings, so the result
                    // does not depend on dictionary order. For example, {"en"="Hi","fr"="Salut"}
                    // always yields "base\0en=Hi\0fr=Salut".
                    get {
                        if (value != null) return value;
                        value = owner.baseValue + "\0" + string.Join("\0", owner.values.Select(v => v.Key + "=" + v.Value).OrderBy(v => v));
                        return value;
                    }
                }
            }

            /// <summary>
            /// Writes typeName, propertyName, the 16 guid bytes, the count and the pairs, and then
            /// memo. load reads them back in the same order.
            /// </summary>
            public void save(BinaryWriter writer) {
                writer.Write(typeName);
                writer.Write(propertyName);
                writer.Write(guid.ToByteArray());

                var valueLength = values.Count;
                writer.Write(valueLength);
                foreach (var value in values) {
                    writer.Write(value.Key);
                    // A null translation is written as an empty string, so it comes back as ""
                    // rather than null.
                    writer.Write(value.Value ?? string.Empty);
                }

                writer.Write(memo);
            }

            /// <summary>
            /// Reading the fields in this order is what gives Usage its inputs, provided Usage has
            /// not already been read and cached.
            /// </summary>
            public void load(BinaryReader reader) {
                typeName = reader.ReadString();
                propertyName = reader.ReadString();
                guid = new Guid(reader.ReadBytes(16));

                var valueLength = reader.ReadInt32();
                for (int i = 0; i < valueLength; i++) {
                    var lang = reader.ReadString();
                    var value = reader.ReadString();
                    // The indexer is used, so a repeated language key keeps the last value read.
                    values[lang] = value;
                }
                // memo is read only when the reader still has data, so a stream that ends after
                // the value pairs still loads, with memo left as "".
                if (!Util.isEndOfStream(reader)) {
                    memo = reader.ReadString();
                }
            }

            /// <summary>
            /// Tries the requested language first, then defaultLang. It returns false with str null
            /// when neither has an entry, and an entry with an empty string still counts as found.
            /// </summary>
            public bool TryGetValue(string lang, string defaultLang, out string str) {
                if (values.TryGetValue(lang, out str)) {
                    return true;
                }
                if (values.TryGetValue(defaultLang, out str)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A resource whose replacement differs per language; alternativeResources maps a language
        /// id to the Guid of the replacement item.
        /// </summary>
        public class LocalizableResource : IChunk {
            public string resourceType;
            public string ownerName;
            public Guid originalResourceGuid;
            public Dictionary<string, Guid> alternativeResources = new Dictionary<string, Guid> { };

            public LocalizableResource() {
            }
            public LocalizableResource(ResourceItem selectedResource) {
                // Records the runtime type name of the item, not the declared type.
                resourceType = selectedResource.GetType().Name;
                ownerName = selectedResource.name;
                originalResourceGuid = selectedResource.guId;
            }

            /// <summary>
            /// Layout mirrors save: type, name, original Guid as 16 bytes, a count, then (language,
            /// Guid bytes) pairs.
            /// </summary>
            public void save(BinaryWriter writer) {
                writer.Write(resourceType);
                writer.Write(ownerName);
                writer.Write(originalResourceGuid.ToByteArray());
                var altLength = alternativeResources.Count;
                writer.Write(altLength);
                foreach (var keyValue in alternativeResources) {
                    writer.Write(keyValue.Key);
                    writer.Write(keyValue.Value.ToByteArray());
                }
            }

            public void load(BinaryReader reader) {
                resourceType = reader.ReadString();
                ownerName = reader.ReadString();
                originalResourceGuid = new Guid(reader.ReadBytes(16));

                var altLength = reader.ReadInt32();
                for (int i = 0; i < altLength; i++) {
                    var lang = reader.ReadString();
                    var value = new Guid(reader.ReadBytes(16));
                    alternativeResources[lang] = value;
                }
            }

            /// <summary>
            /// Same fallback order as the text lookup, and it yields Guid.Empty on a miss.
            /// </summary>
            public bool TryGetValue(string lang, string defaultLang, out Guid guid) {
                if (alternativeResources.TryGetValue(lang, out guid)) {
                    return true;
                }
                if (alternativeResources.TryGetValue(defaultLang, out guid)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Per-language replacement for a layout node; same shape as LocalizableResource but
        /// without a type name.
        /// </summary>
        public class LocalizableLayout : IChunk {
            public string ownerName;
            public Guid originalResourceGuid;
            public Dictionary<string, Guid> alternativeResources = new Dictionary<string, Guid> { };

            public LocalizableLayout() {
            }
            public LocalizableLayout(LayoutProperties.LayoutNode selectedResource) {
                ownerName = selectedResource.Name;
                originalResourceGuid = selectedResource.Guid;
            }

            /// <summary>
            /// Same layout as LocalizableResource.save minus the leading type string, so the two
            /// formats cannot be read with each other's load.
            /// </summary>
            public void save(BinaryWriter writer) {
                writer.Write(ownerName);
                writer.Write(originalResourceGuid.ToByteArray());
                var altLength = alternativeResources.Count;
                writer.Write(altLength);
                foreach (var keyValue in alternativeResources) {
                    writer.Write(keyValue.Key);
                    writer.Write(keyValue.Value.ToByteArray());
                }
            }

            public void load(BinaryReader reader) {
                ownerName = reader.ReadString();
                originalResourceGuid = new Guid(reader.ReadBytes(16));

                var altLength = reader.ReadInt32();
                for (int i = 0; i < altLength; i++) {
                    var lang = reader.ReadString();
                    var value = new Guid(reader.ReadBytes(16));
                    alternativeResources[lang] = value;
                }
            }

            /// <summary>
            /// Requested language first, then defaultLang, otherwise false with Guid.Empty.
            /// </summary>
            public bool TryGetValue(string lang, string defaultLang, out Guid guid) {
                if (alternativeResources.TryGetValue(lang, out guid)) {
                    return true;
                }
                if (alternativeResources.TryGetValue(defaultLang, out guid)) {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Each list is cleared before reading, so loaded data replaces everything, including the
        /// language the constructor seeded. Sections come in the order langs, texts, resources,
        /// fallbackLang, layouts, treeNodeStatus, matching save.
        /// </summary>
        public void load(BinaryReader reader) {
            int count = reader.ReadInt32();
            langs.Clear();
            for (var i = 0; i < count; ++i) {
                var lang = new LanguageEntry();
                RomItem.readChunk(reader, lang);
                langs.Add(lang);
            }

            count = reader.ReadInt32();
            texts.Clear();
            for (var i = 0; i < count; ++i) {
                var text = new LocalizableText();
                RomItem.readChunk(reader, text);
                texts.Add(text);
            }

            count = reader.ReadInt32();
            resources.Clear();
            for (var i = 0; i < count; ++i) {
                var resource = new LocalizableResource();
                RomItem.readChunk(reader, resource);
                resources.Add(resource);
            }

            this.fallbackLang = reader.ReadString();

            count = reader.ReadInt32();
            layouts.Clear();
            for (var i = 0; i < count; ++i) {
                var resource = new LocalizableLayout();
                RomItem.readChunk(reader, resource);
                layouts.Add(resource);
            }

            count = reader.ReadInt32();
            treeNodeStatus.Clear();
            for (var i = 0; i < count; ++i) {
                var key = reader.ReadString();
                var value = Util.readGuid(reader);
                treeNodeStatus[key] = value;
            }
        }

        /// <summary>
        /// Any change to this order or to a section's format must be made in load as well, or later
        /// sections will be read from the wrong offsets.
        /// </summary>
        public void save(BinaryWriter writer) {
            writer.Write(langs.Count);
            foreach (var item in langs) {
                RomItem.writeChunk(writer, item);
            }

            writer.Write(texts.Count);
            foreach (var text in texts) {
                RomItem.writeChunk(writer, text);
            }

            writer.Write(resources.Count);
            foreach (var resource in resources) {
                RomItem.writeChunk(writer, resource);
            }

            writer.Write(fallbackLang);

            writer.Write(layouts.Count);
            foreach (var layout in layouts) {
                RomItem.writeChunk(writer, layout);
            }

            writer.Write(treeNodeStatus.Count);
            foreach (var tree in treeNodeStatus) {
                writer.Write(tree.Key);
                writer.Write(tree.Value.ToByteArray());
            }
        }

        /// <summary>
        /// Reports false for a null catalog instead of querying it.
        /// </summary>
        public static bool ExistsInCatalog(Catalog catalog) {
            return catalog != null && catalog.getFilteredExtraChunkList(LocalizeData.ChunkID).Count > 0;
        }

        /// <summary>
        /// With no chunk present it returns a fresh instance holding only the culture-derived
        /// language. When several chunks exist, only the first is read.
        /// </summary>
        public static LocalizeData LoadFromCatalog(Catalog catalog) {
            var data = new LocalizeData();
            var chunkList = catalog.getFilteredExtraChunkList(ChunkID);
            if (chunkList.Count > 0) {
                chunkList[0].readChunk(data);
            }
            return data;
        }

        /// <summary>
        /// Reuses the first existing chunk or adds a new one, letting the catalog rename it on a
        /// name clash, and then serializes this object into it.
        /// </summary>
        public void SaveToCatalog(Catalog catalog) {
            ExtraChunk chunk = null;
            var chunkList = catalog.getFilteredExtraChunkList(ChunkID);
            if (chunkList.Count == 0) {
                chunk = new ExtraChunk(ChunkID);
                catalog.addItem(chunk, Catalog.OVERWRITE_RULES.AUTO_RENAME);
            } else {
                chunk = chunkList[0];
            }
            chunk.writeChunk(this);

            // All resource items are reset first, so the flag ends up set only on items that are
            // still referenced as alternatives. Guids with no matching item are skipped.
            foreach (var resourceItem in catalog.getFiltered<ResourceItem>()) {
                resourceItem.ForceExportByLocalize = false;
            }
            foreach (var resource in resources) {
                foreach (var alternativeResource in resource.alternativeResources) {
                    var item = catalog.getItemFromGuid<ResourceItem>(alternativeResource.Value);
                    if (item != null) item.ForceExportByLocalize = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds texts from textList, reusing stored entries that have the same Usage.
        /// newAndModifiedTexts receives every resulting entry. missingTexts receives stored entries
        /// that nothing matched. newKnownTexts pairs each brand-new text with a stored translated
        /// text that has the same base string.
        /// </summary>
        internal void MergeText(List<LocalizableText> textList, out List<Tuple<LocalizableText, LocalizableText>> newKnownTexts, out List<LocalizableText> missingTexts, out List<LocalizableText> newAndModifiedTexts) {
            var newCreatedTexts = new List<LocalizableText>();
            newKnownTexts = new List<Tuple<LocalizableText, LocalizableText>>();
            newAndModifiedTexts = new List<LocalizableText>();

            // Duplicate Usage keys are only reported on the console. The dictionary below keeps
            // the last entry of each group, and the others are dropped.
            var vtable = texts.GroupBy(x => x.hashes.Usage);
            foreach (var tv in vtable) {
                if (tv.Count() > 1) {
                    Console.WriteLine($"Usageが重複しているテキストがあります。Usage={tv.Key} TypeName={tv.First().typeName} OwnerName={tv.First().ownerName} PropertyName={tv.First().propertyName} BaseValue={tv.First().BaseValue}");
                }
            }
            var vdict = vtable.ToDictionary(x => x.Last().hashes.Usage, x => x.Last());

            texts = new List<LocalizableText>();
            // A matched key is removed from vdict, so a second incoming text with the same Usage
            // is treated as new instead of sharing the stored entry.
            foreach (var text in textList) {
                if (vdict.ContainsKey(text.hashes.Usage)) {
                    var vText = vdict[text.hashes.Usage];
                    vdict.Remove(text.hashes.Usage);
                    texts.Add(vText);

                    // The setter is replaced before BaseValue is assigned, so the assignment
                    // invokes the incoming text's setter rather than the stale one.
                    vText.baseValueSetter = text.baseValueSetter;
                    vText.BaseValue = text.BaseValue;
                    vText.ownerName = text.ownerName;
                    vText.option = text.option;
                    // Incoming translations overwrite stored ones per language, while languages
                    // only present in the stored entry, and its memo, are kept.
                    foreach (var value in text.values) {
                        vText.values[value.Key] = value.Value;
                    }
                    newAndModifiedTexts.Add(vText);
                } else {
                    newAndModifiedTexts.Add(text);
                    newCreatedTexts.Add(text);
                    texts.Add(text);
                }
            }
            // Taken before the filter below, so a missing entry is reported even if it is empty.
            missingTexts = vdict.Values.ToList();

            // 空のItemは保存しないようにする
            texts = texts.Where(x => !String.IsNullOrEmpty(x.ownerName) && !String.IsNullOrEmpty(x.BaseValue)).ToList();

            // Only texts with at least one non-empty translation qualify, and the last one wins
            // per base string. For example, if a stored "Yes" already has "en"="Yes", a newly
            // created text whose base is "Yes" is paired with it.
            var v = texts.Where(x => x.values.Values.Any(value => !String.IsNullOrEmpty(value))).GroupBy(x => x.BaseValue).ToDictionary(x => x.Last().BaseValue, x => x.Last());
            foreach (var item in newCreatedTexts) {
                if (item.BaseValue != null && v.ContainsKey(item.BaseValue)) {
                    newKnownTexts.Add(Tuple.Create(item, v[item.BaseValue]));
                }
            }
        }
    }
}
