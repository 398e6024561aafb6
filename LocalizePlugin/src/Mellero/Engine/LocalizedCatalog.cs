/*
 * Builds a language-specific copy of a base Catalog from the LocalizeData stored with it.
 * ApplyLocalization picks the language, clones the base catalog into this instance, and then
 * overwrites texts, layout nodes, script and event string attributes, map battle-setting names and
 * resources. Text entries are written into objects by reflection in ApplyByReflection, which reads
 * SelectedLanguage, so that property has to be set before any entry is applied. Every edit goes to
 * the cloned items. The base catalog is left untouched, except that it is returned as it stands
 * when the first listed language is requested.
 */
using LocalizePlugin;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameSettings;
using static Mellero.Common.Rom.LayoutProperties;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Common.Resource;
using static LocalizePlugin.LocalizeData;

namespace Mellero.Engine
{
    public class LocalizedCatalog : Catalog
    {
        /// <summary>
        /// Empty until ApplyLocalization runs. After that it holds the requested locale, or the
        /// fallback locale when the requested one is not listed, and ApplyByReflection uses it to
        /// pick each text.
        /// </summary>
        public string SelectedLanguage { get; private set; } = string.Empty;

        LocalizeData data;
        Catalog baseCatalog;

        public LocalizedCatalog(Catalog baseCatalog)
            : base(false)
        {
            this.baseCatalog = baseCatalog;
            // The localization data is read once, here, from the base catalog, and is reused by
            // every later ApplyLocalization call.
            this.data = LocalizeData.LoadFromCatalog(baseCatalog);
        }

        /// <summary>
        /// Copies the base catalog into this instance by saving it to memory and loading it back
        /// with REPLACE rules, then reorders the items to match the base catalog's GUID order.
        /// Rewinding the stream before load is required because save leaves the position at the
        /// end.
        /// </summary>
        void DoCloneCatalog()
        {
            using (var ms = new MemoryStream())
            {
                baseCatalog.save(ms, false);
                ms.Position = 0;
                load(ms, OVERWRITE_RULES.REPLACE, false);
            }
            reorderItemsByGuid(baseCatalog.getItemOrderGuids());
        }

        /// <summary>
        /// Get langauges supported by the data
        /// </summary>
        public IEnumerable<string> GetSupportedLanguages()
        {
            return data.langs.Select(lang => lang.locale);
        }

