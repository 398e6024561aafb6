/*
 * Produces the display text or icon for one "current item" dictionary field, chosen by
 * content.type. In preview mode each field reads the catalog's filtered NItem list, using either
 * the first entry or the entry at the clamped index. When that list is empty it returns a fixed
 * placeholder string instead. At runtime it reads the item held by gameContent's ItemStack and
 * passes it through ShouldShowItem, which checks the game settings and the party's ItemDict.
 * Hidden items yield the glossary's notFoundItem text, icon fields write into result and return an
 * empty string, and any case with nothing to show ends at the final empty return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpBrimeTix;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
    internal class CurrentItemDictionaryContentGetter : AbstractContentGetter
    {
        internal CurrentItemDictionaryContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// The ref flags are not touched here, so the returned string and any changes made to
        /// result are the only outputs. Every runtime case that finds no item falls to break and
        /// returns the empty string at the end.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            // Null when gameContent is null or carries no stack, so each runtime branch checks
            // item?.item before using it.
            var item = gameContent?.ItemStack;
            //gameContent.Itemがnullの時はSCREEN_PARAMETERS_XX(一覧参照)のサブパネルで使われているが、ここが呼ばれることはないため、考慮しない
            var foundItems = gameMain.data.party.ItemDict;
            switch (content.type)
            {
                case ContentType.CURRENT_ITEMDICTIONARY_NAME:
                    {
                        // Preview ignores the game state and takes the first NItem from the
                        // catalog list. With an empty list the placeholder is returned instead.
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count <= 0)
                            {
                                return "CurItemDicName";
                            }
                            return items[0].name;
                        }
                        if (item?.item != null)
                        {
                            var nItem = item.item;
                            if (ShouldShowItem(nItem, catalog, foundItems))
                            {
                                return nItem.name;
                            }
                            else
                            {
                                // The found-check failed, so the name is replaced with the
                                // glossary's not-found text rather than left blank.
                                return catalog.getGameSettings().glossary.notFoundItem;
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_IMAGE:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                // Icon cases produce no text: the thumbnail is written into result
                                // and the method reaches the empty return at the end.
                                owner.SetItemIconThumbnail(result, items[0] as NItem);
                            }
                            else
                            {
                                return "CurItemDicImage";
                            }
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    owner.SetItemIconThumbnail(result, nItem);
                                }
                            }

                            // No icon was set because there was no stack, no item, or a hidden
                            // item. Clearing DrawText means the element shows no text in its place
                            // either.
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_DESCRIPTION:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count <= 0)
                            {
                                return "CurItemDicDes";
                            }
                            return (items[0] as NItem).description;
                        }
                        if (item?.item != null)
                        {
                            var nItem = item.item;
                            if (ShouldShowItem(nItem, catalog, foundItems))
                            {
                                return nItem.description;
                            }
                            else
                            {
                                return catalog.getGameSettings().glossary.notFoundItem;
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_DESCRIPTION_X:
                    {
                        // Attribute 0 selects the flavour-text slot, and the same index is used in
                        // preview and at runtime.
                        int flavorIndex = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            string value = null;
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                NItem nItem = items[0] as NItem;
                                value = nItem?.GetFlavorText(flavorIndex);
                            }
                            // A null item and an empty slot both fall back to the placeholder.
                            return value ?? "CurItemDicDescX";
                        }
                        
                        if (item?.item != null)
                        {
                            NItem nItem = item.item;
                            if (ShouldShowItem(nItem, catalog, foundItems))
                            {
                                string  value = nItem.GetFlavorText(flavorIndex);
                                // A shown item with no flavour text in that slot leaves it empty.
                                if (value != null)
                                {
                                    // The text is handed to CreateMessageEntry instead of being
                                    // returned, so the case returns an empty string even when text
                                    // exists.
                                    CreateMessageEntry(value);
                                }
                                return "";
                            }
                                // Reached only for hidden items.
                                return catalog.getGameSettings().glossary.notFoundItem;
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_STATUS:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                // Clamps index into the list. With 3 items, index 5 gives 2 and -1
                                // gives 0; the Count check above keeps Count-1 from going
                                // negative.
                                int idx = Math.Max(0, Math.Min(index, items.Count-1));
                                return AbstractContentGetter.GetItemStatus(catalog, items[idx] as NItem);
                            }
                            return "CurItemDicStatus";
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    return AbstractContentGetter.GetItemStatus(catalog, nItem);
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.notFoundItem;
                                }
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_DATA:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, items.Count - 1));
                                // attrs[0] is passed to GetItemData as its selector, and
                                // growthFactor is passed through unchanged, just as in the runtime
                                // branch below.
                                int i = content.attrs[0];
                                return AbstractContentGetter.GetItemData(catalog, items[idx] as NItem, i, content.growthFactor);
                            }
                            return "CurItemDicDataX";
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    int i = content.attrs[0];
                                    return AbstractContentGetter.GetItemData(catalog, nItem, i, content.growthFactor);
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.notFoundItem;
                                }
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_TYPE:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, items.Count-1));
                                return AbstractContentGetter.GetItemType(catalog, items[idx] as NItem);
                            }
                            return "CurItemDicType";
                        }
                        if (item?.item != null)
                        {
                            var nItem = item.item;
                            if (ShouldShowItem(nItem, catalog, foundItems))
                            {
                                return AbstractContentGetter.GetItemType(catalog, item.item);
                            }
                            else
                            {
                                return catalog.getGameSettings().glossary.notFoundItem;
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_ATTR_ICON_X:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, items.Count-1));
                                // attrs[0] selects the attribute slot here, whereas the ATTR_ICON
                                // case below always passes slot 0.
                                owner.SetItemAttributeIconThumbnail(result, items[idx] as NItem, content.attrs[0]);
                            }
                            else
                            {
                                return "CurItemDicAttrIconX";
                            }
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    owner.SetItemAttributeIconThumbnail(result, nItem, content.attrs[0]);
                                }
                            }

                            if (!result.IsContentIncluded())
                            {
                                // Cleared when no attribute icon was set, including for hidden
                                // items.
                                result.DrawText = "";
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_ATTR_ICON:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, items.Count-1));
                                owner.SetItemAttributeIconThumbnail(result, items[idx] as NItem, 0);
                            }
                            else
                            {
                                return "CurItemDicAttrIcon";
                            }
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    owner.SetItemAttributeIconThumbnail(result, nItem, 0);
                                }
                            }

                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_ITEMDICTIONARY_SELLPRICE:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NItem), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, items.Count - 1));
                                // Preview prints price as stored, while the runtime branch below
                                // halves it.
                                return (items[idx] as NItem).price.ToString();
                            }
                            return "CurItemDicSellPrice";
                        }
                        else
                        {
                            if (item?.item != null)
                            {
                                var nItem = item.item;
                                if (ShouldShowItem(nItem, catalog, foundItems))
                                {
                                    // Integer division halves the price and truncates, so a price
                                    // of 75 shows as 37 and a price of 1 shows as 0.
                                    return (nItem.price / 2).ToString();
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.notFoundItem;
                                }
                            }
                        }
                        break;
                    }
            }
            return "";
        }

        /// <summary>
        /// Returns false for null and true for every item when showOnlyFoundItem is off. Otherwise
        /// it returns true only when the Guid from GetItemGuid is a key in the party's ItemDict.
        /// </summary>
        bool ShouldShowItem(NItem item, Catalog catalog, Dictionary<Guid,int> foundItems)
        {
            if (item == null)
            {
                return false;
            }
            if (catalog.getGameSettings().showOnlyFoundItem == false)
            {
                return true;
            }
            if (foundItems.ContainsKey(GetItemGuid(item)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An item with a baseItem is looked up under the base's Guid, so a derived item counts as
        /// found whenever its base item is in ItemDict.
        /// </summary>
        Guid GetItemGuid(NItem item)
        {
            if (item.baseItem != null)
            {
                return item.baseItem.guId;
            }
            return item.guId;
        }
    }
}
