/*
 * Works out the text, or the icon, for a UI element that describes the current item stack,
 * choosing by the element's content type. Each case has two paths. In preview mode it takes a
 * sample from the catalog's filtered NItem or Cast list, or returns a fixed placeholder label when
 * that list is empty. In live mode it reads gameContent's ItemStack or the party's menu heroes.
 * Text is the return value, while icons, the element type and message entries are written into the
 * shared result object or passed through owner. Any path that finds nothing to show ends in an
 * empty string.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Reads the inherited content, gameContent, result, owner and index members; the only state it
    /// declares itself is what the constructor passes to the base.
    /// </summary>
    internal class CurrentItemContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Every argument goes straight to the base; isPreview is what later sends each case down
        /// its catalog-sample path instead of the live game-data path.
        /// </summary>
        internal CurrentItemContentGetter(GameMain gameMain, Catalog catalog,
                                          DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) :
            base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }
        /// <summary>
        /// Only the equip-status cases use refStatusUpDown, handing it to owner or to
        /// GetPreviewChangeParamText; needChangeSize and forceEmptyText are never touched by this
        /// override.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            // Captured once with ?. so a null gameContent gives a null itemStack; every live path
            // that uses it checks for null before reading item.
            Mellero.Common.GameData.Party.ItemStack itemStack = gameContent?.ItemStack;

            switch (content.type)
            {
                case ContentType.CUR_ITEM_NAME:
                    {
                        if (isPreview)
                        {
                            // The name, thumbnail, description and flavor previews always use the
                            // first filtered NItem and ignore index, whereas the status, data,
                            // type and icon previews clamp index into the list.
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count <= 0)
                            {
                                // Placeholder label returned when the catalog holds no items.
                                return "CurItemName";
                            }
                            return previewItems[0].name;
                        }
                        else if (itemStack?.item != null)
                        {
                            // ElementType is set to Item only when a live item exists; preview
                            // paths and empty stacks leave result's element type as it was.
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return itemStack.item.name;
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_THUMBNAIL:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                // No return here, so after the icon is written into result the
                                // case breaks and the method returns the empty string at the end.
                                owner.SetItemIconThumbnail(result, previewItems[0] as NItem);
                            }
                            else
                            {
                                return "CurItemImage";
                            }
                        }
                        else
                        {
                            // With a null stack no icon is set, which lets the IsContentIncluded
                            // check below clear the text.
                            if (itemStack != null)
                                owner.SetItemIconThumbnail(result, itemStack.item);

                            // When result reports no content included, DrawText is set to an empty
                            // string.
                            if (!result.IsContentIncluded())
                                result.DrawText = "";

                            // Set even when there is no stack, unlike the text cases, which tag
                            // the element only when an item exists.
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_DESCRIPTION:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count <= 0)
                            {
                                return "CurItemDes";
                            }
                            // Uses a hard cast, while the flavor-text preview uses as with ?. and
                            // so tolerates a non-NItem entry.
                            return ((NItem)previewItems[0]).description;
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return itemStack.item.description;
                        }
                    }
                    break;
                case ContentType.CUR_ITEM_FLAVOR_TEXT:
                    {
                        // The topic id comes from the element's first attribute and is shared by
                        // both paths.
                        int topicID = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            string previewStr = null;
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                                previewStr = (previewItems[0] as NItem)?.GetFlavorText(topicID);

                            return previewStr ?? "CurItemDescX";
                        }
                        else if (itemStack?.item != null)
                        {
                            string flavorText = itemStack.item.GetFlavorText(topicID);
                            if (flavorText != null)
                            {
                                // The flavor text reaches the screen through CreateMessageEntry
                                // and the return value is empty; a null flavor text breaks out
                                // without setting ElementType.
                                CreateMessageEntry(flavorText);
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                                return "";
                            }
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_STATUS:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                // Clamps index into the list: with 3 items, index 5 becomes
                                // Min(5,2)=2, and index -1 becomes Max(0,-1)=0.
                                int idx = Math.Max(0, Math.Min(index, previewItems.Count - 1));
                                return GetItemStatus(catalog, previewItems[idx] as NItem);
                            }
                            else
                            {
                                return "CurItemStatus";
                            }
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return GetItemStatus(catalog, itemStack.item);
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_DATA:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, previewItems.Count - 1));
                                // The first attribute picks which data field GetItemData reports,
                                // and growthFactor is passed on unchanged.
                                int attrIndex = content.attrs[0];
                                return GetItemData(catalog, previewItems[idx] as NItem, attrIndex, content.growthFactor);
                            }
                            else
                            {
                                return "CurItemData";
                            }
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            int attrIndex = content.attrs[0];
                            return GetItemData(catalog, itemStack.item, attrIndex, content.growthFactor);
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_TYPE:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, previewItems.Count - 1));
                                return GetItemType(catalog, previewItems[idx] as NItem);
                            }
                            else
                            {
                                return "CurItemType";
                            }
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return GetItemType(catalog, itemStack.item);
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_NUM:
                    {
                        if (isPreview)
                        {
                            // A preview quantity comes from owner.ContentIndex, and a negative
                            // value is shown as 99: ContentIndex -1 gives "99", 7 gives "7".
                            int maxAmount = owner.ContentIndex;
                            if (maxAmount < 0)
                                maxAmount = 99;
                            return maxAmount.ToString();
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return itemStack.num.ToString();
                        }
                    }
                    break;

                // Same preview value as CUR_ITEM_NUM; the live path shows the item's maxNum
                // instead of the stack's count.
                case ContentType.CUR_ITEM_MAX_NUM:
                    {
                        if (isPreview)
                        {
                            int maxAmount = owner.ContentIndex;
                            if (maxAmount < 0)
                                maxAmount = 99;
                            return maxAmount.ToString();
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            return itemStack.item.maxNum.ToString();
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_ATTR_ICON:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, previewItems.Count - 1));
                                // The first attribute selects which attribute icon is drawn;
                                // CUR_ITEM_ATTR_ICON0 below is the same case with the slot fixed
                                // at 0.
                                owner.SetItemAttributeIconThumbnail(result, previewItems[idx] as NItem, content.attrs[0]);
                            }
                            else
                            {
                                return "CurItemAttrIconX";
                            }
                        }
                        else
                        {
                            if (itemStack != null)
                                owner.SetItemAttributeIconThumbnail(result, itemStack.item, content.attrs[0]);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_ATTR_ICON0:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewItems = catalog.getFilteredItemList(typeof(NItem), true);
                            if (previewItems.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, previewItems.Count - 1));
                                owner.SetItemAttributeIconThumbnail(result, previewItems[idx] as NItem, 0);
                            }
                            else
                            {
                                return "CurItemAttrIcon";
                            }
                        }
                        else
                        {
                            if (itemStack != null)
                                owner.SetItemAttributeIconThumbnail(result, itemStack.item, 0);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;

                // Both price types share one body; the preview shows owner.ContentIndex as it is,
                // with no 99 substitute for negatives, unlike the quantity cases.
                case ContentType.CUR_ITEM_PRICE:
                case ContentType.CUR_ITEM_SELL_PRICE:
                    {
                        if (isPreview)
                        {
                            return owner.ContentIndex.ToString();
                        }
                        else if (itemStack?.item != null)
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            int value = itemStack.item.price;
                            // The sell price is half the price by integer division, so a price of
                            // 15 shows as 7.
                            if (content.type == ContentType.CUR_ITEM_SELL_PRICE)
                                value /= 2;

                            return value.ToString();
                        }
                    }
                    break;

                case ContentType.CUR_ITEM_EQUIP_STATUS:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewCasts = catalog.getFilteredItemList(typeof(Cast), true);
                            // The preview writes attrs[0] into the inherited index and clamps it,
                            // so index keeps the clamped value afterwards. With an empty cast
                            // list, Min(attr,-1) gives -1, Max gives 0, the Count > 0 test fails
                            // and the placeholder is returned.
                            index = content.attrs[0];
                            index = Math.Min(index, previewCasts.Count - 1);
                            index = Math.Max(0, index);
                            if (previewCasts.Count > index)
                            {
                                string str = GetPreviewChangeParamText(previewCasts[index] as Cast, content.attrs[1], ref refStatusUpDown);
                                if (str != null)
                                    return str;
                            }

                            return "CurItemEquipStatusXY";
                        }
                        else
                        {
                            // Live mode picks the hero by attrs[0] from the party's PlayersInMenu
                            // and passes attrs[1] as the parameter to show; an out-of-range hero
                            // index gives an empty string.
                            List<Mellero.Common.GameData.Hero> heroes = gameMain.data.party.PlayersInMenu;
                            int pcIndex = content.attrs[0];
                            if (!heroes.IsValidIndex(pcIndex))
                                return "";

                            Mellero.Common.GameData.Hero cast = heroes[pcIndex];
                            // gameContent may be null here, so it is checked like the itemStack
                            // local above.
                            if (gameContent?.ItemStack == null)
                                return "";

                            if (gameContent.ItemStack.item == null)
                                return "";

                            // The item's own equip parameter index, the chosen parameter,
                            // growthFactor and gameContent all go to owner, which also fills
                            // refStatusUpDown.
                            int itemParamIndex = gameContent.ItemStack.item.GetEquipParamIndex();
                            return owner.GetEquipmentStatus(cast, gameContent.ItemStack.item, itemParamIndex,
                                                            content.attrs[1], ref refStatusUpDown, content.growthFactor, gameContent);
                        }
                    }

                // Same as CUR_ITEM_EQUIP_STATUS, except the hero comes from the inherited index
                // and the parameter from attrs[0]; the preview still writes the clamped value back
                // into index.
                case ContentType.CUR_ITEM_EQUIP_STATUS0:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewCasts = catalog.getFilteredItemList(typeof(Cast), true);
                            index = Math.Min(index, previewCasts.Count - 1);
                            index = Math.Max(0, index);
                            if (previewCasts.Count > index)
                            {
                                string str = GetPreviewChangeParamText(previewCasts[index] as Cast, content.attrs[0], ref refStatusUpDown);
                                if (str != null)
                                    return str;
                            }

                            return "CurItemEquipStatusX";
                        }
                        else
                        {
                            List<Mellero.Common.GameData.Hero> heroes = gameMain.data.party.PlayersInMenu;
                            if (!heroes.IsValidIndex(index))
                                return "";

                            Mellero.Common.GameData.Hero cast = heroes[index];
                            if (gameContent?.ItemStack == null)
                                return "";

                            if (gameContent.ItemStack.item == null)
                                return "";

                            int itemParamIndex = gameContent.ItemStack.item.GetEquipParamIndex();
                            return owner.GetEquipmentStatus(cast, gameContent.ItemStack.item, itemParamIndex,
                                                            content.attrs[0], ref refStatusUpDown, content.growthFactor, gameContent);
                        }
                    }

                // attrs[0] is the hero index and attrs[1] the parameter. The preview passes true
                // as the extra last argument to GetPreviewChangeParamText, and the live path calls
                // GetEquipmentDiffStatus instead of GetEquipmentStatus.
                case ContentType.CUR_ITEM_EQUIP_DIFF_STATUS:
                    {
                        int pcIndex = content.attrs[0];
                        int paramIndex = content.attrs[1];
                        if (isPreview)
                        {
                            List<RomItem> previewCasts = catalog.getFilteredItemList(typeof(Cast), true);
                            pcIndex = Math.Min(pcIndex, previewCasts.Count - 1);
                            pcIndex = Math.Max(0, pcIndex);
                            if (previewCasts.Count > pcIndex)
                            {
                                string str = GetPreviewChangeParamText(previewCasts[pcIndex] as Cast, paramIndex, ref refStatusUpDown, true);
                                if (str != null)
                                    return str;
                            }

                            return "CurItemEquipDiffStatusXY";
                        }
                        else
                        {
                            List<Mellero.Common.GameData.Hero> heroes = gameMain.data.party.PlayersInMenu;
                            if (!heroes.IsValidIndex(pcIndex))
                                return "";

                            Mellero.Common.GameData.Hero cast = heroes[pcIndex];
                            // One chained null check stands in for the separate ItemStack and item
                            // checks used in the non-diff cases.
                            if (gameContent?.ItemStack?.item == null)
                                return "";

                            int itemParamIndex = gameContent.ItemStack.item.GetEquipParamIndex();
                            return owner.GetEquipmentDiffStatus(cast, gameContent.ItemStack.item, itemParamIndex,
                                                                paramIndex, ref refStatusUpDown, content.growthFactor, gameContent);
                        }
                    }

                // Takes the hero index from index into a local copy, so unlike
                // CUR_ITEM_EQUIP_STATUS0 the inherited index is not changed by the preview clamp.
                case ContentType.CUR_ITEM_EQUIP_DIFF_STATUS0:
                    {
                        int pcIndex = index;
                        int paramIndex = content.attrs[0];
                        if (isPreview)
                        {
                            List<RomItem> previewCasts = catalog.getFilteredItemList(typeof(Cast), true);
                            pcIndex = Math.Min(pcIndex, previewCasts.Count - 1);
                            pcIndex = Math.Max(0, pcIndex);
                            if (previewCasts.Count > pcIndex)
                            {
                                string str = GetPreviewChangeParamText(previewCasts[pcIndex] as Cast, paramIndex, ref refStatusUpDown, true);
                                if (str != null)
                                    return str;
                            }

                            return "CurItemEquipDiffStatusX";
                        }
                        else
                        {
                            List<Mellero.Common.GameData.Hero> heroes = gameMain.data.party.PlayersInMenu;
                            if (!heroes.IsValidIndex(pcIndex))
                                return "";

                            Mellero.Common.GameData.Hero cast = heroes[pcIndex];
                            if (gameContent?.ItemStack?.item == null)
                                return "";

                            int itemParamIndex = gameContent.ItemStack.item.GetEquipParamIndex();
                            return owner.GetEquipmentDiffStatus(cast, gameContent.ItemStack.item, itemParamIndex,
                                                                paramIndex, ref refStatusUpDown, content.growthFactor, gameContent);
                        }
                    }
            }
            // Reached by content types not handled here and by every case that breaks without a
            // value.
            return "";
        }
    }
}