        /// <summary>
        /// Get a Catalog object with localized text ready for the game engine to consume
        /// </summary>
        /// <param name="lang">BCP-47 language code</param>
        /// <returns>Localized catalog if possible, or base catalog if localization logic is obnoxious</returns>
        public Catalog ApplyLocalization(string lang)
        {
            Logger.Put($"Supported languages: {string.Join(", ", data.langs.Select(x => x.locale))}");

            // Index 0 is the authored language, so a match there returns the base catalog
            // unchanged. An unknown locale, or an empty language list, gives -1 and switches to
            // fallbackLang. That fallback still takes the clone path, even when it equals the
            // first language.
            var langIndex = data.langs.FindIndex(x => x.locale == lang);
            if (langIndex == 0) {
                SelectedLanguage = data.langs[0].locale;
                Logger.Put("Applying localization: " + data.langs[0].locale);
                return baseCatalog; // Applying localization to authored assets - just return, saving memory and time
            } else if (langIndex < 0) {
                Logger.Put("Use fallback language");
                lang = data.fallbackLang;
            }
            SelectedLanguage = lang;
            Logger.Put("Applying localization: " + lang);

            // This must run before any lookup below, because getItemFromGuid, getLayoutProperties
            // and getFilteredItemList are all expected to return the cloned items.
            DoCloneCatalog();

            // Collect LayoutNode-related entries
            var layoutNodeDict = new Dictionary<Guid, LocalizableText>();
            // Entries are routed by typeName. LayoutNode entries use Add, which throws on a
            // duplicate GUID. Script and Map entries keep the first entry per GUID. Glossary
            // entries are applied at once, and all other types are applied to the item with the
            // matching GUID.
            var scriptAttrDict = new Dictionary<Guid, LocalizableText>();
            var areaBattleSettingNameDict = new Dictionary<Guid, LocalizableText>();
            foreach (var text in data.texts) {
                if (text.typeName == "LayoutNode") {
                    layoutNodeDict.Add(text.guid, text);
                    continue;
                } else if (text.typeName == "Script") {
                    if (!scriptAttrDict.ContainsKey(text.guid)) {
                        scriptAttrDict.Add(text.guid, text);
                    }
                    continue;
                } else if (text.typeName == "Glossary") {
                    var gs = getGameSettings(true).glossary;
                    ApplyByReflection(gs, text);
                    continue;
                } else if (text.typeName == "Map" && text.propertyName == AreaBattleSettingNameProperty) {
                    if (!areaBattleSettingNameDict.ContainsKey(text.guid)) {
                        areaBattleSettingNameDict.Add(text.guid, text);
                    }
                    continue;
                }

                // Apply to items at creation
                RomItem item = getItemFromGuid(text.guid, false);

                ApplyByReflection(item, text);
            }

            // Handle layout, per entry
            var locLayoutDict = data.layouts.GroupBy(x => x.originalResourceGuid).Select(x => x.First()).ToDictionary(x => x.originalResourceGuid);
            var layoutNodeDict2 = getLayoutProperties().AllLayoutNodes.ToDictionary(x => x.Guid);
            foreach (var node in getLayoutProperties().AllLayoutNodes) {
                // First, replace layout itself
                if (locLayoutDict.ContainsKey(node.Guid) && locLayoutDict[node.Guid].TryGetValue(lang, data.fallbackLang, out var replacedGuid)) {
                    // The replacement node is looked up among the catalog's own layout nodes. If
                    // the GUID is not found, the original node is kept.
                    LayoutNode replacedLayoutNode;
                    layoutNodeDict2.TryGetValue(replacedGuid, out replacedLayoutNode);
                    if (replacedLayoutNode != null) {
                        // CopyFrom overwrites identity too, so the node GUID, the menu-settings
                        // GUID and UseInGame are saved and written back. This keeps references to
                        // the original node valid and keeps its in-game flag.
                        var origGuid = node.Guid;
                        var origMenuSettingGuid = node.MenuSettings.guId;
                        var origUseInGame = node.UseInGame;
                        node.CopyFrom(replacedLayoutNode);
                        node.Guid = origGuid;
                        node.MenuSettings.guId = origMenuSettingGuid;
                        node.UseInGame = origUseInGame;
                    }
                }

                // Menu items are parsed after any layout swap, so text entries keyed by item GUID
                // land on the content that will actually be used.
                foreach (var item in node.MenuSettings.ParseAllItems()) {
                    if (layoutNodeDict.ContainsKey(item.guid)) {
                        var entry = layoutNodeDict[item.guid];
                        ApplyByReflection(item, entry);
                    }
                }
            }

            // Only string attributes whose GUID has a Script entry are touched. Where the entry
            // yields no value for the language, the authored value stays.
            foreach (var script in getFilteredItemList<Script>().Cast<Script>()) {
                foreach (var command in script.commands) {
                    foreach (var attr in command.attrList.Where(x => x is Script.StringAttr y && y.guid.HasValue && scriptAttrDict.ContainsKey(y.guid.Value))) {
                        var stringAttr = (Script.StringAttr)attr;
                        if (scriptAttrDict[stringAttr.guid.Value].TryGetValue(lang, data.fallbackLang, out var replacedValue)) {
                            stringAttr.value = replacedValue;
                        }
                    }
                }
            }

            // Events get the same treatment as scripts, but their sheets are only walked when
            // there is at least one Script entry.
            if (scriptAttrDict.Count > 0) {
                foreach (var evt in getFilteredItemList<Event>().Cast<Event>()) {
                    foreach (var sheet in evt.sheetList) {
                        foreach (var condition in sheet.condList) {
                            foreach (var attr in condition.attrList.Where(x => x is Script.StringAttr y && y.guid.HasValue && scriptAttrDict.ContainsKey(y.guid.Value))) {
                                var stringAttr = (Script.StringAttr)attr;
                                if (scriptAttrDict[stringAttr.guid.Value].TryGetValue(lang, data.fallbackLang, out var replacedValue)) {
                                    stringAttr.value = replacedValue;
                                }
                            }
                        }
                    }
                }
            }

            if (areaBattleSettingNameDict.Count > 0) {
                foreach (var map in getFilteredItemList<Map>().Cast<Map>()) {
                    foreach (var setting in map.areaBattleSettings) {
                        // Null settings are skipped. A setting is renamed only when its GUID has
                        // an entry and that entry yields a value.
                        if (setting != null && areaBattleSettingNameDict.TryGetValue(setting.guId, out var entry) && entry.TryGetValue(lang, data.fallbackLang, out var replacedValue)) {
                            setting.name = replacedValue;
                        }
                    }
                }
            }

            // Handle resources
            Catalog.sInstance = this;
            // Each resource mapping names an original GUID. When the language resolves to another
            // item that exists in this catalog, that item's content is copied over the original,
            // so anything referencing the original GUID now gets the localized asset.
            foreach (var asset in data.resources) {
                if (asset.TryGetValue(lang, data.fallbackLang, out var replacedGuid)) {
                    RomItem locRomItem = getItemFromGuid(replacedGuid, false);
                    if (locRomItem != null) {
                        var rom = itemDic[asset.originalResourceGuid];

                        if (rom is Model model)
                        {
                            model.onCatalogCleanup();
                        }
                        else if (rom is NSpriteSet spriteset)
                        {
                            // Also need to remove sprites that are only added to dict at use time, like NSpriteSet
                            foreach (var motion in spriteset.motions)
                            {
                                // When the localized item is not an NSpriteSet, the loop stops at
                                // once. The continue below then skips copyFrom, so the sprite set
                                // stays unchanged.
                                if (!(locRomItem is NSpriteSet)) break;

                                // Motions are matched by name, and a motion with no match keeps
                                // its own sprite. Only the sprite resource content is copied. The
                                // original sprite GUID is then restored on both the sprite and its
                                // resource.
                                var replacingMotion = ((NSpriteSet)locRomItem).motions.FirstOrDefault(x => x.name == motion.name);
                                if (replacingMotion == null) continue;

                                var spriteGuid = motion.sprite.getGuid();
                                motion.sprite.getResource().copyFrom(replacingMotion.sprite.getResource());
                                motion.sprite.setGuid(spriteGuid);
                                motion.sprite.getResource().guId = spriteGuid;
                            }
                            continue;
                        }

                        rom.copyFrom(locRomItem);
                        // Need to copy its Guid back, otherwise it'll look for the localized guid
                        rom.guId = asset.originalResourceGuid;
                    }
                }
            }

            // Returns this clone, not the base catalog, for every language except the first listed
            // one.
            return this;
        }

