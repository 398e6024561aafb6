/*
 * Runs the menu step where the player picks one equipment slot of the hero in
 * SelectProperty.SelectHero. On entry and on every cursor move, the cursor index is read as a
 * position in the game settings' equip parameter list. The item type and category index from that
 * entry are written to both SelectProperty and GameContent. SetSelectedItem then copies whatever
 * the hero has equipped in that slot into GameContent.ItemStack as a preview. Decide refuses fixed
 * slots with a cancel sound, and otherwise clears the item selection and opens the next layout.
 * Render status marks every fixed slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using MenuItem = Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    class LayoutStateEquipmentSelectCategory : AbstractLayoutState
    {
        /// <summary>
        /// Equip parameter entries fetched once at construction; cursor row i is read as entry i,
        /// so the menu rows line up with this list's order.
        /// </summary>
        private List<EquipParamInfo> equipParamInfoList;

        internal LayoutStateEquipmentSelectCategory(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
            this.equipParamInfoList = Catalog.sInstance.getGameSettings().EquipParamInfoList;
        }

        protected override void InitializeCallback()
        {
            int index = LayoutDrawer.GetSelectIndex();
            // When the cursor is off the list (e.g. index -1, or 5 with 4 entries) the type and
            // category stay as they were and no preview is set, but the three refresh calls below
            // still run.
            if (index >= 0 && this.equipParamInfoList.Count > index)
            {
                // The slot's equip type is converted to an item type, which is what the later item
                // list stage filters by.
                SelectProperty.SelectItemType = equipParamInfoList[index].Type.EquipTypeToItemType();
                GameContent.ItemType = SelectProperty.SelectItemType;
                SelectProperty.SelectEquipmentCategoryIndex = index;
                GameContent.SelectEquipmentCategoryIndex = index;
                SetSelectedItem(index);
            }
            // Content properties are configured before the update, and render status is applied
            // last.
            ConfigureContentProperty();
            UpdateGameContent();
            ChangeRenderStatus();
        }

        public override void Terminate()
        {
            // Clears the slot preview in both stores, so no equipped item is left in GameContent
            // after this state ends.
            SelectProperty.SelectItem = null;
            GameContent.ItemStack = SelectProperty.SelectItem;
        }

        public override bool Select()
        {
            if (!base.Select()) return false;

            // Same index-to-entry mapping as InitializeCallback, repeated on each cursor move.
            int index = LayoutDrawer.GetSelectIndex();
            if (index >= 0 && equipParamInfoList.Count > index)
            {
                SelectProperty.SelectItemType = equipParamInfoList[index].Type.EquipTypeToItemType();
                GameContent.ItemType = SelectProperty.SelectItemType;
                SelectProperty.SelectEquipmentCategoryIndex = index;
                GameContent.SelectEquipmentCategoryIndex = index;
            }

            //装備カテゴリごとにアイテム中身が変わるので、
            //選択しているアイテムを記憶しておく
            var item = GameContent.ItemStack?.item;
            // The equipped item is compared before and after the preview is replaced, so moving
            // between two empty slots (both null) or two slots holding the same item skips the
            // redraw.
            SetSelectedItem(index);
            if(item != GameContent.ItemStack?.item) {
                UpdateGameContent();
                ChangeRenderStatus();
            }

            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide()) { return false; }

            // 装備変更不可な場所を選択していたら無効
            int index = LayoutDrawer.GetSelectIndex();
            // With no hero selected, the null-conditional yields null, the ?? turns it into false,
            // and Decide proceeds as if the slot were changeable.
            if (SelectProperty.SelectHero?.IsFixEquipments(index) ?? false)
            {
                // A fixed slot plays the cancel sound but still returns true: the input counts as
                // handled and this layout stays open.
                Audio.PlaySound(GameMain.se.cancel);
                return true;
            }

            // The decided slot is recorded in both stores so that the layout opened next can read
            // it.
            SelectProperty.SelectEquipmentCategoryIndex = index;
            GameContent.SelectEquipmentCategoryIndex = index;

            // The next layout starts with no item chosen.
            SelectProperty.SelectItem = null;
            GameContent.ItemStack = null;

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

        /// <summary>
        /// Empty because this state builds no list; the slot preview is set by SetSelectedItem
        /// instead.
        /// </summary>
        protected override void UpdateGameContentCallBack() { }

        protected override void ConfigureContentPropertyCallBack()
        {
            LayoutDrawer.ConfigureContentProperty();
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // The status is rebuilt from scratch each time, and indices collects the positions of
            // fixed slots.
            RenderStatus.disable = true;
            RenderStatus.indices.Clear();
            var hero = SelectProperty.SelectHero;
            if (hero != null)
            {
                var i = 0;
                // The loop only counts slot positions: for a hero whose slot 2 is fixed, indices
                // becomes [2].
                foreach (var _ in hero.equipments)
                {
                    if (hero.IsFixEquipments(i))
                    {
                        RenderStatus.indices.Add(i);
                    }
                    i++;
                }
            }
            // The container status is reset before the new one is applied, so marks from an
            // earlier hero do not remain.
            LayoutDrawer.ResetSubMenuContainerRenderStatus();
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        private void SetSelectedItem(int index)
        {
            if (SelectProperty.SelectHero == null) { return; }
            // An out-of-range index falls back to slot 0, so an index of -1 previews the first
            // slot's item.
            if (index < 0 || index >= SelectProperty.SelectHero.equipments.Length) { index = 0; }
            if (SelectProperty.SelectHero.equipments[index] == null)
            {
                GameContent.ItemStack = null;
                return;
            }
            // A filled slot is wrapped in a new ItemStack, and only its item field is set.
            GameContent.ItemStack = new Party.ItemStack();
            GameContent.ItemStack.item = SelectProperty.SelectHero.equipments[index];
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // The base action list, with EquipSlotSelect added.
            return GetAvailableLayoutActions(true).Concat(new MenuItem.ActionType[] { MenuItem.ActionType.EquipSlotSelect });
        }
    }
}
