/*
 * Resolves text for shop-screen content tags: item name, icon, price, descriptions, category, held
 * count, maximum count, total price, stock, and per-character equipment stats and stat
 * differences. In preview mode most cases read the catalog's NItem list, or its Cast list for
 * equipment stats, and clamp the inherited index into it, so sample data from the project can be
 * shown. Outside preview they read the selected shop item, price, quantity and stock from
 * gameContent, and party members and held counts from gameMain. Most cases return their text;
 * icons, message entries and equipability are written to the inherited result object instead.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;

namespace Mellero.Engine.GameContentGetter
{
    internal class SelectShopContentGetter : AbstractContentGetter
    {
        internal SelectShopContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {

        }
        /// <summary>
        /// index is an inherited field. It selects the sample item or character in preview, and for
        /// some cases the party member at runtime. refStatusUpDown is passed by reference to the
        /// equipment-stat helpers, which may update it.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            switch (content.type)
            {
                // Preview clamps index into the list, e.g. index 7 with 3 items picks item 2, and
                // index -1 picks item 0. An empty list returns the label.
                case GameContentParser.ContentType.SELECT_SHOP_ITEMNAME:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            return ((NItem)itemList[i]).name;
                        }
                        return "SelectShopItemName";
                    }
                    else
                    {
                        // gameContent?.ShopItem yields null when gameContent itself is null, so
                        // either a missing content object or no selected item gives an empty
                        // string.
                        NItem item = gameContent?.ShopItem;
                        if (item != null)
                        {
                            return item.name;
                        }
                        return "";
                    }
                // The icon is written to result through owner.SetItemIconThumbnail rather than
                // returned, so a successful lookup ends at the break and returns the final empty
                // string. The as cast hands null to the helper for a non-NItem entry.
                case GameContentParser.ContentType.SELECT_SHOP_IMAGE:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            if (itemList.Count > i)
                            {
                                owner.SetItemIconThumbnail(result, itemList[i] as NItem);
                            }
                            else
                            {
                                return "SelectShopItemImage";
                            }
                        }
                        else
                        {
                            return "SelectShopItemImage";
                        }
                    }
                    else
                    {
                        NItem item = gameContent?.ShopItem;
                        if (item != null)
                        {
                            owner.SetItemIconThumbnail(result, item);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    break;
                // Preview shows the sample item's catalog Price, while runtime uses ShopItemPrice
                // from gameContent. When gameContent is null, the null-conditional yields null and
                // the ?? turns it into an empty string.
                case GameContentParser.ContentType.SELECT_SHOP_PRICE:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            int price = ((NItem)itemList[i]).Price;
                            return price.ToString();
                        }
                        return "SelectShopItemPrice";
                    }
                    else
                    {
                        return (gameContent?.ShopItemPrice.ToString()) ?? "";
                    }
                // Returns the item's description field. Preview falls back to a label only when
                // the catalog has no items.
                case GameContentParser.ContentType.SELECT_SHOP_DESCRIPTION:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            return ((NItem)itemList[i]).description;
                        }
                        return "SelectShopItemDes";
                    }
                    else
                    {
                        NItem item = gameContent?.ShopItem;
                        if (item != null)
                        {
                            return item.description;
                        }
                        return "";
                    }
                // attrs[0] is passed as the language id to GetFlavorText. At runtime the flavor
                // text goes into a message entry through CreateMessageEntry, and the case still
                // returns an empty string, so nothing is drawn here as plain text.
                case GameContentParser.ContentType.SELECT_SHOP_DESCRIPTION_X:
                    {
                        int langId = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                            // This local string hides the inherited result field within this
                            // block. In preview, a null flavor text or a non-NItem entry leaves it
                            // null, and the fallback label is returned.
                            string result = null;
                            if (itemList.Count > 0)
                            {
                                // Util.Clamp gives the same bounds as the Min/Max pair used in the
                                // other cases, e.g. index 9 with 4 items picks item 3.
                                int i = Util.Clamp(index, 0, itemList.Count - 1);
                                result = (itemList[i] as NItem)?.GetFlavorText(langId);
                            }

                            return result ?? "SelectShopItemDescX";
                        }
                        else
                        {
                            NItem item = gameContent?.ShopItem;
                            if (item != null)
                            {
                                string flavorText = item.GetFlavorText(langId);
                                if (flavorText != null)
                                {
                                    CreateMessageEntry(flavorText);
                                }
                            }
                        }
                        return "";
                    }
                // The status text is built by GetItemStatus from the catalog and the item. Preview
                // clamps the index the same way as the other item cases.
                case GameContentParser.ContentType.SELECT_SHOP_STATUS_EQUIPMENT:
                    {
                        if (isPreview)
                        {
                            List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                            if (itemList.Count > 0)
                            {
                                int i = Math.Max(0, Math.Min(index, itemList.Count - 1));
                                return GetItemStatus(catalog, itemList[i] as NItem);
                            }
                            return "SelectShopItemEquipmentStatus";
                        }
                        else
                        {
                            NItem item = gameContent?.ShopItem;
                            if (item != null)
                            {
                                return GetItemStatus(catalog , item);
                            }
                            return "";
                        }
                    }
                // The category comes from GetCategoryName using the game settings' glossary. When
                // that name is null or empty, items flagged IsExpandable or IsExpandableWithSkill
                // get the glossary's expendableItem term. Any other item returns the empty or null
                // name unchanged.
                case GameContentParser.ContentType.SELECT_SHOP_CATEGORY:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            NItem item = itemList[i] as NItem;
                            String category = item.GetCategoryName(catalog.getGameSettings(true).glossary);
                            if (string.IsNullOrEmpty(category))
                            {
                                if (item.IsExpandable)
                                {
                                    category = gameMain.catalog.getGameSettings(true).glossary.expendableItem;
                                }
                                else if (item.IsExpandableWithSkill)
                                {
                                    category = gameMain.catalog.getGameSettings(true).glossary.expendableItem;
                                }
                            }
                            return category;
                        }
                        return "SelectShopItemCategory";
                    }
                    else
                    {
                        // Runtime applies the same category rule to the selected shop item, and
                        // returns an empty string when no item is selected.
                        NItem item = gameContent?.ShopItem;
                        if(item != null)
                        {
                            String category = item.GetCategoryName(catalog.getGameSettings(true).glossary);
                            if (string.IsNullOrEmpty(category))
                            {
                                if (item.IsExpandable)
                                {
                                    category = gameMain.catalog.getGameSettings(true).glossary.expendableItem;
                                }
                                else if (item.IsExpandableWithSkill)
                                {
                                    category = gameMain.catalog.getGameSettings(true).glossary.expendableItem;
                                }
                            }
                            return category;
                        }
                        return "";
                    }
                // Preview shows the clamped index itself as the sample count, e.g. index 5 with 3
                // items shows "2". At runtime, the number of that item held by the party is
                // counted by its guId.
                case GameContentParser.ContentType.SELECT_SHOP_NUM:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Math.Min(index, itemList.Count - 1);
                            i = Math.Max(0, i);
                            return i.ToString();
                        }
                        return "SelectShopItemNum";
                    }
                    else
                    {
                        NItem item = gameContent?.ShopItem;
                        if (item != null)
                        {
                            int num = gameMain.data.party.GetItemNum(((RomItem)item).guId, false, true);
                            return num.ToString();
                        }
                        return "";
                    }
                // Preview again shows the clamped index. At runtime, maxNum of the shop item is
                // used, and the ?? gives an empty string when gameContent or ShopItem is null.
                case GameContentParser.ContentType.SELECT_SHOP_MAX_NUM:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Clamp(index, 0, itemList.Count - 1);
                            return i.ToString();
                        }
                        return "SelectShopItemMaxNum";
                    }
                    else
                    {
                        return gameContent?.ShopItem?.maxNum.ToString() ?? "";
                    }
                // The total is computed only when both quantity and price are present, e.g.
                // quantity 3 and price 50 give "150". If either is null, total is null, and
                // Nullable<int>.ToString returns an empty string.
                case GameContentParser.ContentType.SELECT_SHOP_TOTAL_PRICE:
                    if (isPreview)
                    {
                        return "1";
                    }
                    else
                    {
                        var quantity = gameContent?.ShopQuantity;
                        var itemPrice = gameContent?.ShopItemPrice;
                        int? total = quantity.HasValue && itemPrice.HasValue
                            ? quantity.GetValueOrDefault() * itemPrice.GetValueOrDefault()
                            : (int?)null;
                        return total.ToString();
                    }
                // attrs[0] selects the party member and attrs[1] the stat passed on, so attrs must
                // hold at least two values here. In preview, the clamped member number is written
                // back into the inherited index field, which keeps that value after this call.
                case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_XY:
                    {
                        if (isPreview)
                        {
                            List<RomItem> characterList = catalog.getFilteredItemList(typeof(Cast), true);
                            index = (int)content.attrs[0];
                            index = Math.Min(index, characterList.Count - 1);
                            index = Math.Max(0, index);

                            if (characterList.Count > index)
                            {
                                string result = GetPreviewChangeParamText(characterList[index] as Cast, (int)content.attrs[1], ref refStatusUpDown);
                                if (result != null)
                                {
                                    // 9.  装備ステータス
                                    return result;
                                }
                            }
                            return "SelectShopEquipStatusXY";
                        }
                        else
                        {
                            // Runtime looks the member up in PlayersInMenu. An out-of-range number
                            // falls through to the break and the final empty string.
                            List<Hero> PlayersInParty = gameMain.data.party.PlayersInMenu;
                            int index = (int)content.attrs[0];

                            if (index >= 0 && index < PlayersInParty.Count)
                            {
                                Hero player = PlayersInParty[index];
                                if (gameContent.ShopItem == null)
                                {
                                    return "";
                                }

                                int paramIdx = gameContent.ShopItem.GetEquipParamIndex();
                                // Equipability is checked against ItemStack.item, while the stat
                                // text uses ShopItem. An item the member cannot use, or one that
                                // is neither armor nor a weapon, marks result as not equipable and
                                // returns an empty string.
                                if (!player.isAvailableItem(gameContent.ItemStack.item) || (!gameContent.ItemStack.item.IsArmor && !gameContent.ItemStack.item.IsWeapon))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusNotEquipable;
                                    return "";
                                }
                                else
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusEquipable;
                                    // paramIdx from the shop item, the stat from attrs[1], and
                                    // content.growthFactor are all passed on to
                                    // owner.GetEquipmentStatus, which builds the text and may
                                    // update refStatusUpDown.
                                    return owner.GetEquipmentStatus(player, gameContent.ShopItem, paramIdx, (int)content.attrs[1], ref refStatusUpDown, content.growthFactor, gameContent);
                                }
                            }

                        }
                    }
                    break;
                // Uses the inherited index for the member and attrs[0] for the stat. Like the XY
                // case, preview clamps index and writes it back to the field.
                case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_X:
                    {
                        if (isPreview)
                        {
                            List<RomItem> characterList = catalog.getFilteredItemList(typeof(Cast), true);
                            index = Math.Min(index, characterList.Count - 1);
                            index = Math.Max(0, index);
                            if (characterList.Count > index)
                            {
                                string result = GetPreviewChangeParamText(characterList[index] as Cast, (int)content.attrs[0], ref refStatusUpDown);
                                if (result != null)
                                {
                                    // 9.  装備ステータス
                                    return result.ToString();
                                }
                            }
                            return "SelectShopEquipStatusX";
                        }
                        else
                        {
                            List<Hero> PlayersInParty = gameMain.data.party.PlayersInMenu;
                            if ( Misc.IsValidIndex( PlayersInParty , index) )
                            {
                                Hero player = PlayersInParty[index];
                                if (gameContent.ShopItem == null)
                                {
                                    return "";
                                }

                                int paramIdx = gameContent.ShopItem.GetEquipParamIndex();
                                if (!player.isAvailableItem(gameContent.ItemStack.item) || (!gameContent.ItemStack.item.IsArmor && !gameContent.ItemStack.item.IsWeapon))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusNotEquipable;
                                    return "";
                                }
                                else
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusEquipable;
                                    // Same equipability rule and status helper as the XY case, but
                                    // with the stat taken from attrs[0].
                                    return owner.GetEquipmentStatus(player, gameContent.ShopItem, paramIdx, (int)content.attrs[0], ref refStatusUpDown, content.growthFactor, gameContent);
                                }
                            }
                        }
                    }
                    break;
                // Both difference tags share one body. The inner switch chooses where the member
                // number and the algorithm come from: XY reads both from attrs, and the plain form
                // uses this.index with attrs[0].
                case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_DIFF_XY:
                case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_DIFF:
                    {
                        int index = 0;
                        int algorithm = 0;
                        switch (content.type)
                        {
                            case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_DIFF_XY:
                                index = (int)content.attrs[0];
                                algorithm = (int)content.attrs[1];
                                break;
                            case GameContentParser.ContentType.SELECT_SHOP_EQUIP_STATUS_DIFF:
                                index = this.index;
                                algorithm = (int)content.attrs[0];
                                break;
                            default:
                                return "";
                        }
                        // Here the clamp works on the local index, so unlike the X and XY cases,
                        // the inherited field is left unchanged. The extra true argument is passed
                        // to GetPreviewChangeParamText.
                        if (isPreview)
                        {
                            List<RomItem> characterList = catalog.getFilteredItemList(typeof(Cast), true);
                            index = Math.Min(index, characterList.Count - 1);
                            index = Math.Max(0, index);
                            if (characterList.Count > index)
                            {
                                string result = GetPreviewChangeParamText(characterList[index] as Cast, algorithm, ref refStatusUpDown, true);
                                if (result != null)
                                {
                                    // 9.  装備ステータス
                                    return result;
                                }
                            }
                            return "SelectShopEquipDiffStatus";
                        }
                        else
                        {
                            List<Hero> PlayersInParty = gameMain.data.party.PlayersInMenu;
                            if( Misc.IsValidIndex( PlayersInParty , index) )
                            {
                                Hero player = PlayersInParty[index];

                                if (gameContent.ShopItem == null)
                                {
                                    return "";
                                }

                                int paramIdx = gameContent.ShopItem.GetEquipParamIndex();
                                if (!player.isAvailableItem(gameContent.ItemStack.item) || (!gameContent.ItemStack.item.IsArmor && !gameContent.ItemStack.item.IsWeapon))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusNotEquipable;
                                    return "";
                                }
                                else
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.ShopStatusEquipable;
                                    // Uses the same equipability rule as the other equipment
                                    // cases, but builds the text with owner.GetEquipmentDiffStatus
                                    // and the chosen algorithm.
                                    return owner.GetEquipmentDiffStatus(player, gameContent.ShopItem, paramIdx, algorithm, ref refStatusUpDown, content.growthFactor, gameContent);
                                }
                            }
                        }
                    }
                    break;
                // Preview shows the clamped index under a sample label. At runtime, the lifted
                // comparison ?.Stock >= 0 is false when any link in the chain is null, so missing
                // or negative stock, e.g. -1, gives an empty string.
                case GameContentParser.ContentType.SELECT_SHOP_STOCK:
                    if (isPreview)
                    {
                        List<RomItem> itemList = catalog.getFilteredItemList(typeof(NItem), true);
                        if (itemList.Count > 0)
                        {
                            int i = Clamp(index, 0, itemList.Count - 1);
                            return i.ToString();
                        }
                        return "SelectShopItemMaxNum";
                    }
                    else
                    {
                        if (gameContent?.SelectShopItemProperty?.Stock >= 0)
                        {
                            return gameContent.SelectShopItemProperty.Stock.ToString();
                        }
                        return "";
                    }
            }
            // Reached by every case that breaks, including equipment cases whose member lookup
            // fails, and by any type not handled here.
            return "";
        }
    }
}
