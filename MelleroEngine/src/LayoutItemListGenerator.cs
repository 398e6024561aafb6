/*
 * Builds the lists that menu layouts show: party heroes, the selected hero's skills, party item
 * stacks, battle-usable items, and encyclopedia lists of casts, items and skills. Callers set the
 * filter tag properties and SelectProperty first, then call a Create*Impl method, which replaces
 * the matching Filtered* property. Encyclopedia base lists are built once from the catalog and
 * kept in private fields for later calls, while ClearList resets only the filtered results. Hero,
 * skill and item-stack lists get one placeholder element when empty, so the cursor always has
 * something to rest on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using ItemStack = Mellero.Common.GameData.Party.ItemStack;

namespace Mellero.Engine {
    public class LayoutItemListGenerator {
        /// <summary>
        /// Stays null until an item-stack list is built; false after CreateItemStackListImpl and
        /// true after CreateBattleItemStackListImpl, so it records which source FilteredItemStacks
        /// last came from.
        /// </summary>
        public bool? IsBattleItem = null;
        /// <summary>
        /// Encyclopedia caches, filled lazily by the dictionary methods and not reset by ClearList,
        /// so catalog changes after the first build are not picked up.
        /// </summary>
        private List<NItem> allPictureBookItems;
        private List<NSkill> allPictureBookSkills;
        private List<Cast> allPictureBookCasts;

        private readonly GameMain gm;

        public List<ItemFilter.FilterTagProperty> CastFilterTagProperties { get; set; }
        public List<Hero> FilteredHeros { get; set; }
        public List<Cast> FilteredCasts { get; set; }
        public List<ItemFilter.FilterTagProperty> SkillFilterTagProperties { get; set; }
        public List<NSkill> FilteredSkills { get; set; }
        public List<ItemFilter.FilterTagProperty> ItemFilterTagProperties { get; set; }
        public List<ItemStack> FilteredItemStacks { get; set; }
        public List<NItem> FilteredItems { get; set; }
        public LayoutManager.SelectProperty SelectProperty { get; set; }

        public LayoutItemListGenerator() {
            // Captures GameMain.instance at construction, so the game instance must exist before a
            // generator is created.
            this.gm = GameMain.instance;
        }

        public void CreateHeroListImpl() {
            var playerHeros = this.gm.data.party.PlayersInMenu;
            // 絞り込む
            {
                // With no cast filter every menu hero is kept; if nothing survives, a null entry
                // is added so the cursor still has a position.
                FilteredHeros = new List<Hero>();
                if (CastFilterTagProperties == null) {
                    FilteredHeros.AddRange(playerHeros);
                }
                else {
                    FilteredHeros.AddRange(playerHeros.Where(x => ItemFilter.FilterCastWithUserTag(gm, x.rom, CastFilterTagProperties)));
                }
                if (FilteredHeros.Count == 0) {
                    FilteredHeros.Add(null);
                }
            }
        }


        public void CreateCastDictionaryListImpl() {

            // 絞り込む
            {
                // This empty list is passed as the last argument to FilterCasts below, and the
                // call's result replaces it.
                FilteredCasts = new List<Cast>();

                // 重複後始末
                if (allPictureBookCasts == null) {
                    // 対象のアクターから、図鑑対象リストを作る
                    allPictureBookCasts = new List<Cast>();

                    // Walks casts in catalog index order so the encyclopedia follows that order. A
                    // cast whose PictBookCast is set contributes the cast it points to instead,
                    // and the Contains checks keep each entry once: with A (no ID) and B pointing
                    // to A, only A is added, once.
                    foreach (Cast cast in this.gm.catalog.getIndexedItemList<Cast>()
                        .OrderBy(x => x.Item2)   // Sort by index.
                        .Select(x => x.Item1).ToList()) {
                        if (cast != null && cast.UsePictBook) {
                            if (cast.PictBookCast == Guid.Empty) {
                                // 図鑑IDを持っていないアクターは自身が図鑑対象
                                if (!allPictureBookCasts.Contains(cast))
                                    allPictureBookCasts.Add(cast);
                            }
                            else {
                                // 図鑑IDを持っていれば、別のアクターが図鑑対象
                                Cast pictBookCast = gm.catalog.getItemFromGuid<Cast>(cast.PictBookCast);
                                // The target must itself have UsePictBook; a missing or disabled
                                // target means the source cast adds nothing.
                                if (pictBookCast != null && pictBookCast.UsePictBook) {
                                    if (!allPictureBookCasts.Contains(pictBookCast))
                                        allPictureBookCasts.Add(pictBookCast);
                                }
                            }
                        }
                    }
                }

                FilteredCasts = ItemFilter.FilterCasts(gm, allPictureBookCasts, CastFilterTagProperties, FilteredCasts);
            }
        }

        /// <summary>
        /// Leaves the cached encyclopedia lists untouched.
        /// </summary>
        internal void ClearList() {
            // After this, every Filtered* list is null until its Create*Impl runs again;
            // IsBattleItem keeps its value.
            this.FilteredCasts = null;
            this.FilteredHeros = null;
            this.FilteredItemStacks = null;
            this.FilteredItems = null;
            this.FilteredSkills = null;
        }

        public void CreateSkillListImpl() {
            // 絞り込む
            Hero hero = SelectProperty.SelectHero;
            {
                FilteredSkills = new List<NSkill>();
                if (hero != null) {
                    if (SkillFilterTagProperties == null) {
                        FilteredSkills.AddRange(hero.skills);
                    }
                    else {
                        FilteredSkills.AddRange(hero.skills.Where(x => ItemFilter.FilterSkillWithUserTag(gm, x, SkillFilterTagProperties)));
                    }
                    if (FilteredSkills.Count == 0) {
                        FilteredSkills.Add(null);   // 要素が1つないとカーソル操作できない
                    }
                }
            }
        }

        public void CreateItemStackListImpl() {

            // 絞り込む
            {
                FilteredItemStacks = new List<ItemStack>();
                // Filters the party's items with the item tag filter; the result replaces the
                // fresh list.
                FilteredItemStacks = ItemFilter.FilterItems(gm, this.gm.data.party.Items, ItemFilterTagProperties, FilteredItemStacks);
                if (FilteredItemStacks.Count == 0) {
                    FilteredItemStacks.Add(new ItemStack());  // 要素が1つないとカーソル操作できない
                }
            }
            IsBattleItem = false;
        }

        public void CreateBattleItemStackListImpl() {
            // 絞り込む
            {
                FilteredItemStacks = new List<ItemStack>();
                // * サンプルでの挙動に合わせ、何も絞り込まない。
                var battle = GameContentCreatorSub.BattleContentGetterBase.Get();
                if (battle != null) {
                    var usableItems = battle.GetBattleUsableItems();
                    if ((usableItems?.Count ?? 0) > 0) {
                        FilteredItemStacks = usableItems.Select(nitem => new ItemStack { item = nitem }).ToList();
                    }
                }
                if (FilteredItemStacks.Count == 0) {
                    FilteredItemStacks.Add(new ItemStack());  // 要素が1つないとカーソル操作できない
                }
            }
            IsBattleItem = true;
        }

        public void CreateItemDictionaryListImpl() {

            // 絞り込む
            {
                FilteredItems = new List<NItem>();
                // 重複後始末
                if (allPictureBookItems == null) {
                    allPictureBookItems = new List<NItem>();
                    // Same resolution as the cast encyclopedia: index order, PictBookItem
                    // redirects to another item, and each entry is added once.
                    foreach (NItem nitem in this.gm.catalog.getIndexedItemList<NItem>()
                        .OrderBy(x => x.Item2)   // Sort by index.
                        .Select(x => x.Item1).ToList()) {

                        if (nitem != null && nitem.UsePictBook) {
                            if (nitem.PictBookItem == Guid.Empty) {
                                // 図鑑IDを持っていないアイテムは自身が図鑑対象
                                if (!allPictureBookItems.Contains(nitem))
                                    allPictureBookItems.Add(nitem);
                            }
                            else {
                                // 図鑑IDを持っていれば、別のアイテムが図鑑対象
                                NItem pictBookItem = gm.catalog.getItemFromGuid<NItem>(nitem.PictBookItem);
                                if (pictBookItem != null && pictBookItem.UsePictBook) {
                                    if (!allPictureBookItems.Contains(pictBookItem))
                                        allPictureBookItems.Add(pictBookItem);
                                }
                            }
                        }
                    }
                }
                // * 通常図鑑表示も統一して
                FilteredItems = ItemFilter.FilterItems(gm, allPictureBookItems, ItemFilterTagProperties, FilteredItems);
            }
        }

        internal void CreateSkillDictionaryListImpl() {

            // 絞り込む
            {
                // Shares FilteredSkills with CreateSkillListImpl, so the property holds whichever
                // of the two ran last.
                FilteredSkills = new List<NSkill>();

                // 重複後始末
                if (allPictureBookSkills == null) {
                    allPictureBookSkills = new List<NSkill>();
                    // Resolves PictBookSkill redirects in index order, adding each encyclopedia
                    // skill once, as for casts and items.
                    foreach (NSkill nskill in this.gm.catalog.getIndexedItemList<NSkill>()
                        .OrderBy(x => x.Item2)   // Sort by index.
                        .Select(x => x.Item1).ToList()) {
                        if (nskill != null && nskill.UsePictBook) {
                            if (nskill.PictBookSkill == Guid.Empty) {
                                // 図鑑IDを持っていないスキルは自身が図鑑対象
                                if (!allPictureBookSkills.Contains(nskill))
                                    allPictureBookSkills.Add(nskill);
                            }
                            else {
                                // 図鑑IDを持っていれば、別のスキルが図鑑対象
                                NSkill pictBookSkill = gm.catalog.getItemFromGuid<NSkill>(nskill.PictBookSkill);
                                if (pictBookSkill != null && pictBookSkill.UsePictBook) {
                                    if (!allPictureBookSkills.Contains(pictBookSkill))
                                        allPictureBookSkills.Add(pictBookSkill);
                                }
                            }
                        }
                    }
                }
                // * 通常図鑑表示も統一して
                FilteredSkills = ItemFilter.FilterSkills(gm, allPictureBookSkills, SkillFilterTagProperties, FilteredSkills);
            }
        }

    }
}
