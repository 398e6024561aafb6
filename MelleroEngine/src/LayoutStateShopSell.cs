/*
 * Runs the sell screen of a shop. It lists the party's items through the layout's filter tags and
 * mirrors the highlighted stack into SelectProperty and GameContent. Items priced 0 are greyed
 * out, and the next layout opens when a sellable item is decided. CreateItems rebuilds the list on
 * each content update and container resize, so it follows the inventory as items are sold, and an
 * empty result becomes a single placeholder row. Filter tags reach GameContent only during a
 * content update and are cleared afterwards and on Terminate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    class LayoutStateShopSell : AbstractLayoutState
    {
        /// <summary>
        /// アイテム。
        /// 末尾にアイテム一つもないときのEMPTYの表示のためのアイテムを追加する。
        /// </summary>
        private List<ItemStack> items;
        /// <summary>
        /// Shared placeholder item for the empty list, created once on first need and then reused
        /// by every instance; Decide recognises it by reference.
        /// </summary>
        private static NItem emptyItem = null;

        /// <summary>
        /// フィルタリングタグリスト
        /// </summary>
        private List<ItemFilter.FilterTagProperty> filterTagProperties = null;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="layoutManager">制御しているレイアウトマネージャ</param>
        internal LayoutStateShopSell(LayoutManager layoutManager)
            : base(layoutManager)
        {
            this.layoutManager = layoutManager;

            items = new List<ItemStack>();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitializeCallback()
        {
            SelectProperty.SelectItemType = ItemType.SELL;
            GameContent.ItemType = SelectProperty.SelectItemType;

            // Tags are parsed from the layout node's FilteringTag text and kept for every later
            // CreateItems call.
            this.filterTagProperties = ItemFilter.CreateFilteringTagFromText(this.layoutManager.LayoutNode.FilteringTag);

            CreateItems();
            // CreateItems always leaves at least one entry, so with an empty inventory the
            // placeholder becomes the first selection.
            if (items.Count > 0)
            {
                SelectProperty.SelectShopItem = items[0].item;
            }
            GameContent.ShopItem = SelectProperty.SelectShopItem;
            GameContent.ItemStack = SelectProperty.SelectItem;
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override void Terminate()
        {
            // Clearing the shop item and filter tags keeps later layouts from seeing this screen's
            // selection or filter.
            SelectProperty.SelectShopItem = null;
            GameContent.ShopItem = SelectProperty.SelectShopItem;
            GameContent.FilterTagProperties = null;
        }

        /// <summary>
        /// 選択決定の処理、SelectPropertyプロパティへの決定された値の格納も行う
        /// </summary>
        /// <returns></returns>
        public override bool Select()
        {
            if (!base.Select())
                return false;
            
            int selectIndex = LayoutDrawer.GetSelectIndex();
            // Unlike the buy screen, an index outside the list clears both selections to null,
            // which Decide then refuses.
            if (selectIndex >= 0 && items.Count > selectIndex)
            {
                SelectProperty.SelectShopItem = items[selectIndex].item;
                SelectProperty.SelectItem = items[selectIndex];
            }
            else
            {
                SelectProperty.SelectShopItem = null;
                SelectProperty.SelectItem = null;
            }
            NItem selectItem = GameContent.ShopItem;
            GameContent.ShopItem = SelectProperty.SelectShopItem;
            GameContent.ItemStack = SelectProperty.SelectItem;
            if (selectItem != GameContent.ShopItem)
            {
                UpdateGameContent();
            }

            return true;
        }

        /// <summary>
        /// アクションの決定
        /// </summary>
        /// <returns></returns>
        public override bool Decide()
        {
            if (!base.Decide())
                return false;

            // Null, the placeholder and items priced 0 cannot be sold; the input is consumed with
            // the cancel sound.
            if (SelectProperty.SelectShopItem == null || SelectProperty.SelectShopItem == emptyItem
                || SelectProperty.SelectShopItem.price == 0)
            {
                Audio.PlaySound(
                    GameMain.se.cancel,
                    0f,
                    1f,
                    1f,
                    Audio.SoundType.Normal
                    );
                return true;
            }

            OpenSelectLayout();

            return true;
        }

        /// <summary>
        /// アクションのキャンセル
        /// </summary>
        /// <returns></returns>
        public override bool Cancel()
        {
            if (!base.Cancel())
                return false;
            BackToPrevious();
            Audio.PlaySound(
                        GameMain.se.cancel,
                        0f,
                        1f,
                        1f,
                        Audio.SoundType.Normal
                        );
            return true;
        }

        /// <summary>
        /// ソートの実行
        /// </summary>
        /// <param name="sortType">ソートタイプ</param>
        public override void AutoSort(MenuItem.SortTypes sortType)
        { 
            SortItem(sortType);
        }

        protected override void UpdateGameContentCallBack()
        {
            // The list is rebuilt from the party's items here so counts and removals after a sale
            // show up.
            CreateItems();
            int selectIndex = LayoutDrawer.GetSelectIndex();
            // An out-of-range index keeps the old selection here instead of clearing it as Select
            // does.
            if (selectIndex >= 0 && items.Count > selectIndex)
            {
                SelectProperty.SelectShopItem = items[selectIndex].item;
                SelectProperty.SelectItem = items[selectIndex];
            }
            NItem selectItem = GameContent.ShopItem;
            GameContent.ShopItem = SelectProperty.SelectShopItem;
            GameContent.ItemStack = SelectProperty.SelectItem;
            if (selectItem != GameContent.ShopItem)
            {
                // Nested refresh when the selection changed; if it reaches this callback again,
                // the shop item now matches, so the nesting stops after one level.
                UpdateGameContent();
            }
            // Tags are set after any nested refresh and cleared in UpdateGameContentEndCallBack,
            // so GameContent sees them only during an update.
            GameContent.FilterTagProperties = this.filterTagProperties;
        }

        protected override void UpdateGameContentEndCallBack()
        {
            GameContent.FilterTagProperties = null;
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // Rebuilt before sizing so the row count matches the current inventory; an empty
            // inventory gives one row for the placeholder.
            CreateItems();

            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++)
            {
                if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, i))
                {
                    LayoutDrawer.ConfigureContentProperty(items.Count, i);
                    break;
                }
            }
        }

        protected override void ChangeRenderStatusCallBack()
        {
            int i = 0;
            RenderStatus.indices.Clear();
            foreach (var item in items)
            {
                // Zero-price items stay listed but are passed as disabled indices, the same rule
                // Decide uses to refuse them.
                if (item.item.price == 0)
                {
                    RenderStatus.indices.Add(i);
                }
                i++;
            }

            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        protected override void CreateItems()
        {
            items.Clear();
            // The cleared list is passed in and the returned list replaces the field.
            items = ItemFilter.FilterItems(GameMain, GameMain.data.party.Items, this.filterTagProperties, items);
            if (items.Count == 0)
            {
                // A fresh list holds the single placeholder stack, so the count is never 0 after
                // this method.
                items = new List<ItemStack>();
                ItemStack itemStack = new ItemStack();
                if (emptyItem == null)
                {
                    emptyItem = new NItem();
                    emptyItem.guId = Guid.Empty;
                    emptyItem.name = Catalog.sInstance.getGameSettings(true).glossary.noItem;
                }
                itemStack.item = emptyItem;
                items.Add(itemStack);
            }
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            return base.GetAvailableLayoutActions(true, true)
                .Concat(new List<MenuItem.ActionType>
                    {
                        MenuItem.ActionType.ShopSell
                    }
                );
        }
    }
}
