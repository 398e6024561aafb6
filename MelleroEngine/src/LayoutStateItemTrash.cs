/*
 * Lets the player choose an item to throw away, typically to make room for an incoming item. The
 * list is the filtered party inventory. When TrashNewItemGuid resolves to an NItem, a generated
 * ItemStack of that item with TrashNewItemNum is appended as the last row, and it is also exposed
 * as GameContent.TrashItemStack during updates. Select mirrors the hovered row into SelectProperty
 * and GameContent. Decide opens the next layout only for a sellable row. Cancel may leave
 * depending on TrashMode and the incoming item, and it records that in the static isCancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine {
    public class LayoutStateItemTrash : AbstractLayoutState {
        /// <summary>
        /// Of these modes, Cancel below tests only JUST_THROW_AWAY; the other values only make that
        /// test fail.
        /// </summary>
        public enum TrashMode {
            ADD_NEW_ITEM,
            JUST_THROW_AWAY,
            JUST_THROW_AWAY_NOT_CANCELLABLE,
        }

        List<ItemStack> items;
        List<ItemFilter.FilterTagProperty> filterTagProperties;
        NItem newItem;
        ItemStack trashItemStack;

        /// <summary>
        /// Static, so it can be read after this state closes; each Initialize resets it to false,
        /// and only a successful Cancel sets it to true.
        /// </summary>
        public static bool isCancelled;

        internal LayoutStateItemTrash(LayoutManager layoutManager) : base(layoutManager) {
            skipBattleReplace = true;

            items = new List<ItemStack>();
            filterTagProperties = new List<ItemFilter.FilterTagProperty>();
            trashItemStack = null;
        }

        protected override void InitializeCallback() {
            SelectProperty.SelectItemType = ItemType.NORMAL;
            GameContent.ItemType = SelectProperty.SelectItemType;

            filterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);
            // A null result, from an unknown guid or a non-NItem, means no extra row is appended.
            newItem = GameMain.catalog.getItemFromGuid(SelectProperty.TrashNewItemGuid, false) as NItem;

            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
            // The cursor goes to row 0 but the selection is then cleared, so nothing counts as
            // chosen until Select runs.
            LayoutDrawer.SetSelectIndex(0);

            SelectProperty.SelectItem = null;
            GameContent.ItemStack = SelectProperty.SelectItem;

            isCancelled = false;
        }

        public override bool Select() {
            if (!base.Select()) return false;

            int selectIndex = LayoutDrawer.GetSelectIndex();
            var prevItem = GameContent.ItemStack?.item; // 効果ステータスの表示の更新チェック用
            // Unlike the enhance list, an out-of-range index clears the selection instead of
            // keeping the old one.
            if (selectIndex >= 0 && items.Count > selectIndex) {
                SelectProperty.SelectItem = items[selectIndex];

                GameContent.ItemStack = items[selectIndex];
            } else {
                SelectProperty.SelectItem = null;
                GameContent.ItemStack = null;
            }

            // コストなどの更新は捨てるアイテム選択時にする
            if (prevItem != GameContent.ItemStack?.item) {
                UpdateGameContent();
                ChangeRenderStatus();
            }

            return true;
        }

        public override bool Decide() {
            if (!base.Decide()) return false;

            int selectIndex = LayoutDrawer.GetSelectIndex();
            if (selectIndex >= 0 && items.Count > selectIndex) {
                SelectProperty.SelectItem = items[selectIndex];
            } else {
                SelectProperty.SelectItem = null;
            }

            // Three rejections play the cancel sound and stay on the list: no row, the placeholder
            // row with a null item, and an item whose IsSellable is false.
            if (SelectProperty.SelectItem == null) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                return true;
            }

            if (SelectProperty.SelectItem.item == null) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                return true;
            }

            if (!SelectProperty.SelectItem.item.IsSellable) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                return true;
            }

            OpenSelectLayout();

            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) return false;

            // Only a triggered CANCEL key in the menu state can close the list. It closes when the
            // mode is JUST_THROW_AWAY or the incoming item is sellable. Otherwise only the sound
            // plays, e.g. ADD_NEW_ITEM with an unsellable new item forces a choice. A null newItem
            // counts as not sellable.
            if (Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.CANCEL, Input.GameState.MENU)) {
                if (SelectProperty.TrashMode == TrashMode.JUST_THROW_AWAY ||
                    (newItem?.IsSellable ?? false)) {

                    Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                    BackToPrevious();
                    isCancelled = true;
                    return true;
                } else {
                    Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                }
            }

            return true;
        }

        protected override void UpdateGameContentCallBack() {
            CreateItems();
            GameContent.FilterTagProperties = filterTagProperties;
            GameContent.TrashItemStack = trashItemStack;
        }

        protected override void UpdateGameContentEndCallBack() {
            GameContent.FilterTagProperties = null;
            GameContent.TrashItemStack = null;
        }

        protected override void ConfigureContentPropertyCallBack() {
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++) {
                if (LayoutDrawer.ContainLayoutType(Common.Rom.MenuSettings.MenuItem.LayoutType.MenuContainer, i)) {
                    LayoutDrawer.ConfigureContentProperty(items.Count, i);
                }
            }
        }

        /// <summary>
        /// Marks rows with no item or an unsellable item; the appended incoming row is marked too
        /// if it is unsellable.
        /// </summary>
        protected override void ChangeRenderStatusCallBack() {
            RenderStatus.indices.Clear();
            int i = 0;
            foreach (var itemStack in items) {
                var item = itemStack.item;
                if (item == null) {
                    RenderStatus.indices.Add(i);
                    ++i;
                    continue;
                }
                if (!item.IsSellable) {
                    RenderStatus.indices.Add(i);
                }
                ++i;
            }
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        /// <summary>
        /// trashItemStack is recreated on every rebuild, so each update exposes a new instance.
        /// </summary>
        protected override void CreateItems() {
            items.Clear();
            trashItemStack = null;

            items = ItemFilter.FilterItems(GameMain, GameMain.data.party.Items, filterTagProperties, items);

            // With an empty inventory the placeholder comes first, so the list becomes [empty,
            // incoming item].
            if (items.Count == 0) {
                items = new List<ItemStack>();
                items.Add(new ItemStack());
            }

            if (newItem != null) {
                trashItemStack = new ItemStack();
                trashItemStack.item = newItem;
                trashItemStack.num = SelectProperty.TrashNewItemNum;

                items.Add(trashItemStack);
            }
        }

        /// <summary>
        /// Adds the item-sort action to the base action set.
        /// </summary>
        public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(true, true)
                .Concat(new ActionType[] {
                ActionType.ItemTrashSceneSortItem,
                });
        }
    }
}
