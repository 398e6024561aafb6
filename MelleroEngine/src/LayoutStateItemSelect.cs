/*
 * Runs the field item-use menu. It lists the party's item stacks through
 * items.CreateItemStackListImpl, filtered by the layout node's filtering tag, and marks the
 * entries that cannot be used in the field. On Decide, an unusable or missing entry gets a cancel
 * sound. A usable item is either used at once on the menu player, or a target selection layout is
 * opened for it. GameContent.FilterTagProperties holds the filter only while content is being
 * updated; the update-end callback and Terminate clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using ItemType = Mellero.Common.Rom.ItemType;
using MenuItem = Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    class LayoutStateItemSelect : AbstractLayoutState
    {
        internal LayoutStateItemSelect(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            // The item type is forced to Expendable on every entry, whatever an earlier state
            // left.
            SelectProperty.SelectItemType = ItemType.Expendable;
            GameContent.ItemType = SelectProperty.SelectItemType;
            // The filter is parsed before the first update, so the stack list is built with it.
            items.ItemFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);

            // update
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override void Terminate()
        {
            SelectProperty.SelectItem = null;
            GameContent.ItemStack = SelectProperty.SelectItem;
            // Terminate also clears the filter tags, along with the selection.
            GameContent.FilterTagProperties = null;
        }

        public override bool Select()
        {
            if (!base.Select()) return false;

            SetSelectPropertyForItem();

            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide()) { return false; }

            //選択しているアイテムを記憶しておく
            int index = LayoutDrawer.GetSelectIndex();
            // An off-list cursor leaves SelectItem null, which the check below treats as a cancel.
            if (index >= 0 && items.FilteredItemStacks.Count > index)
            {
                SelectProperty.SelectItem = items.FilteredItemStacks[index];
            }
            else
            {
                SelectProperty.SelectItem = null;
            }

            //使用不可なアイテムは決定ボタンを押してもキャンセル扱い
            if (SelectProperty.SelectItem == null)
            {
                Audio.PlaySound(GameMain.se.cancel);
                return true;
            }
            else
            {
                var nitem = SelectProperty.SelectItem.item;
                if (nitem != null)
                {
                    // The field-use check matches the render check below, which gives the skill
                    // form priority when both exist.
                    if (!(nitem.IsExpandable && nitem.expendable.availableInField && !nitem.IsExpandableWithSkill
                        || nitem.IsExpandableWithSkill && nitem.expendableWithSkill.availableInField))
                    {
                        // An item with a usable plain form and an unusable skill form is rejected
                        // here: the first clause fails because a skill form exists, and the second
                        // fails because the skill form is not usable in the field.
                        Audio.PlaySound(GameMain.se.cancel);
                        return true;
                    }
                }
                else
                {
                    // A stack holding no item is refused in the same way.
                    Audio.PlaySound(GameMain.se.cancel);
                    return true;
                }
            }

            //ActionTypeと飛び先が一致したらレイアウトに移行せずに即終了
            var guid = LayoutDrawer.GetSelectOpenLayoutGuid();
            var action = LayoutDrawer.GetSelectAction();
            // The item is used immediately when the catalog marks it as instant, or when the row's
            // action is UseItemStandAlone and the row has no target layout (Guid.Empty). The
            // target is the player shown in the menu.
            if (ActionEffecter.IsInstantItem(GameMain.catalog, SelectProperty.SelectItem.item)
                || (action == MenuItem.ActionType.UseItemStandAlone && guid == Guid.Empty))
            {
                if (!ActionEffecter.UseItem(GameMain, GameMain.data.party.GetPlayerInMenu(), SelectProperty.SelectItem))
                {
                    // A failed use plays the cancel sound and stays on this list.
                    Audio.PlaySound(GameMain.se.cancel);
                    return true;
                }

                // アイテム使用後、スキルエフェクトの消化が必要な場合は即時消化を行う
                if (ProcessAfterSkillEffect())
                {
                    // When ProcessAfterSkillEffect reports true, it returns without refreshing.
                    // Otherwise the list is rebuilt so that counts and marked rows reflect the
                    // item that was used.
                    return true;
                }
                else
                {
                    UpdateGameContent();
                    ConfigureContentProperty();
                    ChangeRenderStatus();

                    return true;
                }
            }

            //対象選択に移行
            OpenSelectLayout();

            return true;
        }

        public override bool Cancel()
        {
            if (!base.Cancel()) return false;

            BackToPrevious();

            Audio.PlaySound(GameMain.se.cancel);

            return true;
        }

        public override void AutoSort(MenuItem.SortTypes sortType)
        {
            SortItem(sortType);
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();
            // The filter is exposed on GameContent only during the update, and
            // UpdateGameContentEndCallBack clears it again.
            GameContent.FilterTagProperties = items.ItemFilterTagProperties;
        }

        protected override void UpdateGameContentEndCallBack()
        {
            GameContent.FilterTagProperties = null;
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // UI上の表記用
            for (int index = 0; index < LayoutDrawer.RenderObjectsCount; index++)
            {
                if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, index))
                {
                    // Each MenuContainer gets the filtered stack count as its row count.
                    LayoutDrawer.ConfigureContentProperty(items.FilteredItemStacks.Count, index);
                }
            }

            // SelectPartyとする
            LayoutDrawer.ConfigureContentProperty(GameMain.data.party.PlayerCount, true, SpecialTextRenderer.SpecialTexts.Party);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            //プレビューの時はマルチカーソル描画させたくない
            if (layoutManager.LayoutDrawer.IsPreview) { base.ChangeRenderStatusCallBack(); return; }

            RenderStatus.indices.Clear();
            var i = 0;

            // i advances for every stack, so the indices match row positions. A stack with no item
            // is always marked.
            foreach (var item in items.FilteredItemStacks)
            {
                var nitem = item.item;
                if (nitem == null)
                {
                    RenderStatus.indices.Add(i);
                    i++;
                }
                else
                {
                    if (!(nitem.IsExpandable && nitem.expendable.availableInField && !nitem.IsExpandableWithSkill || nitem.IsExpandableWithSkill && nitem.expendableWithSkill.availableInField))
                    {
                        RenderStatus.indices.Add(i);
                    }
                    i++;
                }
            }

            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        protected override void CreateItems()
        {
            items.CreateItemStackListImpl();
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Both base flags are on, and UseItemStandAlone and StackMax are added.
            return GetAvailableLayoutActions(true, true).Concat(new List<MenuItem.ActionType>() { MenuItem.ActionType.UseItemStandAlone, MenuItem.ActionType.StackMax });
        }
    }
}
