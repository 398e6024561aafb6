/*
 * Works out what an item dictionary special text shows. Each call rebuilds a filtered item list,
 * then picks an item either by the running index or by the first content attribute. It returns
 * that item's name, description, flavor text, status, data value, type or price as a string, or it
 * places an icon on the render result. Preview mode clamps indexes into range and falls back to
 * fixed placeholder labels, so a layout can be shown without game progress. Live mode tags the
 * result as an item dictionary element and can hide items the party has not found, which
 * ShouldShowItem and GetItemGuid decide from the party's item dictionary. A slot with nothing to
 * show is blanked through an empty return and a cleared DrawText.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;

using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Common.Misc;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter for the item dictionary special texts. Besides the filtered list it works
    /// through members not declared here, such as index, content, result, owner, gameContent,
    /// gameMain, catalog, dictionaryProperty and isPreview.
    /// </summary>
    class ItemDictionaryContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Filtered items for the current call only. The list is rebuilt at the start of every
        /// GetContent, so nothing from an earlier call carries over.
        /// </summary>
        List<NItem> items;

        internal ItemDictionaryContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
            // Starting with an empty list gives the first Clear in GetContent an object to act on.
            items = new List<NItem>();
        }

        /// <summary>
        /// 引数で指定された情報を元にスペシャルテキストのコンテンツの中身を演算して返します。
        /// </summary>
        /// <param name="needChangeSize">コンテンツとしてIMAGE系を扱った際に元の大きさからサイズが変わることを通知するかどうか</param>
        /// <param name="forceEmptyText">コンテンツとしてIMAGE系を扱った際に表示すべき画像が無い場合にスペシャルテキストそのものを隠す対応をするかどうか</param>
        /// <param name="refStatusUpDown">演算に必要なステータスの数値情報</param>
        /// <returns>コンテンツの中身を指す文字</returns>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // The list is cleared and then handed to ItemFilter.FilterItems together with the
            // dictionary's items and the content's filter tag properties, and whatever list comes
            // back replaces items. None of the ref parameters is written by this override, so
            // callers see them unchanged.
            items.Clear();
            items = ItemFilter.FilterItems(gameMain, dictionaryProperty.DictionaryItems, gameContent.FilterTagProperties, items);

            // The value -1 means the content carries no attributes. The _X variants take their
            // item position from the first attribute, while the plain variants use the running
            // index. In preview the clamping below lifts -1 to 0.
            var itemIndex = -1;
            if (content.attrs.Count > 0)
            {
                itemIndex = content.attrs[0];
            }

            // Only the keys of the party's item dictionary are used, by ShouldShowItem when the
            // settings limit the list to found items.
            var foundItems = gameMain.data.party.ItemDict;

            switch (content.type)
            {
                case ContentType.ITEM_DIC_NAME:
                    if (isPreview)
                    {
                        // This clamps into the list and writes back to index itself. With 3 items
                        // and index 5, Min gives 2 and Max keeps 2. With an empty list Min gives
                        // -1 and Max lifts it to 0, so the Count check below is what catches an
                        // empty list.
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);

                        // This is true only for an empty list, where the fixed label stands in for
                        // a name.
                        if(items.Count <= index)
                        {
                            return "ItemDicName";
                        }

                        return items[index].name;
                    }

                    // The element type is set before any return on the live path, so the result is
                    // tagged even when the name is hidden or out of range.
                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, index))
                    {
                        // A hidden item returns the glossary's notFoundItem word instead of its
                        // name, so the name slot still shows something while the other fields go
                        // blank.
                        if (ShouldShowItem(items[index], catalog, foundItems))
                        {
                            return items[index].name;
                        }

                        return catalog.getGameSettings().glossary.notFoundItem;
                    }

                    // When the index is out of range the draw text is cleared and control falls
                    // through to the final empty return.
                    result.DrawText = "";
                    break;
                // Same logic as ITEM_DIC_NAME, but the item position comes from the first
                // attribute. For example, attrs {4} shows items[4] whatever the running index is.
                case ContentType.ITEM_DIC_NAME_X:
                    if (isPreview)
                    {
                        itemIndex = Math.Min(itemIndex, items.Count - 1);
                        itemIndex = Math.Max(0, itemIndex);

                        if (items.Count <= itemIndex)
                        {
                            return "ItemDicNameX";
                        }

                        return items[itemIndex].name;
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, itemIndex))
                    {
                        if (ShouldShowItem(items[itemIndex], catalog, foundItems))
                        {
                            return items[itemIndex].name;
                        }

                        return catalog.getGameSettings().glossary.notFoundItem;
                    }

                    result.DrawText = "";
                    break;
                // For images, preview attaches the thumbnail and then breaks. The picture travels
                // on result, and the string returned at the end is empty.
                case ContentType.ITEM_DIC_IMAGE:
                    if (isPreview)
                    {
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);

                        if (items.Count > index)
                        {
                            owner.SetItemIconThumbnail(result, items[index]);
                        }
                        else
                        {
                            return "ItemDicImage";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        // On the live path an icon is attached only when the index is in range and
                        // the item may be shown.
                        if (IsValidIndex(items, index)
                            && ShouldShowItem(items[index], catalog, foundItems))
                        {
                            owner.SetItemIconThumbnail(result, items[index]);
                        }

                        // Whether the cause was range, visibility or the icon setter itself, a
                        // result without content gets its draw text cleared so this slot draws
                        // nothing.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // Same as ITEM_DIC_IMAGE, with the position taken from the first attribute.
                case ContentType.ITEM_DIC_IMAGE_X:
                    if (isPreview)
                    {
                        itemIndex = Math.Min(itemIndex, items.Count - 1);
                        itemIndex = Math.Max(0, itemIndex);

                        if (items.Count > itemIndex)
                        {
                            owner.SetItemIconThumbnail(result, items[itemIndex]);
                        }
                        else
                        {
                            return "ItemDicImageX";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        if (IsValidIndex(items, itemIndex)
                            && ShouldShowItem(items[itemIndex], catalog, foundItems))
                        {
                            owner.SetItemIconThumbnail(result, items[itemIndex]);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // Descriptions follow the name pattern in preview. Live behaviour differs in the
                // hidden case, described below.
                case ContentType.ITEM_DIC_DESC:
                    if (isPreview)
                    {
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);

                        if (items.Count <= index)
                        {
                            return "ItemDicDes";
                        }

                        return items[index].description;
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    // A hidden item here gets neither a placeholder word nor a cleared DrawText.
                    // Control reaches the final empty return and leaves DrawText as it was. Only
                    // an out-of-range index clears it.
                    if (IsValidIndex(items, index))
                    {
                        if (items[index] != null
                            && ShouldShowItem(items[index], catalog, foundItems))
                        {
                            return items[index].description;
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // This is the description variant whose item position comes from the first
                // attribute.
                case ContentType.ITEM_DIC_DESC_X:
                    if (isPreview)
                    {
                        itemIndex = Math.Min(itemIndex, items.Count - 1);
                        itemIndex = Math.Max(0, itemIndex);

                        if (items.Count <= itemIndex)
                        {
                            return "ItemDicDesX";
                        }

                        return items[itemIndex].description;
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, itemIndex))
                    {
                        if (items[itemIndex] != null
                            && ShouldShowItem(items[itemIndex], catalog, foundItems))
                        {
                            return items[itemIndex].description;
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // Both content types share one path that picks an item and one of that item's
                // flavor texts.
                case ContentType.ITEM_DIC_DESC_EX:
                case ContentType.ITEM_DIC_DESC_EX_INDEX:

                    var flavorTextIndex = 0;
                    var flavorIndex = 0;
                    var isPreview2 = false;
                    // GetDescParams is called with the _INDEX type whichever of the two cases
                    // matched. It supplies the position in items (flavorTextIndex), the flavor
                    // position passed to GetFlavorText (flavorIndex), and isPreview2, which here
                    // only chooses between the two placeholder labels.
                    GetDescParams(ContentType.ITEM_DIC_DESC_EX_INDEX, out flavorTextIndex, out flavorIndex, out isPreview2);

                    if (isPreview)
                    {
                        string text = null;
                        if (items.Count > 0)
                        {
                            // Clamping happens only when the list is non-empty, so the upper bound
                            // is never below 0. For example, 7 with 3 items becomes 2.
                            flavorTextIndex = Util.Clamp(flavorTextIndex, 0, items.Count - 1);
                            text = items[flavorTextIndex].GetFlavorText(flavorIndex);
                        }

                        // The label is returned either when the list is empty or when the chosen
                        // item has no flavor text at flavorIndex.
                        if (text == null)
                        {
                            return isPreview2 ? "ItemDicDescXY" : "ItemDicDescX";
                        }

                        return text;
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, flavorTextIndex))
                    {
                        if (items[flavorTextIndex] != null)
                        {
                            var currentItem = items[flavorTextIndex];

                            if (ShouldShowItem(currentItem, catalog, foundItems))
                            {
                                var ftext = currentItem.GetFlavorText(flavorIndex);
                                if (ftext != null)
                                {
                                    // The flavor text is handed to CreateMessageEntry instead of
                                    // being returned. The empty string keeps the same text from
                                    // also coming back as this content's value.
                                    CreateMessageEntry(ftext);
                                    return "";
                                }
                            }
                        }
                    }
                    else
                    {
                        // As with descriptions, only an out-of-range position clears the draw
                        // text. A hidden item or a missing flavor text leaves it untouched.
                        result.DrawText = "";
                    }
                    break;
                case ContentType.ITEM_DIC_STATUS:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            // This is the same clamp as the name case in a single expression. It
                            // is reached only with at least one item, so the result is always a
                            // valid position.
                            index = Math.Max(0, Math.Min(index, items.Count - 1));
                            return GetItemStatus(catalog, items[index]);
                        }

                        return "ItemDicStatus";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, index))
                    {
                        if (items[index] != null
                            && ShouldShowItem(items[index], catalog, foundItems))
                        {
                            return GetItemStatus(catalog, items[index]);
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // This is the status variant with the position taken from the first attribute.
                case ContentType.ITEM_DIC_STATUS_X:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            itemIndex = Math.Max(0, Math.Min(itemIndex, items.Count - 1));
                            return GetItemStatus(catalog, items[itemIndex]);
                        }

                        return "ItemDicStatusX";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, itemIndex))
                    {
                        if (items[itemIndex] != null
                            && ShouldShowItem(items[itemIndex], catalog, foundItems))
                        {
                            return GetItemStatus(catalog, items[itemIndex]);
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // For ITEM_DIC_DATA the item comes from the running index, and the first attribute
                // selects which value GetItemData reports, together with content.growthFactor. The
                // _X form shifts this by one attribute, taking the item from attrs[0] and the
                // selector from attrs[1].
                case ContentType.ITEM_DIC_DATA:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            index = Math.Max(0, Math.Min(index, items.Count - 1));
                            // attrs[0] is read directly, so this content type needs at least one
                            // attribute.
                            var ivalue = content.attrs[0];
                            return GetItemData(catalog, items[index], ivalue, content.growthFactor);
                        }

                        return "ItemDicDataX";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, index))
                    {
                        if (items[index] != null
                            && ShouldShowItem(items[index], catalog, foundItems))
                        {
                            var dvalue = content.attrs[0];
                            return GetItemData(catalog, items[index], dvalue, content.growthFactor);
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                case ContentType.ITEM_DIC_DATA_X:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            itemIndex = Math.Max(0, Math.Min(itemIndex, items.Count - 1));
                            // Here the second attribute is the selector, so this form needs two
                            // attributes. Its first attribute has already set itemIndex.
                            var ixvalue = content.attrs[1];
                            return GetItemData(catalog, items[itemIndex], ixvalue, content.growthFactor);
                        }

                        return "ItemDicDataXY";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, itemIndex))
                    {
                        if (items[itemIndex] != null
                            && ShouldShowItem(items[itemIndex], catalog, foundItems))
                        {
                            var ixvalue = content.attrs[1];
                            return GetItemData(catalog, items[itemIndex], ixvalue, content.growthFactor);
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // Type text comes from GetItemType and is shown under the same visibility rules as
                // status and data.
                case ContentType.ITEM_DIC_TYPE:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            index = Math.Max(0, Math.Min(index, items.Count - 1));
                            return GetItemType(catalog, items[index]);
                        }

                        return "ItemDicType";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, index))
                    {
                        if (items[index] != null
                            && ShouldShowItem(items[index], catalog, foundItems))
                        {
                            return GetItemType(catalog, items[index]);
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                case ContentType.ITEM_DIC_TYPE_X:
                    if (isPreview)
                    {
                        // Separate Min and Max calls followed by a Count check. With an empty list
                        // the position becomes 0 and the label is returned.
                        itemIndex = Math.Min(itemIndex, items.Count - 1);
                        itemIndex = Math.Max(0, itemIndex);

                        if (items.Count > itemIndex)
                        {
                            return GetItemType(catalog, items[itemIndex]);
                        }
                        return "ItemDicTypeX";
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        if (IsValidIndex(items, itemIndex))
                        {
                            if (items[itemIndex] != null
                                && ShouldShowItem(items[itemIndex], catalog, foundItems))
                            {
                                return GetItemType(catalog, items[itemIndex]);
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // The second attribute is passed to SetItemAttributeIconThumbnail along with the
                // item picked by the first, so this form needs two attributes.
                case ContentType.ITEM_DIC_ATTR_ICON_X:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            itemIndex = Math.Max(0, Math.Min(itemIndex, items.Count - 1));
                            // In preview the icon is attached and the case breaks, so the method
                            // returns an empty string with the icon carried on result.
                            owner.SetItemAttributeIconThumbnail(result, items[itemIndex], content.attrs[1]);
                        }
                        else
                        {
                            return "ItemDicAttrIconXY";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        if (IsValidIndex(items, itemIndex))
                        {
                            var item = items[itemIndex];

                            if (item != null
                                && ShouldShowItem(item, catalog, foundItems))
                            {
                                owner.SetItemAttributeIconThumbnail(result, item, content.attrs[1]);
                            }
                        }

                        // With no icon attached, whether from range, visibility or the setter, the
                        // draw text is cleared.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // This is the same as ITEM_DIC_ATTR_ICON_X except that 0 is passed in place of
                // attrs[1], so only the first attribute is read.
                case ContentType.ITEM_DIC_ATTR_ICON_X_CURSOR:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            itemIndex = Math.Max(0, Math.Min(itemIndex, items.Count - 1));
                            owner.SetItemAttributeIconThumbnail(result, items[itemIndex], 0);
                        }
                        else
                        {
                            return "ItemDicAttrIconX";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        if (IsValidIndex(items, itemIndex))
                        {
                            var item = items[itemIndex];

                            if (item != null
                                && ShouldShowItem(item, catalog, foundItems))
                            {
                                owner.SetItemAttributeIconThumbnail(result, item, 0);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // The item comes from the running index and 0 is passed as the attribute argument.
                case ContentType.ITEM_DIC_ATTR_ICON_CURSOR:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            // A local tmpIndex holds the clamp, so unlike the name and image cases
                            // this preview leaves index itself unchanged.
                            var tmpIndex = Math.Max(0, Math.Min(index, items.Count - 1));
                            owner.SetItemAttributeIconThumbnail(result, items[tmpIndex], 0);
                        }
                        else
                        {
                            return "ItemDicAttrIcon";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                        if (IsValidIndex(items, index))
                        {
                            var item = items[index];

                            if (item != null
                                && ShouldShowItem(item, catalog, foundItems))
                            {
                                owner.SetItemAttributeIconThumbnail(result, item, 0);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                // Preview shows the price member as it stands, while the live path halves Price.
                // An item priced 100 therefore shows "100" in preview and "50" in game.
                case ContentType.ITEM_DIC_SELL_PRICE:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            // A local newIndex is used, so index is not rewritten here.
                            var newIndex = Math.Max(0, Math.Min(index, items.Count - 1));
                            return items[newIndex].price.ToString();
                        }

                        return "ItemDicSellPrice";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, index))
                    {
                        var item = items[index];

                        if (item != null
                            && ShouldShowItem(item, catalog, foundItems))
                        {
                            // The live sell price is half of Price. For example, a Price of 100
                            // yields "50".
                            return (item.Price / 2).ToString();
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
                // This is the sell price variant with the position taken from the first attribute.
                // It has the same preview and live difference in halving.
                case ContentType.ITEM_DIC_SELL_PRICE_X:
                    if (isPreview)
                    {
                        if (items.Count > 0)
                        {
                            var newIndex = Math.Max(0, Math.Min(itemIndex, items.Count - 1));
                            return items[newIndex].price.ToString();
                        }

                        return "ItemDicSellPriceX";
                    }

                    result.ElementType = SpecialTextRenderer.SpecialTexts.ItemDictionary;

                    if (IsValidIndex(items, itemIndex))
                    {
                        var item = items[itemIndex];

                        if (item != null
                            && ShouldShowItem(item, catalog, foundItems))
                        {
                            return (item.Price / 2).ToString();
                        }
                    }
                    else
                    {
                        result.DrawText = "";
                    }
                    break;
            }

            // Every break and any content type not listed ends here with an empty string. Any icon
            // or cleared DrawText set above stays on result.
            return "";
        }

        /// <summary>
        /// A null item never shows. If the game settings do not limit the list to found items,
        /// every item shows. Otherwise an item shows only when its guid, from GetItemGuid, is a key
        /// in the party's item dictionary, whatever count is stored for it.
        /// </summary>
        bool ShouldShowItem(NItem item, Catalog catalog, Dictionary<Guid, int> foundItems)
        {
            if (item == null)
            {
                return false;
            }

            if (!catalog.getGameSettings().showOnlyFoundItem)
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
        /// 引数のアイテムからguidを返す。
        /// </summary>
        Guid GetItemGuid(NItem item)
        {
            // An item with a base item reports the base's guid. It is therefore visible once the
            // base item's guid is in the party's dictionary, even if its own guid is not.
            if (item.baseItem != null)
            {
                return item.baseItem.guId;
            }
            // An item without a base item is looked up by its own guid.
            return item.guId;
        }
    }
}
