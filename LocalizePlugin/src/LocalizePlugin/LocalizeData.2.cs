/*
 * Holds a project's localization table and stores it as one extra chunk inside a Catalog. The
 * table has per-language translations of text properties, per-language replacement resources and
 * layouts, the language list, a fallback language name and tree open/closed state. LoadFromCatalog
 * builds a default instance and fills it from the first chunk matching ChunkID. SaveToCatalog
 * writes it back, then recomputes ForceExportByLocalize on every ResourceItem. Each nested entry
 * type writes and reads its own fields in a fixed order, and LocalizeData.load must read its
 * sections in exactly the order save writes them. MergeText matches freshly collected texts to
 * stored ones by the Usage hash so that stored translations are reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace LocalizePlugin
{
    /// <summary>
    /// ローカライズデータ。Catalogに格納されてReadWriteされる。
    /// </summary>
    public class LocalizeData : IChunk
    {
        /// <summary>
        /// Key used to find this data among the catalog's extra chunks on both load and save; data
        /// stored under a different value is not found by LoadFromCatalog.
        /// </summary>
        public static readonly Guid         ChunkID                         = new Guid("FA43A17A-FF3E-48BA-9E63-CB765A2FC514");

        public const string AreaBattleSettingNameProperty = "AreaBattleSetting.name";

        /// <summary>
        /// 対応言語。
        /// </summary>
        public class LanguageEntry : IChunk
        {
            /// <summary>
            /// ロケールID。 ja-JP等。 
            /// </summary>
            public string       locale;         

            /// <summary>
            /// Writes only the locale as a length-prefixed string; BinaryWriter rejects a null
            /// string, so locale must be set before saving.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.locale);
            }

            /// <summary>
            /// Reads back the single string written by save.
            /// </summary>
            public void load(BinaryReader reader)
            {
                this.locale = reader.ReadString();
            }
        }

        /// <summary>
        /// ローカライズ文字列。
        /// </summary>
        public class LocalizableText : IChunk
        {
            /// <summary>
            /// 型名。例えば MessageOverlayProperties.DialogueProperties等。
            /// </summary>
            public string typeName;

            /// <summary>
            /// インスタンス名。nameプロパティしか参照できない場合等に参照。
            /// </summary>
            public string ownerName;

            /// <summary>
            /// プロパティ名。 Text等。
            /// </summary>
            public string propertyName;

            /// <summary>
            /// このプロパティを保持しているオブジェクトのGUID。
            /// ローカライズデータ内でユニークな値として利用する。
            /// </summary>
            public Guid guid;

            /// <summary>
            /// 付加情報。
            /// </summary>
            public Option option;

            /// <summary>
            /// メモ。
            /// </summary>
            public string memo = "";

            /// <summary>
            /// baseValue用セッター。
            /// </summary>
            public Action<string> baseValueSetter;

            /// <summary>
            /// userCulture での翻訳前の文字列。
            /// </summary>
            private string baseValue;      
            
            /// <summary>
            /// 選択言語への翻訳文字列一覧。
            /// </summary>
            public Dictionary<string, string> values = new Dictionary<string, string>();

            /// <summary>
            /// hash値。
            /// </summary>
            public Hashes hashes;

            /// <summary>
            /// Hashes keeps a back-reference to this instance and computes its strings lazily, so
            /// the fields must be filled (by the other constructor or by load) before Usage or
            /// Value is first read.
            /// </summary>
            public LocalizableText()
            {
                this.hashes = new Hashes(this);
            }

            /// <summary>
            /// Assigns baseValue to the field directly, so baseValueSetter is not invoked during
            /// construction; only later assignments through BaseValue reach it.
            /// </summary>
            public LocalizableText(string typeName, string ownerName, string propertyName, Guid guid, string baseValue, Action<string> baseValueSetter) : this()
            {
                this.typeName = typeName;
                this.ownerName = ownerName;
                this.propertyName = propertyName;
                this.guid = guid;
                this.baseValue = baseValue;
                this.baseValueSetter = baseValueSetter;
            }

            /// <summary>
            /// userCulture での翻訳前の文字列。
            /// </summary>
            public string BaseValue
            {
                // Stores the value, then forwards it to baseValueSetter when one is attached, so
                // writing BaseValue also pushes the text to wherever the delegate writes.
                // Hashes.Value caches baseValue on first read and does not see later assignments.
                set
                {
                    this.baseValue = value;
                    this.baseValueSetter?.Invoke(value);
                }
                get
                {
                    return this.baseValue;
                }
            }

            /// <summary>
            /// 付加情報。
            /// </summary>
            public class Option
            {
                /// <summary>
                /// 付加情報種別。
                /// </summary>
                public enum Type
                {
                    NONE,           //! 付加情報なし
                    EVENT_LINE,     //! イベント行
                }
                public Type type;
            }

            /// <summary>
            /// イベント行の付加情報。
            /// </summary>
            public class EventLineOption : Option
            {
                /// <summary>
                /// 所属しているイベントのGUID
                /// </summary>
                public Guid evGuid;

                /// <summary>
                /// 同じイベントの中での位置。
                /// </summary>
                public int sheetIndex = -1;

                /// <summary>
                /// 対象コマンド
                /// </summary>
                public Script.Command command;

                /// <summary>
                /// Always tags the option as EVENT_LINE; sheetIndex keeps -1 unless it is assigned
                /// afterwards.
                /// </summary>
                public EventLineOption(Guid guid, Script.Command cmd)
                {
                    this.type = Option.Type.EVENT_LINE;
                    this.evGuid = guid;
                    this.command = cmd;
                }
            }

            /// <summary>
            /// マッチング用名称。
            /// </summary>
            public string MatchName
            {
                // Script texts match by ownerName alone; any other type is qualified by its type
                // name, e.g. typeName "Cast" and ownerName "Hero" give "Cast\Hero", so same-named
                // owners of different types stay distinct.
                get
                {
                    string name = ownerName;
                    if (this.typeName != "Script")
                    {
                        //! Scriptじゃないときは typeName で区別。
                        //! typeName + "\\" + ownerName
                        name = this.typeName + "\\" + ownerName;
                    }
                    return name;
                }
            }

            /// <summary>
            /// メッセージテキストならtrue
            /// </summary>
            public bool IsMessageText
            {
                // True only for Script entries whose propertyName is exactly DIALOGUE, MESSAGE or
                // TELOP; the comparison is case-sensitive, and every message text is also an event
                // text.
                get
                {
                    return this.typeName == "Script" && (this.propertyName == "DIALOGUE" || this.propertyName == "MESSAGE" || this.propertyName == "TELOP");
                }
            }

            /// <summary>
            /// イベントテキストならtrue
            /// </summary>
            public bool IsEventText
            {
                get
                {
                    return this.typeName == "Script";
                }
            }

            /// <summary>
            /// 個別の文字列。
            /// </summary>
            public class TextEntry
            {
                /// <summary>
                /// 言語ID。 ja-JP等。
                /// </summary>
                public string langId;

                /// <summary>
                /// ローカライズ対象の文字列。
                /// </summary>
                public string value;
            }

            /// <summary>
            /// Stream layout is typeName, propertyName, 16 raw GUID bytes, an Int32 count, that
            /// many pairs of language id and translation, then memo. ownerName, baseValue, option
            /// and baseValueSetter are not written, so after load they stay unset until MergeText
            /// copies them from a collected item.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.typeName);
                writer.Write(this.propertyName);
                writer.Write(this.guid.ToByteArray());
                var vsavenum = this.values.Count;
                writer.Write(vsavenum);
                foreach (var kv in this.values)
                {
                    writer.Write(kv.Key);
                    // A null translation is stored as an empty string, so it loads back as ""
                    // rather than null.
                    writer.Write(kv.Value ?? string.Empty);
                }
                writer.Write(this.memo);
            }

            /// <summary>
            /// Must mirror save field for field; a language id repeated in the stream overwrites
            /// the earlier value.
            /// </summary>
            public void load(BinaryReader reader)
            {
                this.typeName = reader.ReadString();
                this.propertyName = reader.ReadString();
                this.guid = new Guid(reader.ReadBytes(16));
                int num = reader.ReadInt32();
                for (int i = 0; i < num; i++)
                {
                    string langId = reader.ReadString();
                    string value = reader.ReadString();
                    this.values[langId] = value;
                }
                // The memo is read only when Util.isEndOfStream returns false; otherwise memo
                // keeps its initial empty string.
                if( !Util.isEndOfStream( reader ) ) {
                    this.memo = reader.ReadString();
                }
            }


            /// <summary>
            /// 値取得。
            /// </summary>
            /// <param name="lang"></param>
            /// <param name="defaultLang"></param>
            /// <param name="str"></param>
            /// <returns></returns>
            public bool TryGetValue(string lang, string defaultLang, out string str)
            {
                // Looks up lang first, then defaultLang; when both miss, str is left null by
                // Dictionary.TryGetValue. Both arguments must be non-null, since Dictionary throws
                // on a null key. Example: values {en:"Yes"}, lang "fr", defaultLang "en" returns
                // true with "Yes".
                if (this.values.TryGetValue(lang, out str))
                {
                    //! 対象の言語があればそれを返す。
                    return true;
                }
                if (this.values.TryGetValue(defaultLang, out str))
                {
                    //! なければデフォルト。
                    return true;
                }
                //! デフォルトすらなければその他。

                return false;
            }

            /// <summary>
            /// hash値。
            /// </summary>
            public class Hashes
            {
                private string usage;
                private string value;
                private LocalizableText owner;

                /// <summary>
                /// Both hash strings are cached on first access and never recomputed, so changes to
                /// the owner's fields after that point are not reflected.
                /// </summary>
                public Hashes(LocalizableText owner)
                {
                    this.owner = owner;
                }

                public string Usage
                {
                    // Identity key made of typeName, propertyName and guid separated by the NUL
                    // character, e.g. "Script\0DIALOGUE\0<guid>". It ignores text and
                    // translations, so editing them keeps the same Usage; MergeText relies on this
                    // to pair stored and collected texts.
                    get
                    {
                        if (this.usage != null)
                        {
                            return this.usage;
                        }

                        //! 使用言語無関係なのでBaseValueや付加情報使用言語のvaluesは含めない。
                        this.usage = owner.typeName + Char.MinValue + owner.propertyName + Char.MinValue + owner.guid.ToString();

                        return this.usage;
                    }
                }

                public string Value
                {
                    get
                    {
                        // Content fingerprint: baseValue, a NUL, then the "lang=text" pairs sorted
                        // and joined with NUL, so dictionary order does not change it. Example:
                        // baseValue "Hi" with values {fr:"Salut", en:"Hi"} gives
                        // "Hi\0en=Hi\0fr=Salut".
                        if (this.value != null)
                        {
                            return this.value;
                        }

                        //! 使用を問わない。
                        this.value = owner.baseValue + Char.MinValue + String.Join(Char.MinValue.ToString(), owner.values.Select(v => v.Key + "=" + v.Value).OrderBy(v=>v));

                        return this.value;
                    }
                }
            }
        }

        /// <summary>
        /// 差し替え画像でローカライズする為のアセット管理。
        /// </summary>
        public class LocalizableResource : IChunk
        {
            /// <summary>
            /// リソースの型を文字列化したもの。
            /// </summary>
            public string resourceType;

            /// <summary>
            /// リソースの名前。元のリソースの名前から拾ってくる。
            /// </summary>
            public string ownerName;

            /// <summary>
            /// 対応する言語のリソース。
            /// </summary>
            public Dictionary<string, Guid> alternativeResources = new Dictionary<string, Guid>();

            /// <summary>
            /// 元のリソースへのGuid。
            /// </summary>
            public Guid originalResourceGuid;

            public LocalizableResource()
            {

            }

            /// <summary>
            /// resourceType records the runtime class name of the item, not the declared parameter
            /// type, so subclasses store their own name.
            /// </summary>
            public LocalizableResource(ResourceItem selectedResource)
            {
                this.resourceType = selectedResource.GetType().Name;
                this.ownerName = selectedResource.name;
                this.originalResourceGuid = selectedResource.guId;
            }

            /// <summary>
            /// Stream layout is resourceType, ownerName, the 16-byte original GUID, an Int32 count,
            /// then a language id and 16-byte GUID per alternative; the strings must be non-null
            /// for BinaryWriter.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.resourceType);
                writer.Write(this.ownerName);
                writer.Write(this.originalResourceGuid.ToByteArray());
                var vsavenum = this.alternativeResources.Count;
                writer.Write(vsavenum);
                foreach (var kv in this.alternativeResources)
                {
                    writer.Write(kv.Key);
                    writer.Write(kv.Value.ToByteArray());
                }
            }

            /// <summary>
            /// Reads in save order; a repeated language id keeps the last GUID.
            /// </summary>
            public void load(BinaryReader reader)
            {
                this.resourceType = reader.ReadString();
                this.ownerName = reader.ReadString();
                this.originalResourceGuid = new Guid(reader.ReadBytes(16));
                int num = reader.ReadInt32();
                for (int i = 0; i < num; i++)
                {
                    string langId = reader.ReadString();
                    Guid value = new Guid(reader.ReadBytes(16));
                    this.alternativeResources[langId] = value;
                }
            }


            /// <summary>
            /// 値取得。
            /// </summary>
            /// <param name="lang"></param>
            /// <param name="defaultLang"></param>
            /// <param name="guid"></param>
            /// <returns></returns>
            public bool TryGetValue(string lang, string defaultLang, out Guid guid)
            {
                // Same fallback order as LocalizableText.TryGetValue: lang first, then
                // defaultLang; guid is Guid.Empty when neither is present.
                if (this.alternativeResources.TryGetValue(lang, out guid))
                {
                    //! 対象の言語があればそれを返す。
                    return true;
                }
                if (this.alternativeResources.TryGetValue(defaultLang, out guid))
                {
                    //! なければデフォルト。
                    return true;
                }
                //! デフォルトすらなければその他。

                return false;
            }
        }

        /// <summary>
        /// Layout要素管理。
        /// </summary>
        public class LocalizableLayout : IChunk
        {
            /// <summary>
            /// リソースの名前。元のリソースの名前から拾ってくる。
            /// </summary>
            public string ownerName;

            /// <summary>
            /// 対応する言語のリソース。
            /// </summary>
            public Dictionary<string, Guid> alternativeResources = new Dictionary<string, Guid>();

            /// <summary>
            /// 元のリソースへのGuid。
            /// </summary>
            public Guid originalResourceGuid;

            public LocalizableLayout()
            {

            }

            /// <summary>
            /// Copies the node's name and GUID; alternativeResources starts empty.
            /// </summary>
            public LocalizableLayout(LayoutProperties.LayoutNode selectedResource)
            {
                this.ownerName = selectedResource.Name;
                this.originalResourceGuid = selectedResource.Guid;
            }

            /// <summary>
            /// Same format as LocalizableResource.save, without the leading resourceType field.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.ownerName);
                writer.Write(this.originalResourceGuid.ToByteArray());
                var vsavenum = this.alternativeResources.Count;
                writer.Write(vsavenum);
                foreach (var kv in this.alternativeResources)
                {
                    writer.Write(kv.Key);
                    writer.Write(kv.Value.ToByteArray());
                }
            }

            public void load(BinaryReader reader)
            {
                this.ownerName = reader.ReadString();
                this.originalResourceGuid = new Guid(reader.ReadBytes(16));
                int num = reader.ReadInt32();
                for (int i = 0; i < num; i++)
                {
                    string langId = reader.ReadString();
                    Guid value = new Guid(reader.ReadBytes(16));
                    this.alternativeResources[langId] = value;
                }
            }


            /// <summary>
            /// 値取得。
            /// </summary>
            /// <param name="lang"></param>
            /// <param name="defaultLang"></param>
            /// <param name="guid"></param>
            /// <returns></returns>
            public bool TryGetValue(string lang, string defaultLang, out Guid guid)
            {
                // Checks lang, then defaultLang; both must be non-null, and guid is Guid.Empty on
                // failure.
                if (this.alternativeResources.TryGetValue(lang, out guid))
                {
                    //! 対象の言語があればそれを返す。
                    return true;
                }
                if (this.alternativeResources.TryGetValue(defaultLang, out guid))
                {
                    //! なければデフォルト。
                    return true;
                }
                //! デフォルトすらなければその他。

                return false;
            }
        }

        /// <summary>
        /// 言語リソース名の初期値。
        /// </summary>
        public string fallbackLang = "";

        /// <summary>
        /// 言語リスト。
        /// </summary>
        public List<LanguageEntry> langs = new List<LanguageEntry>();

        /// <summary>
        /// ローカライズ文字列。
        /// </summary>
        public List<LocalizableText> texts = new List<LocalizableText>();

        /// <summary>
        /// ローカライズ画像。
        /// </summary>
        public List<LocalizableResource> resources = new List<LocalizableResource>();

        /// <summary>
        /// ローカライズレイアウト。
        /// </summary>
        public List<LocalizableLayout> layouts = new List<LocalizableLayout>();

        /// <summary>
        /// localizeTreeの開閉状態
        /// </summary>
        public Dictionary<string, Guid> treeNodeStatus = new Dictionary<string, Guid>();

        /// <summary>
        /// Seeds langs with the neutral form of the current culture, e.g. "ja-JP" becomes "ja".
        /// Under the invariant culture the name is empty, so the seeded locale is an empty string.
        /// load clears langs, so this seed survives only when no stored chunk is read.
        /// </summary>
        public LocalizeData()
        {
            //! 標準言語を追加
            var userCultureName = CultureInfo.CurrentCulture.Name;
            var ja = new CultureInfo(userCultureName.Split('-')[0]); 
            LanguageEntry item = new LanguageEntry
            {
                locale = ja.Name 
            };
            this.langs.Add(item);
        }

        /// <summary>
        /// Reads six sections in the order save writes them: languages, texts, resources,
        /// fallbackLang, layouts and tree state. Each list is cleared first, so loading replaces
        /// the constructor's defaults instead of appending to them. Items go through
        /// RomItem.readChunk, paired with RomItem.writeChunk in save.
        /// </summary>
        public void load(BinaryReader reader)
        {
            //!言語
            int num = reader.ReadInt32();
            this.langs.Clear();
            for (int i = 0; i < num; i++)
            {
                LanguageEntry item = new LanguageEntry();
                RomItem.readChunk(reader, item);
                this.langs.Add(item);
            }

            //! テキスト
            num = reader.ReadInt32();
            this.texts.Clear();
            for (int i = 0; i < num; i++)
            {
                LocalizableText item = new LocalizableText();
                RomItem.readChunk(reader, item);
                this.texts.Add(item);
            }

            //! アセット
            num = reader.ReadInt32();
            this.resources.Clear();
            for (int i = 0; i < num; i++)
            {
                LocalizableResource item = new LocalizableResource();
                RomItem.readChunk(reader, item);
                this.resources.Add(item);
            }

            //! リソース名のデフォルト言語
            this.fallbackLang = reader.ReadString();

            //! レイアウト
            num = reader.ReadInt32();
            // fallbackLang, read just above, sits between the resources and layouts sections in
            // the stream, so it must be read at that point to keep the later sections aligned.
            this.layouts.Clear();
            for (int i = 0; i < num; i++)
            {
                LocalizableLayout item = new LocalizableLayout();
                RomItem.readChunk(reader, item);
                this.layouts.Add(item);
            }

            //! ツリーの折りたたみ情報
            num = reader.ReadInt32();
            this.treeNodeStatus.Clear();
            for (int i = 0; i < num; i++)
            {
                string owner = reader.ReadString();
                // Pairs with the 16 bytes save writes through ToByteArray; a repeated owner key
                // keeps the last GUID.
                Guid guid = Util.readGuid(reader);
                this.treeNodeStatus[owner] = guid;
            }
        }

        /// <summary>
        /// Each collection is preceded by an Int32 count; any change to this order needs the same
        /// change in load.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            //! 言語
            writer.Write(this.langs.Count);
            foreach (var item in this.langs)
            {
                RomItem.writeChunk(writer, item);
            }
            //! テキスト
            writer.Write(this.texts.Count);
            foreach (var item in this.texts)
            {
                RomItem.writeChunk(writer, item);
            }
            //! アセット
            writer.Write(this.resources.Count);
            foreach (var item in this.resources)
            {
                RomItem.writeChunk(writer, item);
            }
            //! リソース名のデフォルト言語
            writer.Write(this.fallbackLang);
            //! レイアウト
            writer.Write(this.layouts.Count);
            foreach (var item in this.layouts)
            {
                RomItem.writeChunk(writer, item);
            }

            //! ツリーの折りたたみ情報
            writer.Write(this.treeNodeStatus.Count);
            foreach (var i in this.treeNodeStatus)
            {
                writer.Write(i.Key);
                writer.Write(i.Value.ToByteArray());
            }
        }

        /// <summary>
        /// Catalogから読み込む。
        /// </summary>
        /// <param name="catalog"></param>
        /// <returns></returns>
        public static LocalizeData LoadFromCatalog(Catalog catalog)
        {
            // Starts from a default instance, so a catalog with no matching chunk yields the
            // seeded current-culture language and empty lists.
            var localizeData = new LocalizeData();
            var findChunks = catalog.getFilteredExtraChunkList(ChunkID);
            if (0 < findChunks.Count)
            {
                // Only the first matching chunk is read; any further chunks with the same ID are
                // ignored.
                findChunks[0].readChunk( localizeData );
            }

            return localizeData;
        }

        /// <summary>
        /// Catalogに書き込む。
        /// </summary>
        /// <param name="catalog"></param>
        public void SaveToCatalog(Catalog catalog)
        {
            // Reuses the first existing chunk with ChunkID and creates one only when none exists,
            // so repeated saves write into the same chunk instead of adding another.
            ExtraChunk chunk = null;
            var findChunks = catalog.getFilteredExtraChunkList(ChunkID);
            if (findChunks.Count == 0)
            {
                chunk = new ExtraChunk(ChunkID);
                catalog.addItem(chunk, Catalog.OVERWRITE_RULES.SKIP);
            }
            else
            {
                chunk = findChunks[0];
            }

            // Serialization happens before the flag updates below, which only read this.resources
            // and do not change the written bytes.
            chunk.writeChunk(this);

            //! リソースのローカライズフラグを解除しておく。
            foreach (var item in catalog.getFiltered<ResourceItem>())
            {
                // Every ResourceItem is cleared first so that resources no longer used as
                // alternatives lose the flag; the next loop sets it again only for those still
                // referenced.
                item.ForceExportByLocalize = false;
            }

            //! ローカライズさせられているリソースにフラグ
            foreach (var lcres in this.resources)
            {
                foreach (var subres in lcres.alternativeResources)
                {
                    // Only alternative resources are flagged, not originalResourceGuid; GUIDs that
                    // no longer resolve to a ResourceItem are skipped.
                    var ritem = catalog.getItemFromGuid<ResourceItem>(subres.Value);
                    if (ritem != null)
                    {
                        ritem.ForceExportByLocalize = true;
                    }
                }
            }
        }

        /// <summary>
        /// テキスト一覧を統合、検索して該当の文字列を作成する。
        /// </summary>
        /// <param name="textList"></param>
        internal void MergeText(List<LocalizableText> textList, out List<Tuple<LocalizableText, LocalizableText>> newKnownTexts, out List<LocalizableText> missingTexts, out List<LocalizableText> newAndModifiedTexts)
        {
            //! 既存データに見つからなかったテキスト。
            List<LocalizableText> newEventTexts = new List<LocalizableText>();
            // newAndModifiedTexts receives every entry of textList after merging: the stored
            // object when matched, the new item otherwise. missingTexts receives stored texts with
            // no counterpart in textList. newKnownTexts pairs unmatched new texts with a stored
            // text that has the same BaseValue and at least one translation.
            newKnownTexts = new List<Tuple<LocalizableText, LocalizableText>>();
            newAndModifiedTexts = new List<LocalizableText>();

            //! 重複しているものがあったら報告して重複しているものを除外
            var usageMap = this.texts.GroupBy(x => x.hashes.Usage);
            // Duplicates are only logged. The dictionary below keeps the last text of each Usage
            // group, and the other duplicates disappear from both the merged list and
            // missingTexts.
            foreach (var i in usageMap)
            {
                if (1 < i.Count())
                {
                    System.Console.WriteLine("Usageが重複しているテキストがあります。Usage=" + i.Key + " TypeName=" + i.First().typeName + " OwnerName=" + i.First().ownerName + " PropertyName=" + i.First().propertyName + " BaseValue=" + i.First().BaseValue);
                }
            }

            var dictTexts = usageMap.ToDictionary(x => x.Last().hashes.Usage, x => x.Last());

            // this.texts is rebuilt in textList order, so stored texts absent from textList leave
            // the data and are reported only through missingTexts.
            this.texts = new List<LocalizableText>();

            foreach( var item in textList)
            {
                //! ハッシュを元に検索して見つかったら移行して見つからなかったらスペシャル扱い。
                var usage = item.hashes.Usage;

                // Removing the match from dictTexts makes a second textList item with the same
                // Usage count as new, and leaves exactly the unmatched stored texts in dictTexts.
                if ( dictTexts.ContainsKey( usage ) ) {
                    var x = dictTexts[usage];
                    dictTexts.Remove(usage);
                    this.texts.Add(x);

                    //! BaseValueのsetterを更新しておく。
                    x.baseValueSetter = item.baseValueSetter;
                    // The setter is swapped first, so this assignment invokes the collected item's
                    // setter with its own value. ownerName and option are not persisted, so they
                    // are refreshed from the collected item, while typeName, propertyName and guid
                    // already agree through Usage.
                    x.BaseValue = item.BaseValue;
                    x.ownerName = item.ownerName;
                    x.option = item.option;
                    // Translations merge key by key: incoming values overwrite stored ones for the
                    // same language, and stored languages missing from item are kept. Example:
                    // stored {en:"Hi", fr:"Salut"} plus incoming {en:"Hello"} gives {en:"Hello",
                    // fr:"Salut"}.
                    foreach( var entry in item.values ) {
                        x.values[ entry.Key ] = entry.Value;
                    }
                    newAndModifiedTexts.Add(x);
                    //! 見つかった。基本的にOKなので特に出力無し。
                }
                else
                {
                    // An unmatched collected item is kept as is, with its own setter and values,
                    // and is also queued for the BaseValue search below.
                    newAndModifiedTexts.Add(item);
                    //! 見つかっていない。
                    newEventTexts.Add(item);
                    this.texts.Add(item);
                }
            }

            // Example: stored A (usage u1) and B (u2), textList C (u1) and D (u3) give texts [A
            // updated from C, D], missingTexts [B], newAndModifiedTexts [A, D].
            missingTexts = dictTexts.Values.ToList();
            // Texts with an empty ownerName or BaseValue are dropped from the stored list only;
            // they still appear in newAndModifiedTexts and, when unmatched, in newEventTexts.
            this.texts = this.texts.Where(x => !string.IsNullOrEmpty(x.ownerName) && !string.IsNullOrEmpty(x.BaseValue) ).ToList();

            //! BaseValueからtextを探す
            Dictionary<string, LocalizableText> baseValueDict = this.texts.Where(x => x.values.Values.Any(v => !string.IsNullOrEmpty(v))).GroupBy(x => x.BaseValue).ToDictionary(x => x.Last().BaseValue, x => x.Last());

            // baseValueDict maps each BaseValue to the last remaining text that has at least one
            // non-empty translation. Example: if stored A has BaseValue "Yes" and {en:"Yes"}, a
            // new text D with BaseValue "Yes" is reported as the pair (D, A).
            foreach (var target in newEventTexts)
            {
                // The null check is needed because Dictionary.ContainsKey throws on a null key;
                // new texts without an equal BaseValue are not reported here.
                if (target.BaseValue != null && baseValueDict.ContainsKey(target.BaseValue))
                {
                    //! 見つかったものをtupleで
                    newKnownTexts.Add(Tuple.Create(target, baseValueDict[target.BaseValue]));
                }
            }
        }
    }
}
