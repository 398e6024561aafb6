/*
 * Lists the party inventory, filtered by the layout's tag, so an item can be picked for
 * enhancement. The filtered list is held in this class's items field and is rebuilt by CreateItems
 * on every UpdateGameContent. When nothing passes the filter, one empty ItemStack is added as a
 * placeholder. Select mirrors the hovered entry into GameContent and refreshes the display only
 * when the underlying item changes. Decide rejects entries without useEnhance, applies instant
 * items at once through ProcessAfterSkillEffect, and otherwise opens the next select layout.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine {
    internal class LayoutStateItemEnhanceSelect : AbstractLayoutState {

        /// <summary>
        /// Inside this class, items names this filtered list rather than the base items member used
        /// by the dictionary states.
        /// </summary>
        List<ItemStack> items;
        List<ItemFilter.FilterTagProperty> filterTagProperties;

        internal LayoutStateItemEnhanceSelect(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
            items = new List<ItemStack>();
        }

        protected override void InitializeCallback() {
            SelectProperty.SelectItemType = ItemType.NORMAL;
            GameContent.ItemType = SelectProperty.SelectItemType;

            filterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override void Terminate() {
            SelectProperty.SelectItem = null;

            GameContent.ItemStack = SelectProperty.SelectItem;
            GameContent.FilterTagProperties = null;
        }

        public override bool Select() {
            if (!base.Select()) return false;

            int selectIndex = LayoutDrawer.GetSelectIndex();
            // An out-of-range index leaves the previously shown item in GameContent.
            if (selectIndex >= 0 && items.Count > selectIndex) {
                var prevItem = GameContent.ItemStack?.item; // 効果ステータスの表示の更新チェック用
                GameContent.ItemStack = items[selectIndex];

                // 変更があれば表示を更新する
                if (prevItem != GameContent.ItemStack?.item) {
                    UpdateGameContent();
                    ChangeRenderStatus();
                }
            }

            return true;
        }

        public override bool Decide() {
            int selectIndex = LayoutDrawer.GetSelectIndex();
            // When the index is at or below DisableAutoIndex, base.Decide is called here first; in
            // that case it is called again at the check further down once the item proves usable.
            if (MenuContainer.DisableAutoIndex >= selectIndex) {
                if (!base.Decide()) return false;
            }

            // An out-of-range index keeps whatever SelectItem held before.
            if (selectIndex >= 0 && items.Count > selectIndex) {
                SelectProperty.SelectItem = items[selectIndex];
            }

            var item = SelectProperty.SelectItem?.item;
            // The placeholder (null item) and items without useEnhance play the cancel sound and
            // leave the player on this list.
            if (item == null || !item.useEnhance) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                return true;
            }

            if (!base.Decide()) return false;

            //即時反映アイテムの場合はここで全体反映の処理を行う
            if (item != null && ActionEffecter.IsInstantItem(GameMain.catalog, item)) {
                //行動全体反映処理
                ProcessAfterSkillEffect();
                return true;
            }

            // Non-instant enhance items continue to the next layout, where the target is chosen.
            OpenSelectLayout();

            return true;
        }

        public override double GetSelectedVariableValue() {
            return GetVariableValueFromIndex(LayoutDrawer.GetSelectIndex());
        }

        public override double GetHoveringVariableValue() {
            return GetVariableValueFromIndex(LayoutDrawer.GetHoveringIndex());
        }

        /// <summary>
        /// Returns the position in party.Items, not in the filtered list. For example, if the
        /// filtered list is [B] and the inventory is [A, B], index 0 gives 1. The placeholder is
        /// not in the inventory, so it gives IndexOf's -1.
        /// </summary>
        private double GetVariableValueFromIndex(int index) {
            if (index >= 0 && items.Count > index) {
                return GameMain.data.party.Items.IndexOf(items[index]);
            }
            return -1;
        }

        public override bool Cancel() {
            if (!base.Cancel()) return false;

            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        public override void AutoSort(Common.Rom.MenuSettings.MenuItem.SortTypes sortType) {
            SortItem(sortType);
        }

        protected override void UpdateGameContentCallBack() {
            CreateItems();
            GameContent.FilterTagProperties = filterTagProperties;
        }

        protected override void UpdateGameContentEndCallBack() {
            GameContent.FilterTagProperties = null;
        }

        protected override void ConfigureContentPropertyCallBack() {
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++) {
                if (LayoutDrawer.ContainLayoutType(Common.Rom.MenuSettings.MenuItem.LayoutType.MenuContainer, i)) {
                    LayoutDrawer.ConfigureContentProperty(items.Count, i);
                }
            }

            LayoutDrawer.ConfigureContentProperty(GameMain.data.party.PlayerCount, true, SpecialTextRenderer.SpecialTexts.Party);
        }

        /// <summary>
        /// Outside preview, RenderStatus collects the indices of entries with no item or without
        /// useEnhance. For example, [potion(useEnhance), empty, sword(no useEnhance)] gives indices
        /// 1 and 2.
        /// </summary>
        protected override void ChangeRenderStatusCallBack() {
            if (layoutManager.LayoutDrawer.IsPreview) {
                base.ChangeRenderStatusCallBack();
                return;
            }

            RenderStatus.indices.Clear();
            int i = 0;
            foreach (var itemStack in items) {
                var item = itemStack.item;
                if (item == null) {
                    RenderStatus.indices.Add(i);
                    ++i;
                    continue;
                }
                if (!item.useEnhance) {
                    RenderStatus.indices.Add(i);
                }
                ++i;
            }
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        /// <summary>
        /// The cleared list is passed to FilterItems and its return value replaces the field.
        /// </summary>
        protected override void CreateItems() {
            items.Clear();
            items = ItemFilter.FilterItems(GameMain, GameMain.data.party.Items, filterTagProperties, items);

            // The placeholder keeps at least one row, so containers are never sized to zero.
            if (items.Count == 0) {
                items = new List<ItemStack>();
                items.Add(new ItemStack());
            }
        }

        public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(true, true);
        }
    }
}