        /// <summary>
        /// Resolves the text for SelectedLanguage with fallbackLang. An indexed-collection member
        /// claims the entry first. Otherwise the text goes to a public field named propertyName, or
        /// else to a writable public property of that name. For "description", slot 0 of
        /// flavorTexts is set as well, even when no field or property matched.
        /// </summary>
        private void ApplyByReflection(object rom, LocalizableText entry)
        {
            if (!entry.TryGetValue(SelectedLanguage, data.fallbackLang, out var localizedText)) return;
            if (rom?.GetType() == null) return;

            if (ApplyByLocalizableCollectionAttribute(rom, entry, localizedText)) {
                return;
            }

            var romType = rom.GetType();
            var field = romType.GetField(entry.propertyName);
            if (field != null) {
                field.SetValue(rom, localizedText);
            }
            else {
                var pInfo = romType.GetProperty(entry.propertyName);
                if (pInfo != null && pInfo.CanWrite) {
                    pInfo.SetValue(rom, localizedText);
                }
            }

            // Flavor text - special case
            if (entry.propertyName == "description") {
                ApplyToFlavorText0(rom, localizedText);
            }
        }

        private static void ApplyToFlavorText0(object rom, string localizedText)
        {
            // The field is searched including non-public members. If it is missing, or does not
            // hold a FlavorTexts, nothing is written.
            var flavorTextsField = rom.GetType().GetField("flavorTexts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (flavorTextsField == null) return;
            var flavorText = flavorTextsField.GetValue(rom) as FlavorTexts;
            if (flavorText != null) {
                flavorText[0] = localizedText;
            }
        }

        /// <summary>
        /// Example: propertyName "names[3]" with memberName "names" gives prefix "names[" (6
        /// characters). The length is 8, so raw = Substring(6, 8 - 6 - 1 = 1) = "3" and index
        /// becomes 3. "names[]" or "names[x]" fail to parse.
        /// </summary>
        private static bool TryParseIndexedPropertyName(string propertyName, string memberName, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(propertyName)) {
                return false;
            }

            var prefix = memberName + "[";
            if (!propertyName.StartsWith(prefix) || !propertyName.EndsWith("]")) {
                return false;
            }

            var raw = propertyName.Substring(prefix.Length, propertyName.Length - prefix.Length - 1);
            return int.TryParse(raw, out index);
        }

