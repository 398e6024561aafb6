/*
 * Lets the player pick an inventory item to equip into one slot of the selected hero. CreateItems
 * filters the party inventory by the layout node's tag and by the selected item type into a local
 * list, which may start with an empty entry that unequips the slot. Select mirrors the highlighted
 * entry into SelectProperty and GameContent, and ChangeRenderStatusCallBack marks the rows the
 * hero can equip. Decide checks slot range, inventory limits and condition-driven exclusions
 * before it swaps the equipment and moves party counts. The local items list hides the base items
 * helper, which is reached as base.items for the filter tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;

namespace Mellero.Engine
{

internal class LayoutStateEquipmentSelectItem : AbstractLayoutState
{
    /// <summary>
    /// Candidate list for this slot; drawer row indices map directly onto it.
    /// </summary>
    List<ItemStack> items;
    /// <summary>
    /// Placeholder row; Decide treats an entry with a null item as a request to empty the slot.
    /// </summary>
    ItemStack emptyItem;
    /// <summary>
    /// True when CreateItems put the empty entry first because the slot may be left empty; when it
    /// is false, Decide refuses a null item.
    /// </summary>
    bool addEmpty;

    internal LayoutStateEquipmentSelectItem(LayoutManager layoutManager)
        : base(layoutManager)
    {
        this.layoutManager = layoutManager;

        items = new List<ItemStack>();

        emptyItem = new ItemStack();

        addEmpty = false;
    }

    protected override void InitializeCallback()
    {
        // The tags must be set before CreateItems reads them; ChangeRenderStatus and
        // ConfigureContentProperty both need the built list.
        base.items.ItemFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);
        CreateItems();
        GameContent.ItemType = SelectProperty.SelectItemType;
        ChangeRenderStatus();
        ConfigureContentProperty();
        UpdateGameContent();
    }

    public override void Terminate()
    {
        // Leaving resets the selection and returns GameContent to an empty-entry, unfiltered state
        // before a final refresh.
        SelectProperty.SelectItem = null;
        GameContent.ItemStack = SelectProperty.SelectItem;
        GameContent.AddEmpty = true;
        GameContent.FilterTagProperties = null;
        UpdateGameContent();
    }

    public override bool Select()
    {
        if (!base.Select())
        {
            return false;
        }

        // An index outside the list, such as -1, or 5 when there are 5 entries, gives no selection
        // rather than an exception.
        int selectIndex = LayoutDrawer.GetSelectIndex();
        if (selectIndex >= 0 && items.Count > selectIndex)
        {
            SelectProperty.SelectItem = items[selectIndex];
        }
        else
        {
            SelectProperty.SelectItem = null;
        }

        var beforeItem = GameContent.ItemStack?.item;
        GameContent.ItemStack = SelectProperty.SelectItem;
        // Compares items rather than stacks, so moving between two stacks of the same item skips
        // the refresh.
        if (beforeItem != GameContent.ItemStack?.item)
        {
            UpdateGameContent();
            ChangeRenderStatus();
        }

        return true;
    }

    public override bool Decide()
    {
        if (!base.Decide())
        {
            return false;
        }

        // With no hero there is nothing to equip, and the input is consumed without a sound.
        Hero hero = SelectProperty.SelectHero;
        if (hero == null)
        {
            return true;
        }

        ItemStack itemStack = SelectProperty.SelectItem;
        if (itemStack == null)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        // The empty row passes this check; any other entry must be usable by the hero.
        var isAvailable = hero != null && itemStack.item == null;
        if (!isAvailable)
            isAvailable = hero != null && hero.isAvailableItem(itemStack.item);

        if (!isAvailable)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        var item = itemStack.item;
        int equipmentIndex = SelectProperty.SelectEquipmentCategoryIndex;
        // Rejects a negative slot index or one at or past the array length.
        if (equipmentIndex < 0 || hero.equipments.Length <= equipmentIndex)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        // The empty row is only valid when CreateItems allowed it; otherwise emptying this slot is
        // refused.
        if (!addEmpty && item == null)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        // Captured before ChangeEquipment so the old item can be returned to the inventory
        // afterwards.
        var equipedItem = hero.equipments[equipmentIndex];
        Party party = GameMain.data.party;
        var disabledItems = GetDisabledItemsByCondition();
        //装備元がnullの場合なので、所持数制限をチェックしない
        if (equipedItem != null)
        {
            //範囲を超えるため、装備できない場合
            //もしくは所持がなくて、かつ所持品がMAXな場合
            //外す予定のアイテムと装着予定のアイテムが異なる場合
            if (party.GetItemNum(equipedItem.guId) >= equipedItem.maxNum ||
                (party.GetItemNum(equipedItem.guId) == 0 && party.checkInventoryEmptyNum() == 0))
            {
                // Re-equipping the same guId is still allowed: with its count at maxNum, the -1
                // and +1 below leave the count at the limit.
                if (item == null || equipedItem.guId != item.guId)
                {
                    Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                    GameMain.mapScene.ShowToast(GameMain.catalog.getGameSettings().glossary.inventoryFull);
                    return true;
                }
            }
        }

        //条件を満たさない場合
        if (itemStack.item != null && disabledItems.Contains(itemStack))
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        // The hero's equipment and derived status are updated before the inventory counts change.
        hero.ChangeEquipment(equipmentIndex, item, party);
        //ステータス異常を防ぐため、一度付けた装備を外した場合は考慮しない
        hero.refreshEquipmentEffect(true, true);
        hero.MapBattleStatusConsistency();
        GameMain.data.system.SetCastDirty();
        // Set whenever the hero has released equipment after this change.
        GameMain.mapScene.checkReleaseEquipments = hero.releaseEquipments.Count > 0;
        Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);

        if (item != null)
        {
            // The new item leaves the inventory (-1) and the previously equipped one comes back
            // (+1).
            party.AddItem(item.guId, -1, false, true);
        }

        if (equipedItem != null)
        {
            party.AddItem(equipedItem.guId, 1, false, false);
        }

        // After returning, GameContent shows the slot type with no item, and the list, size and
        // row status are rebuilt for the changed inventory.
        GameContent.ItemType = SelectProperty.SelectItemType;
        GameContent.ItemStack = null;
        BackToPrevious();
        UpdateGameContent();
        ConfigureContentProperty();
        ChangeRenderStatus();

        return true;
    }

    public override bool Cancel()
    {
        if (!base.Cancel())
        {
            return false;
        }

        // Resets the same display state as a successful Decide, and also clears the selected item.
        GameContent.ItemType = SelectProperty.SelectItemType;
        GameContent.ItemStack = null;
        SelectProperty.SelectItem = null;
        BackToPrevious();
        UpdateGameContent();
        ConfigureContentProperty();
        ChangeRenderStatus();
        Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

        return true;
    }

    public override void AutoSort(MenuItem.SortTypes sortType)
    {
        SortItem(sortType);
    }

    protected override void UpdateGameContentCallBack()
    {
        // Re-reads the highlighted row after a rebuild; an index outside the new list clears the
        // selection.
        int selectIndex = LayoutDrawer.GetSelectIndex();
        SelectProperty.SelectItem = null;

        if (items.Count > selectIndex && selectIndex >= 0)
        {
            SelectProperty.SelectItem = items[selectIndex];
        }
        GameContent.ItemStack = SelectProperty.SelectItem;
        // Exposed only for the update; UpdateGameContentEndCallBack sets it back to null.
        GameContent.FilterTagProperties = base.items.ItemFilterTagProperties;
    }
    protected override void UpdateGameContentEndCallBack()
    {
        GameContent.FilterTagProperties = null;
    }

    protected override void ConfigureContentPropertyCallBack()
    {
        // Only render objects that hold a menu container are sized, each to the full candidate
        // count including any empty row.
        for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++)
        {
            if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, i))
            {
                LayoutDrawer.ConfigureContentProperty(items.Count, i);
            }
        }
    }

    protected override void ChangeRenderStatusCallBack()
    {
        var hero = SelectProperty.SelectHero;

        var disableItems = GetDisabledItemsByCondition();

        // indices collects the list positions of rows the hero can equip; i counts every entry,
        // the empty row included, so positions stay aligned with items.
        RenderStatus.indices.Clear();
        int i = 0;
        foreach (var item in items)
        {
            if (item.item == null)
            {
                //空行を詰める
                i++;
                continue;
            }

            if (hero != null && hero.isAvailableItem(item.item) && !disableItems.Contains(item))
            {
                RenderStatus.indices.Add(i);
            }

            i++;
        }

        LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
    }

    /// <summary>
    /// Returns the candidates that the hero's active conditions exclude for the selected slot; the
    /// list is empty when there is no hero or no matching effect.
    /// </summary>
    private List<ItemStack> GetDisabledItemsByCondition()
    {
        var hero = SelectProperty.SelectHero;
        var equipementCategolyIndex = SelectProperty.SelectEquipmentCategoryIndex;

        var disableItems = new List<ItemStack>();
        // Gathers target tags from each ImpactEquipment effect of the hero's conditions whose Id
        // matches the equip parameter of the selected slot.
        if (hero != null)
        {
            //条件を変動させるタグを取り出す
            var filterTags = hero.conditionInfoDic.Values.SelectMany(x => x.rom.EffectParamSettings.CreateEffectParamList(EffectParamBase.EffectType.ImpactEquipment, true)).Cast<UseTagEquipmentImpactEffectParam>().Where(x => x.Id == hero.GetEquipParamGuidByIndex(equipementCategolyIndex)).SelectMany(x => ItemFilter.CreateFilteringTagFromText(x.TargetTags)).ToList();

            //存在する場合は条件フィルタで絞り込み
            if (filterTags.Count > 0)
            {
                disableItems = ItemFilter.FilterItems(GameMain.instance, items, filterTags);
            }
        }

        return disableItems;
    }

    protected override void CreateItems()
    {
        // Inventory entries that match the layout node's tags land in s before the slot-type
        // filtering.
        List<ItemStack> s = new List<ItemStack>();
        ItemFilter.FilterItems(GameMain,GameMain.data.party.Items, base.items.ItemFilterTagProperties, s);

        items.Clear();
        addEmpty = false;
        var hero = SelectProperty.SelectHero;
        var equipementCategolyIndex = SelectProperty.SelectEquipmentCategoryIndex;

        // The empty row is offered when there is no hero, when the slot index is out of range, or
        // when the slot's equipment may be removed.
        if (hero == null || equipementCategolyIndex < 0 || hero.equipments.Length < equipementCategolyIndex || !hero.IsCannotRemoveEquipments(equipementCategolyIndex))
        {
            addEmpty = true;
            items.Add(emptyItem);
        }

        // Tells GameContent whether the first row is the empty entry.
        GameContent.AddEmpty = addEmpty;

        // Equip position for the selected type, used only by the armor-like cases.
        var equip = Util.ItemTypeToEquipPos(SelectProperty.SelectItemType);
        switch (SelectProperty.SelectItemType)
        {
            case ItemType.WEAPON:
                foreach (var item in s.Where(i => i.item.IsWeapon))
                {
                    items.Add(item);
                }
                break;

            case ItemType.ARMOR:
            case ItemType.SHIELD:
            case ItemType.HELMET:
            case ItemType.ACCESSORY:
            case ItemType.ARROW:
                foreach (var item in s.Where(i => i.item.IsArmor && i.item.equipType == equip))
                {
                    items.Add(item);
                }
                break;

            // ARMOR_ALL accepts weapons and body armor together.
            case ItemType.ARMOR_ALL:
                foreach (var item in s.Where(
                                            i =>
                                                i.item.IsWeapon ||
                                                (i.item.IsArmor && i.item.equipType == NItem.EquipPos.BODY)
                                       )
                         )
                {
                    items.Add(item);
                }
                break;
        }

        // When the slot cannot be emptied and nothing fits, the empty entry still goes in so the
        // list is never empty; Decide then refuses it because addEmpty is false.
        if (!addEmpty && items.Count == 0)
        {
            items.Add(emptyItem);
        }
    }

    public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
    {
        // The base actions with flags false and true, followed by sorting.
        return GetAvailableLayoutActions(false, true).Concat(
            new MenuItem.ActionType[]
            {
                MenuItem.ActionType.SORT
            }
        );
    }
}

}
