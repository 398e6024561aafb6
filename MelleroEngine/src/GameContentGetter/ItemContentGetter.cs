/*
 * Resolves an item-related content element into display text or an icon, drawing from the party's
 * inventory during play or from the catalog's item list in preview mode. On each call GetContent
 * first rebuilds the items list: it filters the party's items by the element's item type and tag
 * filters, may add an empty entry, and appends a trash entry if the element has one. It also picks
 * the label shown for a slot without an item. It then switches on the content type and reads the
 * entry at the inherited index, returning text or writing icon and draw settings into the shared
 * result object. Out-of-range indexes blank the draw text and mark the element as item special
 * text, while preview mode clamps the index into the catalog list and returns fixed placeholder
 * strings when that list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;
using Mellero.Engine;
using Common = Mellero.Common;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Reads state not declared here (gameMain, catalog, gameContent, content, result, owner,
    /// index, isPreview), which comes from the base class, since this class is not partial.
    /// </summary>
    class ItemContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Entries for the current element, rebuilt on every GetContent call: an optional empty
        /// entry, the filtered party items and, last, the trash entry if present; the inherited
        /// index selects a position in this list.
        /// </summary>
        List<ItemStack> items;
        /// <summary>
        /// One placeholder entry reused across calls for an empty slot or an empty result, so any
        /// change to it shows up in every later call.
        /// </summary>
        ItemStack emptyItem;

        /// <summary>
        /// Forwards all arguments to the base constructor and creates the list and placeholder
        /// once, so GetContent only clears and refills them.
        /// </summary>
        internal ItemContentGetter(GameMain gameMain, Common.Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
            items = new List<ItemStack>();
            emptyItem = new ItemStack();
        }

        /// <summary>
        /// Builds the entry list, then produces the value for content.type: the returned string is
        /// the text to draw, while icons, the new mark and draw settings are written into result.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Default label for a slot whose item is null; the equipment branches switch it to the
            // remove label and switch back when nothing matched.
            var removeText = gameMain.catalog.getGameSettings().glossary.noItem;
            var allItems = gameMain.data.party.Items;
            // Clearing first keeps entries from the previous call out of the list.
            items.Clear();
            switch (gameContent.ItemType)
            {
                case ItemType.WEAPON:
                    items.Clear();
                    if (gameContent.AddEmpty)
                        items.Add(emptyItem);
                    // Only weapons are candidates; FilterItems receives the current list, possibly
                    // already holding the empty entry, and its return value replaces items.
                    items = ItemFilter.FilterItems(gameMain, allItems.Where(i => i.item.IsWeapon), gameContent.FilterTagProperties, items);
                    removeText = gameMain.catalog.getGameSettings().glossary.removeItem;
                    // With no requested empty entry and no match, one empty entry is still added
                    // so index 0 resolves, and the label reverts, e.g. a party with no weapons
                    // shows noItem rather than removeItem.
                    if (!gameContent.AddEmpty && items.Count == 0)
                    {
                        items.Add(emptyItem);
                        removeText = gameMain.catalog.getGameSettings().glossary.noItem;
                    }
                    break;
                case ItemType.HELMET:   // 頭
                case ItemType.SHIELD:   // 盾
                case ItemType.ARMOR:   // 体
                case ItemType.ARMOR4:   // 手
                case ItemType.ACCESSORY:   //アクセサリー
                    // Maps the element's item type to an equip position so only armor whose
                    // equipType equals that position passes the filter below.
                    var equipPos = Common.Util.ItemTypeToEquipPos(gameContent.ItemType);
                    items.Clear();
                    if (gameContent.AddEmpty)
                        items.Add(emptyItem);
                    items = ItemFilter.FilterItems(gameMain, allItems.Where(i => i.item.IsArmor && i.item.equipType == equipPos), gameContent.FilterTagProperties, items);
                    removeText = gameMain.catalog.getGameSettings().glossary.removeItem;
                    // Same fallback as the weapon branch: one empty entry labelled with the
                    // no-item text when nothing matched and no empty entry was requested.
                    if (!gameContent.AddEmpty && items.Count == 0)
                    {
                        items.Add(emptyItem);
                        removeText = gameMain.catalog.getGameSettings().glossary.noItem;
                    }
                    break;
                case ItemType.ARMOR_ALL:    // 武防具
                    items.Clear();
                    if (gameContent.AddEmpty)
                        items.Add(emptyItem);
                    // Accepts every weapon plus armor whose equip position is HAND1, then filters
                    // by tags like the other equipment branches.
                    items = ItemFilter.FilterItems(gameMain, allItems.Where(i => i.item.IsWeapon || (i.item.IsArmor && i.item.equipType == NItem.EquipPos.HAND1)), gameContent.FilterTagProperties, items);
                    removeText = gameMain.catalog.getGameSettings().glossary.removeItem;
                    if (!gameContent.AddEmpty && items.Count == 0)
                    {
                        items.Add(emptyItem);
                        removeText = gameMain.catalog.getGameSettings().glossary.noItem;
                    }
                    break;
                default:
                    // Any other item type sends all party items through the tag filter, with no
                    // leading empty entry and removeText left at the no-item label; an empty
                    // result still gets one empty entry.
                    items = ItemFilter.FilterItems(gameMain, allItems, gameContent.FilterTagProperties, items);
                    if (items.Count == 0)
                        items.Add(emptyItem);
                    break;
            }

            // Appended after filtering, so the trash entry always sits last and is not subject to
            // the tag filters.
            if (gameContent.TrashItemStack != null)
                items.Add(gameContent.TrashItemStack);

            // Returns the item at an index, or null when the index is out of range; only the
            // ITEM_MAX_NUM case uses it.
            System.Func<int, NItem> getItemFunc = (index) =>
            {
                if (items.IsValidIndex(index))
                    return items[index].item;
                else
                    return null;
            };

            // Play-mode branches read items at the inherited index; preview branches ignore items
            // and read the catalog's NItem list instead.
            switch (content.type)
            {
                case GameContentParser.ContentType.ITEM_NAME:       // アイテム名
                    // Preview clamps the index into 0..Count-1 of the catalog list, e.g. index 7
                    // with 5 items reads item 4.
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        var index = System.Math.Min(this.index, itemList.Count - 1);
                        index = System.Math.Max(0, index);
                        // Only an empty list reaches this: Min(index, -1) gives -1, Max raises it
                        // to 0, and 0 <= 0 returns the placeholder.
                        if (itemList.Count <= index)
                            return "ItemName";
                        else
                            return ((RomItem)itemList[index]).name;
                    }
                    else
                    {
                        // An out-of-range index blanks the draw text and still marks the element
                        // as item special text, then ends at the empty return.
                        if (!items.IsValidIndex(index))
                        {
                            result.DrawText = "";
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            break;
                        }

                        //スペシャルテキストとして描画
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;

                        // An entry whose item is null shows the label chosen while building the
                        // list, either noItem or removeItem.
                        if (items[this.index].item == null)
                            return removeText;
                        return ((RomItem)items[this.index].item).name;
                    }
                case GameContentParser.ContentType.ITEM_IMG:        // アイコン
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        // Clamps as the name case does, but on the inherited index itself rather
                        // than a local copy.
                        this.index = System.Math.Min(this.index, itemList.Count - 1);
                        this.index = System.Math.Max(0, this.index);
                        if (itemList.Count <= this.index)
                            return "ItemImage";
                        else
                            //それぞれアイテムタイプ別のサムネイルをセット
                            owner.SetItemIconThumbnail(result, itemList[this.index] as Common.Rom.NItem);
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))     //表示したいアイテムがItemStackになかったら、isFound:falseにして、下記の処理はスキップ
                            owner.SetItemIconThumbnail(result, items[this.index].item);
                        if (!result.IsContentIncluded())        //同梱失敗した場合だけSpecialTextsから探す
                            result.DrawText = "";

                        //SpecialTextsとして描画
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                    }
                    break;
                case GameContentParser.ContentType.ITEM_DES:        // アイテムの説明
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        var index = System.Math.Min(this.index, itemList.Count - 1);
                        index = System.Math.Max(0, index);
                        if (itemList.Count <= index)
                            return "ItemDes";
                        else
                            return ((NItem)itemList[index]).description;
                    }
                    else
                    {
                        // An in-range entry with a null item sets nothing on result and ends with
                        // an empty string; only an out-of-range index blanks DrawText.
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                //スペシャルテキストとして描画
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;

                                return items[this.index].item.description;
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            //スペシャルテキストとして描画
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_FLAVOR:     //アイテムのフレーバー
                    {
                        // The element's first attribute selects which flavor text of the item is
                        // read.
                        int flavorIndex = content.GetAttrValue(0);

                        if (isPreview)
                        {
                            string flavorText = null;

                            // アイテムリストが空っぽの場合も、"ItemDescX"が表示される
                            var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                            if (itemList.Count > 0)
                            {
                                var index = Common.Util.Clamp(this.index, 0, itemList.Count - 1);
                                // Clamp keeps the index inside the non-empty list; the as-cast and
                                // null-conditional leave flavorText null for a non-NItem entry,
                                // which then falls back to the placeholder.
                                flavorText = (itemList[index] as NItem)?.GetFlavorText(flavorIndex);
                            }

                            return flavorText ?? "ItemDescX";
                        }
                        else
                        {
                            if (items.IsValidIndex(this.index))
                            {
                                if (items[this.index].item != null)
                                {
                                    // A null flavor text for that attribute falls through, and the
                                    // method returns an empty string without setting ElementType.
                                    var flavorText = items[this.index].item.GetFlavorText(flavorIndex);
                                    if (flavorText != null)
                                    {
                                        // The flavor text is passed to CreateMessageEntry instead
                                        // of being returned, so the returned string is empty.
                                        CreateMessageEntry(flavorText);
                                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                                        return "";
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_STATUS:     // アイテムの装備ステータス
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            // Same clamp as the name case written as one expression, e.g. index 7
                            // with 3 items gives 2.
                            var index = System.Math.Max(0, System.Math.Min(this.index, itemList.Count - 1));
                            // Preview and play both go through GetItemStatus, so both paths use
                            // the same formatting.
                            return GetItemStatus(catalog, itemList[index] as NItem);
                        }
                        else
                        {
                            return "ItemStatus";
                        }
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                                return GetItemStatus(catalog, items[this.index].item);
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_DATA:
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            var index = System.Math.Max(0, System.Math.Min(this.index, itemList.Count - 1));
                            // The first attribute and the content's growthFactor are passed to
                            // GetItemData, both here and in the play path.
                            int attr = content.attrs[0];
                            return GetItemData(catalog, itemList[index] as NItem, attr, content.growthFactor);
                        }
                        else
                        {
                            return "ItemDataX";
                        }
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                                int attr = content.attrs[0];
                                return GetItemData(catalog, items[this.index].item, attr, content.growthFactor);
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_TYPE:           // アイテムの種類
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            var index = System.Math.Max(0, System.Math.Min(this.index, itemList.Count - 1));
                            return GetItemType(catalog, itemList[index] as NItem);
                        }
                        else
                        {
                            return "ItemType";
                        }
                    }
                    else
                    {
                        // Same pattern as the status case: an out-of-range index blanks the text,
                        // while a null item returns empty without marking the element.
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                                return GetItemType(catalog, items[this.index].item);
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_NUM:        // アイテム数
                    if (isPreview)
                    {
                        // Preview has no inventory count, so it shows the owner's ContentIndex as
                        // a sample number.
                        return owner.ContentIndex.ToString();
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                //スペシャルテキストとして描画
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;

                                // Shows the stack count of the entry, not the item's maximum.
                                return items[this.index].num.ToString();
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            //スペシャルテキストとして描画
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case GameContentParser.ContentType.ITEM_MAX_NUM:    // アイテム最大数
                    {
                        if (isPreview)
                        {
                            return owner.ContentIndex.ToString();
                        }
                        else
                        {
                            //スペシャルテキストとして描画
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;

                            // ElementType is set before the lookup, so even an empty or
                            // out-of-range slot is marked as item special text; getItemFunc
                            // returns null both for an out-of-range index and for an entry without
                            // an item.
                            var item = getItemFunc(this.index);
                            if (item != null)
                                return item.maxNum.ToString();
                            else
                                result.DrawText = "";
                        }
                    }
                    break;

                case GameContentParser.ContentType.ITEM_ATTR_IMG:   //アイテムの属性アイコン
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            var index = System.Math.Max(0, System.Math.Min(this.index, itemList.Count - 1));
                            // The first attribute selects which attribute icon is drawn.
                            owner.SetItemAttributeIconThumbnail(result, itemList[index] as NItem, content.attrs[0]);
                        }
                        else
                        {
                            return "ItemAttrIconX";
                        }
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))     //表示したいアイテムがItemStackになかったら、isFound:falseにして、下記の処理はスキップ
                        {
                            var item = items[this.index].item;
                            if (item != null)
                                owner.SetItemAttributeIconThumbnail(result, item, content.attrs[0]);
                        }
                        if (!result.IsContentIncluded())        //同梱失敗した場合だけSpecialTextsから探す
                            result.DrawText = "";

                        //SpecialTextsとして描画
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                    }
                    break;
                case GameContentParser.ContentType.ITEM_ATTRIBUIT_IMAGE:
                    if (isPreview)
                    {
                        var itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            var index = System.Math.Max(0, System.Math.Min(this.index, itemList.Count - 1));
                            // This variant always requests attribute 0 instead of reading attrs.
                            owner.SetItemAttributeIconThumbnail(result, itemList[index] as NItem, 0);
                        }
                        else
                        {
                            return "ItemAttrIcon";
                        }
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))     //表示したいアイテムがItemStackになかったら、isFound:falseにして、下記の処理はスキップ
                        {
                            var item = items[this.index].item;
                            if (item != null)
                                owner.SetItemAttributeIconThumbnail(result, item, 0);
                        }
                        if (!result.IsContentIncluded())        //同梱失敗した場合だけSpecialTextsから探す
                            result.DrawText = "";

                        //SpecialTextsとして描画
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                    }
                    break;
                case GameContentParser.ContentType.ITEM_BUY: // アイテムの購入単価
                case GameContentParser.ContentType.ITEM_SELL:// アイテムの売却単価
                    if (isPreview)
                    {
                        return owner.ContentIndex.ToString();
                    }
                    else
                    {
                        if (items.IsValidIndex(this.index))
                        {
                            if (items[this.index].item != null)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Item;

                                // The sell case halves the price, e.g. a price of 100 shows 50.
                                var price = items[this.index].item.Price;
                                if (content.type == Mellero.Common.Rom.GameContentParser.ContentType.ITEM_SELL)
                                    price /= 2;
                                return price.ToString();
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        }
                    }
                    break;
                case Common.Rom.GameContentParser.ContentType.ITEM_NEW_FLAG:
                    if (isPreview)
                    {
                        // The icon comes from the game settings and falls back to the default
                        // ITEM_NEW common texture when none is set.
                        result.NewItemImageIcon = catalog.getGameSettings().GraphicNewSprite;
                        if (result.NewItemImageIcon == null)
                        {
                            result.NewItemImageIcon = new Common.Resource.Icon.Ref(Common.Resource.Texture.getDefaultCommonTexture(Common.Resource.Texture.CommonTexture.ITEM_NEW).guId);
                        }
                        // The texture is then looked up in the catalog by the icon's guid, with
                        // the same default when the catalog has none, and loaded before drawing.
                        if (result.NewItemImageIcon != null)
                        {
                            result.NewItemImageId = catalog.getItemFromGuid(result.NewItemImageIcon.guId) as Common.Resource.Texture;
                            if (result.NewItemImageId == null)
                            {
                                result.NewItemImageId = Common.Resource.Texture.getDefaultCommonTexture(Common.Resource.Texture.CommonTexture.ITEM_NEW);
                            }
                            Graphics.LoadImage(result.NewItemImageId);
                        }
                    }
                    else
                    {
                        // Marked as item special text before any check, so a blank slot is still
                        // typed as an item.
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Item;
                        if (items.IsValidIndex(this.index))
                        {
                            var item = items[this.index].item;
                            if (item != null)
                            {
                                // The mark shows only when SelectedItems holds the item's guid
                                // with a false value; an item missing from that map or set to true
                                // gets blank text.
                                if (gameMain.data.party.SelectedItems.ContainsKey(item.guId) && gameMain.data.party.SelectedItems[item.guId] == false)
                                {
                                    result.NewItemImageIcon = catalog.getGameSettings().GraphicNewSprite;
                                    if (result.NewItemImageIcon == null)
                                    {
                                        result.NewItemImageIcon = new Common.Resource.Icon.Ref(Common.Resource.Texture.getDefaultCommonTexture(Common.Resource.Texture.CommonTexture.ITEM_NEW).guId);
                                    }
                                    if (result.NewItemImageIcon != null)
                                    {
                                        result.NewItemImageId = catalog.getItemFromGuid(result.NewItemImageIcon.guId) as Common.Resource.Texture;
                                        if (result.NewItemImageId == null)
                                        {
                                            result.NewItemImageId = Common.Resource.Texture.getDefaultCommonTexture(Common.Resource.Texture.CommonTexture.ITEM_NEW);
                                        }
                                        Graphics.LoadImage(result.NewItemImageId);
                                    }
                                }
                                else
                                {
                                    result.DrawText = "";
                                }
                            }
                        }
                        else
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
            }
            // Cases that break out of the switch end here; whatever they set is carried in result,
            // not in the returned string.
            return "";
        }
    }
}