        /// <summary>
        /// Fields are read whatever their visibility. A property without a getter, or any other
        /// member kind, gives null.
        /// </summary>
        private static object GetMemberValue(object owner, MemberInfo member)
        {
            if (member is FieldInfo fInfo) {
                return fInfo.GetValue(owner);
            }

            if (member is PropertyInfo pInfo && pInfo.CanRead) {
                return pInfo.GetValue(owner);
            }

            return null;
        }

        private static bool TryGetIndexedStringAccessor(object collection, out Func<int> getCount, out Func<int, string> getValue, out Action<int, string> setValue)
        {
            getCount = null;
            getValue = null;
            setValue = null;

            // For IList<string>, reads outside the range return an empty string, and writes pad
            // with empty strings first. Example: with Count 2, setting index 4 adds three empties,
            // bringing Count to 5, and then stores the value at 4.
            if (collection is IList<string> list) {
                getCount = () => list.Count;
                getValue = i => i >= 0 && i < list.Count ? list[i] : string.Empty;
                setValue = (i, v) => {
                    while (list.Count <= i) {
                        list.Add(string.Empty);
                    }
                    list[i] = v ?? string.Empty;
                };
                return true;
            }

            var collectionType = collection?.GetType();
            if (collectionType == null) {
                return false;
            }

            // Any other collection needs a Count property and a writable int indexer of type
            // string. This path does no padding, and a null value is stored as an empty string.
            var countProp = collectionType.GetProperty("Count");
            var indexer = collectionType.GetProperty("Item", new[] { typeof(int) });
            if (countProp == null || indexer == null || indexer.PropertyType != typeof(string) || !indexer.CanWrite) {
                return false;
            }

            getCount = () => (int)countProp.GetValue(collection);
            getValue = i => (string)indexer.GetValue(collection, new object[] { i });
            setValue = (i, v) => indexer.SetValue(collection, v ?? string.Empty, new object[] { i });
            return true;
        }

        /// <summary>
        /// Only members marked with a LocalizableAttribute of kind IndexedCollection whose name
        /// matches the "member[index]" form are considered, and the first match decides. Returning
        /// true marks the entry as handled even when nothing is written. Example: with StartIndex
        /// 1, "flavorTexts[0]" returns true and sets nothing. The same happens when the member's
        /// value has no usable accessor. In both cases the caller skips plain field assignment, and
        /// false is returned only when no member matched.
        /// </summary>
        private bool ApplyByLocalizableCollectionAttribute(object rom, LocalizableText entry, string localizedText)
        {
            var members = rom.GetType().GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(x => x.GetCustomAttributes(typeof(LocalizableAttribute), false).FirstOrDefault() is LocalizableAttribute);

            foreach (var member in members) {
                var attr = (LocalizableAttribute)member.GetCustomAttributes(typeof(LocalizableAttribute), false).FirstOrDefault();
                if (attr == null || attr.TargetKind != LocalizableTargetKind.IndexedCollection) {
                    continue;
                }

                if (!TryParseIndexedPropertyName(entry.propertyName, member.Name, out var index)) {
                    continue;
                }

                if (index < attr.StartIndex) {
                    return true;
                }

                var collection = GetMemberValue(rom, member);
                if (!TryGetIndexedStringAccessor(collection, out _, out _, out var setIndexedValue)) {
                    return true;
                }

                setIndexedValue(index, localizedText);
                return true;
            }

            return false;
        }
    }
}
