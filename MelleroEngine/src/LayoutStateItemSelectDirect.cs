/*
 * Runs the field item-use menu with its own stack list and filter, rather than the shared list
 * helper. CreateItems filters the party's items through ItemFilter.FilterItems. An empty result is
 * replaced by a single default stack, so the menu always has at least one row. Select mirrors the
 * stack under the cursor into GameContent.ItemStack and refreshes when it changes. Decide follows
 * the same rules as the regular item select: refuse unusable entries, use instant or stand-alone
 * items at once, and otherwise open target selection.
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
    class LayoutStateItemSelectDirect : AbstractLayoutState
    {
        /// <summary>
        /// Within this class this list hides the inherited items member, so every use of items here
        /// refers to this list.
        /// </summary>
        List<Party.ItemStack> items;
        /// <summary>
        /// Parsed once on entry; passed to FilterItems and exposed on GameContent during updates.
        /// </summary>
        private List<ItemFilter.FilterTagProperty> filterTagProperties;

        internal LayoutStateItemSelectDirect(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
            // Starts as an empty list, so CreateItems can clear it before the first filtering.
            items = new List<Party.ItemStack>();
        }

        protected override void InitializeCallback()
        {
            // The item type is forced to Expendable on every entry.
            SelectProperty.SelectItemType = ItemType.Expendable;
            GameContent.ItemType = SelectProperty.SelectItemType;
            // The filter is parsed before the first update so that CreateItems can use it.
            filterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);

            // update
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override void Terminate()
        {
            SelectProperty.SelectItem = null;
            GameContent.ItemStack = SelectProperty.SelectItem;
            // Leaving this state clears the preview stack and the filter tags.
            GameContent.FilterTagProperties = null;
        }

        public override bool Select()
        {
            if (!base.Select()) return false;

            //選択しているアイテムを記憶しておく
            int index = LayoutDrawer.GetSelectIndex();
            NItem item = GameContent.ItemStack?.item;
            // An off-list cursor clears the preview stack.
            if (index >= 0 && items.Count > index)
            {
                GameContent.ItemStack = items[index];
            }
            else
            {
                GameContent.ItemStack = null;
            }
            // The items are compared before and after; moving between two stacks of the same item,
            // or between two empty rows, skips the refresh.
            if (item != GameContent.ItemStack?.item)
            {
                UpdateGameContent();
                ChangeRenderStatus();
            }

            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide()) { return false; }

            //選択しているアイテムを記憶しておく
            int index = LayoutDrawer.GetSelectIndex();
            // Same row lookup as Select, but the result is written to SelectProperty.SelectItem.
            if (index >= 0 && items.Count > index)
            {
                SelectProperty.SelectItem = items[index];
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
                        // An item whose skill form exists but is not usable in the field is
                        // refused, even if its plain form is usable.
                        Audio.PlaySound(GameMain.se.cancel);
                        return true;
                    }
                }
                else
                {
                    // A stack with no item is refused in the same way.
                    Audio.PlaySound(GameMain.se.cancel);
                    return true;
                }
            }

            //ActionTypeと飛び先が一致したらレイアウトに移行せずに即終了
            var guid = LayoutDrawer.GetSelectOpenLayoutGuid();
            var action = LayoutDrawer.GetSelectAction();
            // Instant items, and UseItemStandAlone rows with no target layout, are used
            // immediately on the menu player instead of opening a layout.
            if (ActionEffecter.IsInstantItem(GameMain.catalog, SelectProperty.SelectItem.item)
                || (action == MenuItem.ActionType.UseItemStandAlone && guid == Guid.Empty))
            {
                if (!ActionEffecter.UseItem(GameMain, GameMain.data.party.GetPlayerInMenu(), SelectProperty.SelectItem)) {
                    // A failed use plays the cancel sound and stays on this list.
                    Audio.PlaySound(GameMain.se.cancel);
                    return true;
                }
                // アイテム使用後、スキルエフェクトの消化が必要な場合は即時消化を行う
                if (ProcessAfterSkillEffect())
                {
                    return true;
                } else
                {
                    // The list is rebuilt after use, so consumed stacks and the marked rows are
                    // updated.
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
            // Sorting is handed to the base SortItem.
            SortItem(sortType);
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();
            // The filter is exposed on GameContent only during the update, and the end callback
            // clears it.
            GameContent.FilterTagProperties = filterTagProperties;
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
                    // Each MenuContainer gets this list's count as its row count, and the
                    // placeholder row counts as 1.
                    LayoutDrawer.ConfigureContentProperty(items.Count, index);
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

            // i advances for every stack, so the indices match rows. A stack with no item is
            // always marked.
            foreach (var item in items)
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
            items.Clear();
            // The cleared list is passed to FilterItems, and the list it returns replaces the
            // field.
            items = ItemFilter.FilterItems(GameMain, GameMain.data.party.Items, filterTagProperties, items);

            if (items.Count == 0) {
                // A single default-constructed stack is added, so the list never has zero rows.
                items = new List<Party.ItemStack>();
                items.Add(new Party.ItemStack());
            }
        }


        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Both base flags are on, and UseItemStandAlone and StackMax are added.
            return GetAvailableLayoutActions(true, true).Concat(new List<MenuItem.ActionType>() { MenuItem.ActionType.UseItemStandAlone, MenuItem.ActionType.StackMax });
        }
    }
}
