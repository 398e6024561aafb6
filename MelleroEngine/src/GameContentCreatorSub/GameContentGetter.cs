/*
 * Routes requests for game content text to one getter object per content category, and fills
 * slider renderers with current and maximum values. Get builds the category-to-getter table once,
 * handing every getter the dictionary lists from DictionaryPropertyCache. It then finds the
 * category whose type range contains the content type and delegates to that getter. GetSliderValue
 * handles slider types itself, reading party, reserve, current-member or save-data characters in
 * play mode and catalog casts in preview mode. The getter table, ROM list cache and dictionary
 * lists are static and shared until ClearCache drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Engine.GameContentGetter;
using static Mellero.Common.Rom.GameContentParser;

#pragma warning disable SA1204 // 静的な要素は、静的でない要素より前に並べなければなりません
namespace Mellero.Engine.GameContentCreatorSub
{
    /// <summary>
    /// ゲームコンテンツ取得処理のプロキシ
    /// </summary>
    public class GameContentGetter
    {
        /// <summary>
        /// ゲームコンテンツのタイプ範囲（開始・終了）とコンテンツカテゴリの対応
        /// </summary>
        private static readonly (ContentType, ContentType, ContentCategory)[] contentRangeArray = new (ContentType, ContentType, ContentCategory)[]
        {
            (ContentType.GAME_BEGIN,                    ContentType.GAME_END,                   ContentCategory.Game          ),
            (ContentType.PARTY_CAST_BEGIN,              ContentType.PARTY_CAST_END,             ContentCategory.PartyCast     ),
            (ContentType.CURRENT_PARTY_CAST_BEGIN,      ContentType.CURRENT_PARTY_CAST_END,     ContentCategory.CurrentPartyCast),
            (ContentType.RESERVE_PARTY_CAST_BEGIN,      ContentType.RESERVE_PARTY_CAST_END,     ContentCategory.ReservePartyCast),
            (ContentType.CURRENT_DISPLAY_CAST_BEGIN,    ContentType.CURRENT_DISPLAY_CAST_END,   ContentCategory.CurrentCast   ),
            (ContentType.SAVE_DATA_BEGIN,               ContentType.SAVE_DATA_END,              ContentCategory.SaveData      ),
            (ContentType.CURRENT_SAVE_DATA_BEGIN,       ContentType.CURRENT_SAVE_DATA_END,      ContentCategory.CurrentSaveData),
            (ContentType.ITEM_BEGIN,                    ContentType.ITEM_END,                   ContentCategory.Item          ),
            (ContentType.CURRENT_ITEM_BEGIN,            ContentType.CURRENT_ITEM_END,           ContentCategory.CurrentItem   ),
            (ContentType.SKILL_BEGIN,                   ContentType.SKILL_END,                  ContentCategory.Skill         ),
            (ContentType.CURRENT_SKILL_BEGIN,           ContentType.CURRENT_SKILL_END,          ContentCategory.CurrentSkill  ),
            (ContentType.EQUIPPED_ITEM_BEGIN,           ContentType.EQUIPPED_ITEM_END,          ContentCategory.Equipment     ),
            (ContentType.DICTIONARY_CONTENT_BEGIN,      ContentType.DICTIONARY_CONTENT_END,     ContentCategory.Dictionary    ),
            (ContentType.CURRENT_DICTIONARY_BEGIN,      ContentType.CURRENT_DICTIONARY_END,     ContentCategory.CurrentDictionary),
            (ContentType.ITEM_DICTIONARY_BEGIN,         ContentType.ITEM_DICTIONARY_END,        ContentCategory.ItemDictionary),
            (ContentType.CURRENT_ITEM_DICTIONARY_BEGIN, ContentType.CURRENT_ITEM_DICTIONARY_END,ContentCategory.CurrentItemDictionary),
            (ContentType.SKILL_DICTIONARY_BEGIN,        ContentType.SKILL_DICTIONARY_END,       ContentCategory.SkillDictionary),
            (ContentType.CURRENT_SKILL_DICTIONARY_BEGIN,ContentType.CURRENT_SKILL_DICTIONARY_END,ContentCategory.CurrentSkillDictionary),
            (ContentType.SHOP_BEGIN,                    ContentType.SHOP_END,                   ContentCategory.Shop          ),
            (ContentType.SELECT_SHOP_BEGIN,             ContentType.SELECT_SHOP_END,            ContentCategory.SelectShop    ),
            (ContentType.EVENT_BEGIN,                   ContentType.EVENT_END,                  ContentCategory.Event         ),
            (ContentType.BACKLOG_BEGIN,                 ContentType.BACKLOG_END,                ContentCategory.BackLog       ),
            (ContentType.BATTLE_BEGIN,                  ContentType.BATTLE_END,                 ContentCategory.Battle        ),
            (ContentType.INPUT_CONFIG_BEGIN,            ContentType.INPUT_CONFIG_END,           ContentCategory.InputConfig   ),
        };
        #region ゲットーさん達
        /// <summary>
        /// ゲームのコンテンツ取得者
        /// </summary>
        private static Dictionary<ContentCategory, AbstractContentGetter> contentGetters;

        /// <summary>
        /// 取得したコンテンツのキャッシュをクリアする
        /// </summary>
        static public void ClearCache()
        {
            // The three lists are set to null on the shared instance before the field reference is
            // dropped. Any object that still holds this same DictionaryProperty instance therefore
            // sees null lists rather than stale ones. The next DictionaryPropertyCache read builds
            // a new instance from the catalog.
            if (dictionaryProperty_ != null)
            {
                dictionaryProperty_.DictionaryCasts = null;
                dictionaryProperty_.DictionaryItems = null;
                dictionaryProperty_.DictionarySkills = null;
            }
            dictionaryProperty_ = null;
            // The null-conditional call covers a clear that happens before any Get. Setting the
            // field to null afterwards is what makes CreateContentGetters build a new table on the
            // next Get. That builder only runs while the field is null, so the next caller's
            // gameMain, catalog and flags are the ones the new getters receive.
            contentGetters?.Clear();
            contentGetters = null;
            // romListCache is initialised at its declaration and is only cleared by this class, so
            // it is emptied in place. The next GetRomList for each type queries the catalog again.
            romListCache.Clear();
        }

        /// <summary>
        /// 指定されたコンテンツのROMリストを取得する
        /// </summary>
        internal static IEnumerable<T> GetRomList<T>() where T : RomItem
        {
            // Results are cached per requested element type, so the catalog is queried once per
            // type between clears. Cast<T> is lazy: the returned sequence reads the cached list
            // when it is enumerated, and any element that is not a T throws InvalidCastException
            // at that point.
            var tp = typeof(T);
            if (romListCache.ContainsKey(tp))
            {
                return romListCache[tp].Cast<T>();
            }
            // The lookup goes through the Catalog.sInstance singleton rather than a catalog
            // argument. The cached list for a type therefore reflects whatever that singleton held
            // on the first call for that type since the last clear.
            romListCache[tp] = Catalog.sInstance.getFilteredItemList(tp);
            return romListCache[tp].Cast<T>();
        }

        /// <summary>
        /// 取得したROMリストのキャッシュ
        /// </summary>
        internal static Dictionary<Type, List<RomItem>> romListCache = new Dictionary<Type, List<RomItem>>();
        /// <summary>
        /// 取得した図鑑のキャッシュ
        /// </summary>
        internal static AbstractContentGetter.DictionaryProperty dictionaryProperty_ = null;
        /// <summary>
        /// 図鑑形式の図式を生成する為に必要な情報をキャッシュする
        /// </summary>
        internal static AbstractContentGetter.DictionaryProperty DictionaryPropertyCache
        {
            // Builds the three dictionary lists once and returns the same instance on later reads
            // until ClearCache resets dictionaryProperty_. Each list follows one rule: entries are
            // walked in ascending index order and those without UsePictBook are skipped. An entry
            // with an empty link Guid stands for itself. An entry with a link Guid is replaced by
            // its target, provided the target exists and has UsePictBook set. Contains removes
            // duplicates, so each entry keeps the position where it first appears.
            get
            {
                if (dictionaryProperty_ != null) { return dictionaryProperty_; }
                // The instance is stored in the field first, and its lists are then assigned one
                // at a time. It holds all three lists only once the getter reaches its return.
                dictionaryProperty_ = new AbstractContentGetter.DictionaryProperty();

                var casts = new List<Cast>();
                // getIndexedItemList yields pairs of entry and index. Ordering on Item2 puts list
                // positions in index order, whatever order the catalog returns the pairs in.
                // ToList materialises the sorted sequence before the loop starts doing its Guid
                // lookups.
                foreach (var cast in Catalog.sInstance.getIndexedItemList<Cast>()
                                            .OrderBy(x => x.Item2)
                                            .Select(x => x.Item1)
                                            .ToList())
                {
                    // Null entries in the indexed list are skipped, as are casts with UsePictBook
                    // off, so neither adds anything to the list.
                    if (cast != null && cast.UsePictBook)
                    {
                        // An empty PictBookCast marks a cast that is its own dictionary entry. The
                        // Contains check keeps it from appearing twice if a linked cast already
                        // added it.
                        if (cast.PictBookCast == System.Guid.Empty)
                        {
                            if (!casts.Contains(cast))
                            {
                                casts.Add(cast);
                            }
                        }
                        else
                        {
                            // A linked cast contributes its target instead of itself. Example:
                            // index 0 is cast A linked to C, index 1 is B with no link, and index
                            // 2 is C with no link. The walk adds C at A's turn, then adds B, then
                            // skips C at index 2 as already present, giving [C, B]. Only one level
                            // is followed, so the target is added even if its own PictBookCast is
                            // set.
                            var parent = Catalog.sInstance.getItemFromGuid<Cast>(cast.PictBookCast);
                            // If the target cannot be found or has UsePictBook off, the linked
                            // cast adds nothing at all, not even itself.
                            if (parent != null && parent.UsePictBook && !casts.Contains(parent))
                            {
                                casts.Add(parent);
                            }
                        }
                    }
                }
                dictionaryProperty_.DictionaryCasts = casts;

                // Items follow the same rule as casts, with PictBookItem as the link and NItem
                // lookups. The list position of a linked group is where its first member appears
                // in index order.
                var items = new List<NItem>();
                foreach (var item in Catalog.sInstance.getIndexedItemList<NItem>()
                                            .OrderBy(x => x.Item2)
                                            .Select(x => x.Item1)
                                            .ToList())
                {
                    if (item != null && item.UsePictBook)
                    {
                        if (item.PictBookItem == System.Guid.Empty)
                        {
                            if (!items.Contains(item))
                            {
                                items.Add(item);
                            }
                        }
                        else
                        {
                            // A missing target, or one with UsePictBook off, leaves the linked
                            // item out of the list entirely.
                            var parent = Catalog.sInstance.getItemFromGuid<NItem>(item.PictBookItem);
                            if (parent != null && parent.UsePictBook && !items.Contains(parent))
                            {
                                items.Add(parent);
                            }
                        }
                    }
                }
                dictionaryProperty_.DictionaryItems = items;

                // Skills follow the same rule again, with PictBookSkill as the link and NSkill
                // lookups.
                var skills = new List<NSkill>();
                foreach (var skill in Catalog.sInstance.getIndexedItemList<NSkill>()
                                             .OrderBy(x => x.Item2)
                                             .Select(x => x.Item1)
                                             .ToList())
                {
                    if (skill != null && skill.UsePictBook)
                    {
                        if (skill.PictBookSkill == System.Guid.Empty)
                        {
                            if (!skills.Contains(skill))
                            {
                                skills.Add(skill);
                            }
                        }
                        else
                        {
                            // As with casts and items, only the direct target is considered, and
                            // it is added once no matter how many skills link to it.
                            var parent = Catalog.sInstance.getItemFromGuid<NSkill>(skill.PictBookSkill);
                            if (parent != null && parent.UsePictBook && !skills.Contains(parent))
                            {
                                skills.Add(parent);
                            }
                        }
                    }
                }
                dictionaryProperty_.DictionarySkills = skills;

                // Later reads take the early return at the top. Catalog changes made after this
                // point are not reflected until ClearCache clears the field.
                return dictionaryProperty_;
            }
        }

        /// <summary>
        /// 各ゲームコンテンツの取得者を作成する
        /// </summary>
        /// <param name="gameMain">ゲーム情報</param>
        /// <param name="catalog">RomCatalog</param>
        /// <param name="dictionaryProperty">ディクショナリ用情報</param>
        /// <param name="isPreview">プレビューであるか</param>
        /// <param name="isThumbnail">サムネイルであるか</param>
        private static void CreateContentGetters(GameMain gameMain, Catalog catalog,
                                                 AbstractContentGetter.DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
        {
            // もうインスタンスが存在していれば生成はしない
            if (contentGetters != null) { return; }

            // The table holds one getter for each of the 24 categories listed in
            // contentRangeArray. Every getter gets the same dictionaryProperty instance and the
            // same preview and thumbnail flags, fixed for the table's lifetime. Dictionary.Add
            // throws on a duplicate key, so each category may appear only once here.
            contentGetters = new Dictionary<ContentCategory, AbstractContentGetter>();
            // The Game category uses the class of the same name from the
            // Mellero.Engine.GameContentGetter namespace. It is written fully qualified because
            // this class is also named GameContentGetter.
            contentGetters.Add(ContentCategory.Game,                    new Mellero.Engine.GameContentGetter.GameContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.PartyCast,               new PartyContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentPartyCast,        new CurrentPartyContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.ReservePartyCast,        new ReserveContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentCast,             new CurrentMemberContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.SaveData,                new SaveContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentSaveData,         new CurrentSaveContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Item,                    new ItemContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentItem,             new CurrentItemContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Skill,                   new SkillContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentSkill,            new CurrentSkillContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Equipment,               new EquipmentContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Dictionary,              new DictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentDictionary,       new CurrentDictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.ItemDictionary,          new ItemDictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentItemDictionary,   new CurrentItemDictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.SkillDictionary,         new SkillDictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.CurrentSkillDictionary,  new CurrentSkillDictionaryContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Shop,                    new ShopContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.SelectShop,              new SelectShopContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Event,                   new EventContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.BackLog,                 new BackLogContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.Battle,                  new BattleContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
            contentGetters.Add(ContentCategory.InputConfig,             new InputConfigContentGetter(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail));
        }

        /// <summary>
        /// ゲームコンテンツの文字列を取得する
        /// </summary>
        /// <param name="content">解析済みのコンテンツ情報</param>
        /// <param name="gameContent">ゲームコンテンツ情報。プレビューでは null が渡ります</param>
        /// <param name="needChangeSize">返す文字列により、文字列表示コンポーネントの大きさを変えるかを
        /// アウトパラメータに出力する</param>
        /// <param name="forceEmptyText">この処理で生成する文字列を無条件で指定文字列で強制的に入れ替えるか</param>
        /// <param name="gameMain">ゲームメイン情報</param>
        /// <param name="catalog">RomCatalog</param>
        /// <param name="isPreview">プレビューかどうか</param>
        /// <param name="isThumbnail">サムネイルかどうか</param>
        /// <param name="owner">所有者</param>
        /// <param name="result">レンダリング情報</param>
        /// <param name="refStatusUpDown">Up / Down の符号</param>
        /// <returns>表示対象のゲームコンテンツの文字列</returns>
        internal static string Get(CachedResult.Content content, AbstractRenderObject.GameContent gameContent, ref bool needChangeSize, ref bool forceEmptyText,
                                   GameMain gameMain, Catalog catalog, bool isPreview, bool isThumbnail, GameContentCreator owner,
                                   GameContentCreator.RenderContent result, ref StatusUpDown refStatusUpDown)
        {

            // Getters are created only while the table is null. As a result, gameMain, catalog,
            // isPreview and isThumbnail from this call are used only on the first call after
            // start-up or after ClearCache, and later calls reuse the existing getters.
            // DictionaryPropertyCache is evaluated on every call, but after its first build it
            // just returns the cached instance.
            CreateContentGetters(gameMain, catalog, DictionaryPropertyCache, isPreview, isThumbnail);

            // The scan is linear and stops at the first range that contains the type. Array order
            // therefore decides the category if two ranges ever overlap.
            for (var idx = 0; idx < contentRangeArray.Length; ++idx)
            {
                // Ranges are half-open: the BEGIN value is included and the END value is excluded.
                // A type equal to an END value matches only if it falls inside another entry's
                // range. Otherwise the loop finishes and the method returns an empty string.
                if (contentRangeArray[idx].Item1 <= content.type && content.type < contentRangeArray[idx].Item2)
                {
                    // Every category in contentRangeArray has a getter in the table, so this break
                    // is reached only if the two stop matching. It ends the search at once instead
                    // of trying later ranges, which leads to the empty-string return.
                    if (!contentGetters.ContainsKey(contentRangeArray[idx].Item3))
                    { break; }
                    // The getters are shared by all calls, so SetParameters must run right before
                    // Get to load this call's content, gameContent, owner and result. The ref
                    // arguments are passed straight through, letting the getter update
                    // needChangeSize, forceEmptyText and refStatusUpDown for the caller.
                    contentGetters[contentRangeArray[idx].Item3].SetParameters(content, gameContent, owner, result);
                    return contentGetters[contentRangeArray[idx].Item3].Get(ref needChangeSize, ref forceEmptyText, ref refStatusUpDown);
                }
            }

            // A content type outside every range yields an empty string and leaves the ref
            // arguments as the caller set them.
            return "";
        }
        #endregion

        #region ゲームコンテンツ（値取得系）
        /// <summary>
        /// スライダー用のゲームコンテンツの値を取得する
        /// </summary>
        /// <param name="content">解析済みのコンテンツ情報</param>
        /// <param name="gameContent">ゲームコンテンツ情報。プレビューでは null が渡ります</param>
        /// <param name="gameMain">ゲームメイン情報</param>
        /// <param name="catalog">RomCatalog</param>
        /// <param name="isPreview">プレビューかどうか</param>
        /// <param name="owner">所有者</param>
        /// <returns>表示対象のゲームコンテンツの値を取得できるか</returns>
        internal static bool GetSliderValue(CachedResult.Content content, AbstractRenderObject.GameContent gameContent,
            GameMain gameMain, Catalog catalog, bool isPreview, SliderRenderer owner)
        {
            // A missing attribute reads as int.MaxValue, so a check such as casts.Count > i fails
            // and the case takes its no-data path instead of indexing past the end. Example: with
            // attrs empty, getAttr(0) returns int.MaxValue, and party.Count > int.MaxValue is
            // false.
            int getAttr(int index)
            {
                if (index >= content.attrs.Count) { return int.MaxValue; }
                return content.attrs[index];
            };

            // The slider is assumed drawable up front. Cases that find no data switch it off and
            // still return true. Cases that break instead leave it on and make the method return
            // false; this happens for unknown types and for several preview-mode and save-data
            // misses.
            owner.ShouldDrawVariableSlider = true;
            switch (content.type)
            {
                // attrs[0] is the party index and attrs[1] is the status number passed on to the
                // Cast or Hero overload. In both modes, any miss hides the slider and returns
                // true. A miss includes a status number that GetCastStatusParamInfo does not flag
                // as synced.
                case ContentType.SLIDER_CONTENT_PARTY_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        // Preview has no party, so catalog casts stand in, indexed by the same
                        // attrs[0]. The list is fetched from the catalog on each call rather than
                        // through GetRomList.
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (content.attrs.Count > 1 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // GetFilteredPartyCasts returns either a non-empty list or a new empty
                        // one, never null, so Count can be read without a null check.
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        var i = getAttr(0);
                        if (content.attrs.Count > 1 && party.Count > i && GetSliderValue(party[i], getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                    }
                    owner.ShouldDrawVariableSlider = false;
                    return true;

                // This current-party variant takes the cast index from owner.PageIndex instead of
                // an attribute, and attrs[0] becomes the status number. A PageIndex of -1 or less
                // counts as no page. A preview miss breaks and returns false with the slider still
                // flagged to draw; a play-mode miss hides it and returns true.
                case ContentType.SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (content.attrs.Count > 0 && owner.PageIndex > -1 && casts.Count > owner.PageIndex && GetSliderValue(casts[owner.PageIndex] as Cast, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        if (content.attrs.Count > 0 && owner.PageIndex > -1 && party.Count > owner.PageIndex && GetSliderValue(party[owner.PageIndex], getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // The current-member variant reads gameContent.Hero null-conditionally, because
                // gameContent may be null. Preview uses the first catalog cast. attrs[0] is the
                // status number.
                case ContentType.SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (content.attrs.Count > 0 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (content.attrs.Count > 0 && hero != null && GetSliderValue(hero, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Handled exactly like the current-member case above: Hero in play mode, the first
                // catalog cast in preview, and attrs[0] as the status number.
                case ContentType.SLIDER_CONTENT_CURRENT_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (content.attrs.Count > 0 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (content.attrs.Count > 0 && hero != null && GetSliderValue(hero, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // HP cases use fixed HP fields instead of a status number. In preview, the cast's
                // HP is passed as both current and maximum, so the slider shows full. In play,
                // hitpoint and maxHitpoint set the fill; for example, 30 of 120 fills a quarter.
                case ContentType.SLIDER_CONTENT_PARTY_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        var i = getAttr(0);
                        if (party.Count > i)
                        {
                            var hero = party[i];
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                    }
                    // Both a preview miss and a play miss of this case end here, hiding the slider
                    // and returning true.
                    owner.ShouldDrawVariableSlider = false;
                    return true;

                // PageIndex selects the party member. Unlike the indexed case above, a preview
                // miss here breaks and returns false.
                case ContentType.SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (owner.PageIndex > -1 && casts.Count > owner.PageIndex)
                        {
                            var cast = casts[owner.PageIndex] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        if (owner.PageIndex > -1 && party.Count > owner.PageIndex)
                        {
                            var hero = party[owner.PageIndex];
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Play mode reads the hero attached to gameContent, and preview takes catalog cast
                // 0. Only the play-mode miss hides the slider.
                case ContentType.SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (hero != null)
                        {
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // MP cases differ from HP only in play mode, where values come from
                // SetCurrentMagicpointSliderValue. That helper prefers the configured maximum-MP
                // status and otherwise falls back to the magicpoint fields. Preview still shows
                // the catalog MP as full.
                case ContentType.SLIDER_CONTENT_PARTY_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        var i = getAttr(0);
                        if (party.Count > i)
                        {
                            var hero = party[i];
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        // Only a play-mode miss hides the slider here; a preview miss breaks out
                        // of the switch and returns false.
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // PageIndex selects the party member for MP, with the same preview-false and
                // play-hidden outcomes as the PageIndex HP case.
                case ContentType.SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (owner.PageIndex > -1 && casts.Count > owner.PageIndex)
                        {
                            var cast = casts[owner.PageIndex] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var party = GetFilteredPartyCasts(gameMain, gameContent);
                        if (owner.PageIndex > -1 && party.Count > owner.PageIndex)
                        {
                            var hero = party[owner.PageIndex];
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // The current member's MP in play goes through the same maximum-MP status lookup;
                // preview shows catalog cast 0's MP as full.
                case ContentType.SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (hero != null)
                        {
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // EXP cases show a fixed 100 of 100 in preview, so the preview does not depend on
                // any catalog cast. Play mode shows progress from GetExpSliderValues. This case
                // and the other party, reserve and member EXP cases hide the slider on a miss and
                // never return false.
                case ContentType.SLIDER_CONTENT_PARTY_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var party = GetFilteredPartyCasts(gameMain, gameContent);
                            var i = getAttr(0);
                            if (party.Count > i)
                            {
                                var hero = party[i];
                                // The bool result of GetExpSliderValues is ignored. When no exp
                                // info exists, both outputs stay 0, so the slider is set to 0 of 0
                                // rather than hidden.
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                case ContentType.SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var party = GetFilteredPartyCasts(gameMain, gameContent);
                            if (owner.PageIndex > -1 && party.Count > owner.PageIndex)
                            {
                                var hero = party[owner.PageIndex];
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                case ContentType.SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var hero = gameContent?.Hero;
                            if (hero != null)
                            {
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                // Reserve cases mirror the party cases but read gameMain.data.party.Reserves
                // directly, without the layout filtering that GetFilteredPartyCasts applies.
                // Unlike the party parameter case, a preview miss here breaks and returns false.
                case ContentType.SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (content.attrs.Count > 1 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        var i = getAttr(0);
                        if (content.attrs.Count > 1 && reserves.Count > i && GetSliderValue(reserves[i], getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // PageIndex picks the reserve member, and attrs[0] becomes the status number, as
                // in the current-party parameter case.
                case ContentType.SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (content.attrs.Count > 0 && owner.PageIndex > -1 && casts.Count > owner.PageIndex && GetSliderValue(casts[owner.PageIndex] as Cast, getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        if (content.attrs.Count > 0 && owner.PageIndex > -1 && reserves.Count > owner.PageIndex && GetSliderValue(reserves[owner.PageIndex], getAttr(0), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // attrs[0] chooses the character: exactly 1 selects gameContent.Reserve, and any
                // other value keeps gameContent.Hero, including a missing attribute that reads as
                // int.MaxValue. attrs[1] is the status number, so even preview requires two
                // attributes.
                case ContentType.SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (content.attrs.Count > 1 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (getAttr(0) == 1)
                        {
                            hero = gameContent?.Reserve;
                        }
                        // When the chosen character is null, for example no Reserve on
                        // gameContent, the slider is hidden rather than falling back to the hero.
                        if (content.attrs.Count > 1 && hero != null && GetSliderValue(hero, getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Reserve HP is selected by the attrs[0] index: catalog HP shown as full in
                // preview, and hitpoint of maxHitpoint in play.
                case ContentType.SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        var i = getAttr(0);
                        if (reserves.Count > i)
                        {
                            var hero = reserves[i];
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // PageIndex picks the reserve member for HP; a preview miss breaks, and a play
                // miss hides the slider.
                case ContentType.SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (owner.PageIndex > -1 && casts.Count > owner.PageIndex)
                        {
                            var cast = casts[owner.PageIndex] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        if (owner.PageIndex > -1 && reserves.Count > owner.PageIndex)
                        {
                            var hero = reserves[owner.PageIndex];
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Uses the same Hero-or-Reserve choice by attrs[0] as the parameter case, applied
                // to hitpoint and maxHitpoint.
                case ContentType.SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (getAttr(0) == 1)
                        {
                            hero = gameContent?.Reserve;
                        }
                        if (hero != null)
                        {
                            owner.SetVariable(owner.VariableText, hero.hitpoint, hero.maxHitpoint, 0, true);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // In play, reserve MP goes through SetCurrentMagicpointSliderValue exactly as
                // party MP does.
                case ContentType.SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        var i = getAttr(0);
                        if (reserves.Count > i)
                        {
                            var hero = reserves[i];
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                case ContentType.SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        if (owner.PageIndex > -1 && casts.Count > owner.PageIndex)
                        {
                            var cast = casts[owner.PageIndex] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var reserves = gameMain.data.party.Reserves;
                        if (owner.PageIndex > -1 && reserves.Count > owner.PageIndex)
                        {
                            var hero = reserves[owner.PageIndex];
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Uses the Hero-or-Reserve choice by attrs[0] again, with MP taken through the
                // maximum-MP status lookup.
                case ContentType.SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = 0;
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        var hero = gameContent?.Hero;
                        if (getAttr(0) == 1)
                        {
                            hero = gameContent?.Reserve;
                        }
                        if (hero != null)
                        {
                            SetCurrentMagicpointSliderValue(owner, hero, catalog);
                            return true;
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Reserve EXP is indexed by attrs[0]; a play miss hides the slider and returns
                // true, as in the party EXP cases.
                case ContentType.SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var reserves = gameMain.data.party.Reserves;
                            var i = getAttr(0);
                            if (reserves.Count > i)
                            {
                                var hero = reserves[i];
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                case ContentType.SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var reserves = gameMain.data.party.Reserves;
                            if (owner.PageIndex > -1 && reserves.Count > owner.PageIndex)
                            {
                                var hero = reserves[owner.PageIndex];
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                // The Hero-or-Reserve choice by attrs[0] again decides whose experience is shown;
                // a null choice hides the slider.
                case ContentType.SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else
                        {
                            var hero = gameContent?.Hero;
                            if (getAttr(0) == 1)
                            {
                                hero = gameContent?.Reserve;
                            }
                            if (hero != null)
                            {
                                GetExpSliderValues(hero, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }

                // Save-data cases read a party member from the save attached to gameContent,
                // passing attrs[0] to GetMember and using attrs[1] as the status number. Preview
                // falls back to catalog casts at the same index.
                case ContentType.SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_PARAM:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (content.attrs.Count > 1 && casts.Count > i && GetSliderValue(casts[i] as Cast, getAttr(1), catalog, owner))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The attribute count and both null checks are evaluated before GetMember,
                        // because gameContent and its SaveData may be absent in play mode.
                        if (content.attrs.Count > 1 && gameContent != null && gameContent.SaveData != null)
                        {
                            // GetMember's result is null-checked, and a null member leads to the
                            // hidden-slider path below.
                            var cast = gameContent.SaveData.SaveData.party.GetMember(getAttr(0));
                            if (cast != null && GetSliderValue(cast, getAttr(1), catalog, owner))
                            {
                                return true;
                            }
                        }
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Save HP has three outcomes in play. With no save, the slider is hidden and the
                // method returns true. A save whose member lookup returns null breaks and returns
                // false with the slider still flagged. A found member shows hitpoint of
                // maxHitpoint.
                case ContentType.SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_HP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.HP, cast.HP, 0, true);
                            return true;
                        }
                    }
                    else if (gameContent != null && gameContent.SaveData != null)
                    {
                        var cast = gameContent.SaveData.SaveData.party.GetMember(getAttr(0));
                        if (cast != null)
                        {
                            owner.SetVariable(owner.VariableText, cast.hitpoint, cast.maxHitpoint, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Save MP reads magicpoint and maxMagicpoint directly, unlike the party and
                // reserve MP cases, which go through SetCurrentMagicpointSliderValue. Its outcomes
                // otherwise match save HP.
                case ContentType.SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_MP:
                    if (isPreview)
                    {
                        var casts = catalog.getFilteredItemList(typeof(Cast));
                        var i = getAttr(0);
                        if (casts.Count > i)
                        {
                            var cast = casts[i] as Cast;
                            owner.SetVariable(owner.VariableText, cast.MP, cast.MP, 0, true);
                            return true;
                        }
                    }
                    else if (gameContent != null && gameContent.SaveData != null)
                    {
                        var cast = gameContent.SaveData.SaveData.party.GetMember(getAttr(0));
                        if (cast != null)
                        {
                            owner.SetVariable(owner.VariableText, cast.magicpoint, cast.maxMagicpoint, 0, true);
                            return true;
                        }
                    }
                    else
                    {
                        owner.ShouldDrawVariableSlider = false;
                        return true;
                    }
                    break;

                // Save EXP shows a fixed 100 of 100 in preview. In play it has the same three
                // outcomes as save HP, with progress taken from GetExpSliderValues.
                case ContentType.SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_EXP:
                    {
                        if (isPreview)
                        {
                            owner.SetVariable(owner.VariableText, 100, 100, 0, true);
                            return true;
                        }
                        else if (gameContent != null && gameContent.SaveData != null)
                        {
                            var cast = gameContent.SaveData.SaveData.party.GetMember(getAttr(0));
                            if (cast != null)
                            {
                                GetExpSliderValues(cast, out int currentExp, out int maximumExp);
                                owner.SetVariable(owner.VariableText, currentExp, maximumExp, 0, true);
                                return true;
                            }
                        }
                        else
                        {
                            owner.ShouldDrawVariableSlider = false;
                            return true;
                        }
                        break;
                    }

                // Binds the slider to a system variable named by content.option, so user changes
                // are written back. In preview it only shows a value of 1 and then breaks, so the
                // method returns false.
                case ContentType.SLIDER_CONTENT_BGM_BALANCE:
                    if (isPreview)
                    {
                        owner.SetVariable(owner.VariableText, 1, true);
                    }
                    else
                    {
                        // HasVariable and the change handler are set before the initial value is
                        // read. The handler writes through the gameMain argument, while the read
                        // and the seeding write below go through GameMain.instance.
                        owner.HasVariable = true;
                        owner.ChangeValueHandler = (newValue) =>
                        {
                            gameMain.data.system.SetVariable(content.option, newValue);
                        };
                        var variable = GameMain.instance.data.system.GetVariableReference(content.option, Guid.Empty);
                        // A missing variable, or one that does not parse as a number, takes the
                        // else branch. A parsed value is truncated toward zero by the int cast;
                        // for example, 2.9 becomes 2 and -0.5 becomes 0.
                        if (variable?.tryParseDouble(out var value) ?? false)
                        {
                            owner.SetVariable(owner.VariableText, (int)value, true);
                        }
                        else
                        {
                            // With no usable stored value, the slider's current Value is written
                            // into the variable, so the variable is seeded from the slider instead
                            // of the reverse.
                            var newValue = (int)owner.Value;
                            GameMain.instance.data.system.SetVariable(content.option, newValue);
                        }
                        return true;
                    }
                    break;

                // The array variant addresses one element of the array variable named by
                // content.option, with the element index taken from attrs[0]. Preview behaves as
                // in the single-variable case and returns false.
                case ContentType.SLIDER_CONTENT_BGM_BALANCE_ARRAY:
                    if (isPreview)
                    {
                        owner.SetVariable(owner.VariableText, 1, true);
                    }
                    else
                    {
                        owner.HasVariable = true;
                        // The index is read once and captured by the handler, so later writes go
                        // to the same element the slider was initialised from. A missing attribute
                        // is passed on as int.MaxValue.
                        var i = getAttr(0);
                        owner.ChangeValueHandler = (newValue) =>
                        {
                            gameMain.data.system.SetToArray(content.option, i, newValue);
                        };
                        var variable = GameMain.instance.data.system.GetVariableReferenceFromArray(content.option, i);
                        if (variable?.tryParseDouble(out var value) ?? false)
                        {
                            owner.SetVariable(owner.VariableText, (int)value, true);
                        }
                        else
                        {
                            // As in the single-variable case, a missing or non-numeric element is
                            // seeded from the slider's current Value.
                            var newValue = (int)owner.Value;
                            GameMain.instance.data.system.SetToArray(content.option, i, newValue);
                        }
                        return true;
                    }
                    break;

                // Input delay only needs a preview value, 50 of 100. In play nothing is set here,
                // and both modes return true.
                case ContentType.SLIDER_CONTENT_INPUT_DELAY:
                    if (isPreview)
                    {
                        owner.SetVariable(owner.VariableText, 50, 100, 0, true);
                    }
                    return true;
            }

            // Reached for content types without a case and for cases that break. The caller gets
            // false while ShouldDrawVariableSlider is still true from the start of the method.
            return false;
        }

        /// <summary>
        /// キャラクターの現在レベルの経験値と次のレベルまでの最大経験値を取得する
        /// </summary>
        /// <param name="hero">キャラクター</param>
        /// <param name="val">取得した value</param>
        /// <param name="maximumValue">取得した 最大value</param>
        /// <returns>経験値情報が取得できたか</returns>
        static bool GetExpSliderValues(Hero hero, out int val, out int maximumValue)
        {
            // Both outputs are zeroed first, since out parameters must be assigned on every path.
            // A null exp info therefore yields 0 and 0 together with a false result.
            val = 0;
            maximumValue = 0;
            var expInfo = Misc.GetExpInfo(hero);
            if (expInfo != null)
            {
                // currentLevelExp becomes the slider's current value and currentLevelMaxExp its
                // maximum, so the slider covers the current level's span as defined by
                // Misc.GetExpInfo.
                val = expInfo.currentLevelExp;
                maximumValue = expInfo.currentLevelMaxExp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// キャストのスライダー値を取得する
        /// </summary>
        /// <param name="inCast">キャスト</param>
        /// <param name="inNo">取得するステータスの番号</param>
        /// <param name="inCatalog">カタログ</param>
        /// <param name="inOwner">スライダー・レンダラー</param>
        /// <returns>値が存在していたかどうか</returns>
        internal static bool GetSliderValue(Cast inCast, int inNo, Catalog inCatalog, SliderRenderer inOwner)
        {
            // Resolves the status number through the game settings. When the out flag sync is
            // false, the method returns false without touching the slider, and the calling case
            // decides whether to hide it.
            var gameSettings = inCatalog.getGameSettings();
            var sync = false;
            var param = gameSettings.GetCastStatusParamInfo(inNo, out sync);
            if (!sync) { return false; }
            int status = 0;
            {
                // A catalog cast has no consumed value, so the status at the cast's level is used
                // as both current and maximum, and the slider shows full.
                status = inCast.StatusParam.GetParam(param.guId, inCast.level);
            }
            inOwner.SetVariable(inOwner.VariableText, status, status, 0, true);

            return true;
        }

        /// <summary>
        /// キャラのスライダー値を取得する
        /// </summary>
        /// <param name="inHero">キャラクター</param>
        /// <param name="inNo">取得するステータスの番号</param>
        /// <param name="inCatalog">カタログ</param>
        /// <param name="inOwner">スライダー・レンダラー</param>
        /// <returns>値が存在していたかどうか</returns>
        internal static bool GetSliderValue(Hero inHero, int inNo, Catalog inCatalog, SliderRenderer inOwner)
        {
            // Uses the same status-number resolution as the Cast overload, returning false without
            // changes when sync is false.
            var gameSettings = inCatalog.getGameSettings();
            var sync = false;
            var param = gameSettings.GetCastStatusParamInfo(inNo, out sync);
            if (!sync) { return false; }
            // For a live character, consumptionStatusValue gives the current value and statusValue
            // the maximum for the same status id. For example, 30 of 50 fills three fifths of the
            // slider.
            inOwner.SetVariable(inOwner.VariableText, inHero.consumptionStatusValue.GetStatus(param.guId), inHero.statusValue.GetStatus(param.guId), 0, true);
            return true;
        }

        /// <summary>
        /// MPスライダーに値を設定する
        /// </summary>
        /// <param name="owner">スライダー・レンダラー</param>
        /// <param name="hero">ヒーロー</param>
        /// <param name="catalog">Catalog</param>
        static void SetCurrentMagicpointSliderValue(SliderRenderer owner, Hero hero, Catalog catalog)
        {
            var gameSettings = catalog.getGameSettings();
            // This overload of GetCastStatusParamInfo takes no sync flag. A null result, meaning
            // no status info for maxMPStatusID, selects the fallback below.
            var status = gameSettings.GetCastStatusParamInfo(gameSettings.maxMPStatusID);
            if (status != null)
            {
                // The configured maximum-MP status is read like any other status: consumed value
                // as current and status value as maximum.
                owner.SetVariable(owner.VariableText, hero.consumptionStatusValue.GetStatus(status.guId), hero.statusValue.GetStatus(status.guId), 0, true);
            }
            else
            {
                // Without that status, the hero's own magicpoint and maxMagicpoint fields are
                // used.
                owner.SetVariable(owner.VariableText, hero.magicpoint, hero.maxMagicpoint, 0, true);
            }
        }

        /// <summary>
        /// パーティーキャスト取得系の共通項、参照すべきパーティーキャスト一覧取得
        /// </summary>
        /// <param name="gameMain">ゲームメイン情報</param>
        /// <param name="gameContent">ゲームコンテンツ情報</param>
        /// <returns>参照すべきパーティキャスト一覧</returns>
        private static List<Hero> GetFilteredPartyCasts(GameMain gameMain, AbstractRenderObject.GameContent gameContent)
        {
            // gameContent is dereferenced without a null check, and every caller in this class
            // uses it only in play mode. Filtered heroes from the layout state take priority. The
            // party's menu players are used only when LayoutState or its FilteredHeros is null.
            var playersInMenu = gameContent.LayoutState?.items.FilteredHeros ?? gameMain.data.party.PlayersInMenu;
            // A list is accepted only if it is non-empty and its first element is not null, and it
            // is returned as is. A filtered list that fails this test does not fall back to
            // PlayersInMenu; it yields the empty list below.
            if (playersInMenu != null && playersInMenu.Count > 0 && playersInMenu[0] != null)
            {
                return playersInMenu;
            }
            // A fresh empty list is returned so callers can test Count with no null check; its
            // zero capacity allocates no backing storage.
            return new List<Hero>(0);
        }
        #endregion
    }
}
#pragma warning restore SA1204 // 静的な要素は、静的でない要素より前に並べなければなりません
