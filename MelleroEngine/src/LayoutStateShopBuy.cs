/*
 * Runs the buy screen of a shop. It drops sold-out entries that are marked to hide and keeps the
 * selected shop entry mirrored into GameContent. It greys out entries the party can't buy and
 * opens the next layout when a buyable entry is decided. InitializeCallback and Select both copy
 * SelectProperty's selection into GameContent and point GameContent.ItemStack at one reused stack
 * holding the selected item. CanBuy is the single purchase rule, used both to refuse Decide and to
 * build the disabled-row list in ChangeRenderStatusCallBack. Filtering edits
 * SelectProperty.ShopItemProperties in place, so the row count and cursor follow that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Engine.AbstractRenderObject;

namespace Mellero.Engine
{
    class LayoutStateShopBuy : AbstractLayoutState
    {
        // アイテムの選択関連により一時的に使用するDummyのItemStackです
        private Common.GameData.Party.ItemStack dummyStack = new Common.GameData.Party.ItemStack();
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="layoutManager">制御しているレイアウトマネージャ</param>
        internal LayoutStateShopBuy(LayoutManager layoutManager)
            : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitializeCallback()
        {
            // Filtering runs first so the default selection below can't land on a hidden sold-out
            // entry.
            FilteringByStock();

            // With an empty list the previous SelectShopItemProperty is kept rather than cleared.
            if (SelectProperty.ShopItemProperties.Count > 0)
            {
                SelectProperty.SelectShopItemProperty = SelectProperty.ShopItemProperties[0];
            }
            GameContent.ShopItemProperties = SelectProperty.ShopItemProperties;
            GameContent.SelectShopItemProperty = SelectProperty.SelectShopItemProperty;
            GameContent.ShopItemPrice = SelectProperty.SelectShopItemPrice;

            // 下記はLint対策でSelectedItemMenu内でNullチェックを実施していますが
            // ここのDummyStackをいじるデザインにするなら、ここでもNullチェックしてあげてください。
            dummyStack.item = SelectProperty.SelectShopItem;
            GameContent.ItemStack = dummyStack;
            // Content is refreshed before the menu container is sized and before disabled rows are
            // marked, since both read the list and selection just published.
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        /// <summary>
        /// Removes in place each entry whose Stock is 0 and that has HideWhenZeroStock set, and
        /// returns true if any was removed. The loop walks backwards so RemoveAt never shifts an
        /// entry not yet visited. Example: [A stock 0 hidden, B stock 3, C stock 0 not hidden]
        /// leaves [B, C] and returns true.
        /// </summary>
        private bool FilteringByStock()
        {
            bool ret = false;
            var targets = SelectProperty.ShopItemProperties;
            for(var i = targets.Count - 1; i >= 0; i--)
            {
                var target = targets[i];
                if(target.Stock == 0 && target.HideWhenZeroStock)
                {
                    targets.RemoveAt(i);
                    ret = true;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// 選択処理
        /// </summary>
        /// <returns></returns>
        public override bool Select()
        {
            if (!base.Select())
                return false;

            var items = SelectProperty.ShopItemProperties;
            // An index outside the list leaves the previous selection in place.
            int selectIndex = LayoutDrawer.GetSelectIndex();
            if (selectIndex >= 0 && items.Count > selectIndex)
            {
                SelectProperty.SelectShopItemProperty = items[selectIndex];
            }
            // The shop item is captured before the assignments so the redraw below runs only when
            // the cursor moved to a different item.
            NItem selectItem = GameContent.ShopItem;
            GameContent.SelectShopItemProperty = SelectProperty.SelectShopItemProperty;
            GameContent.ShopItemPrice = SelectProperty.SelectShopItemPrice;

            // 下記はLint対策でSelectedItemMenu内でNullチェックを実施していますが
            // ここのDummyStackをいじるデザインにするなら、ここでもNullチェックしてあげてください。
            dummyStack.item = SelectProperty.SelectShopItem;
            GameContent.ItemStack = dummyStack;
            if (selectItem != GameContent.ShopItem)
            {
                UpdateGameContent();
                ChangeRenderStatus();
            }

            return true;
        }

        /// <summary>
        /// アクション決定
        /// </summary>
        /// <returns></returns>
        public override bool Decide()
        {
            if (!base.Decide())
                return false;

            // No selection: the cancel sound plays and true is still returned, so the input counts
            // as handled without opening anything.
            if (SelectProperty.SelectShopItem == null)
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

            // An entry that fails CanBuy (too expensive, out of stock or no room) is refused the
            // same way.
            if (!CanBuy(SelectProperty.SelectShopItemProperty))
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

        protected override void UpdateGameContentCallBack()
        {
            // DisplayConditionの参照項目が変わることが有り得るため、フィルタリングの再計算を実施する。
            if(FilteringByStock())
            {
                // 一覧の個数が変われば、カーソル位置も変わるので、再計算する
                ConfigureContentProperty();
            }
        }

        /// <summary>
        /// Sizes only the first MenuContainer render object to the filtered entry count and stops
        /// there; if none exists nothing is sized.
        /// </summary>
        protected override void ConfigureContentPropertyCallBack()
        {
            var items = SelectProperty.ShopItemProperties;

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
            // Indices are rebuilt from scratch on each call, so an entry that becomes buyable
            // after the party's money changes is enabled again.
            RenderStatus.indices.Clear();

            var items = SelectProperty.ShopItemProperties;
            for (int i = 0; i < items.Count; i++)
            {
                if (!CanBuy(items[i]))
                {
                    // Indices are positions in the filtered list, matching the rows sized in
                    // ConfigureContentPropertyCallBack.
                    RenderStatus.indices.Add(i);
                }
            }

            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);

            // 装備可能かどうか表示する
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++)
            {
                // In every RenderContainer, the parent of a ShopStatusNotEquipable text panel is
                // hidden and marked to skip visibility updates from its own parent, so a later
                // Show on that parent won't reveal it. The parent of a ShopStatusEquipable panel
                // has the mark cleared and is shown if hidden.
                if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.RenderContainer, i))
                {
                    var renderObject = LayoutDrawer.renderObjects[i];
                    foreach (var potentialRenderer in renderObject.ParseNodes())
                    {
                        var textPanel = potentialRenderer as TextPanel;
                        if (textPanel != null)
                        {
                            var specialType = textPanel.GetContentType();

                            if (specialType == SpecialTextRenderer.SpecialTexts.ShopStatusNotEquipable)
                            {
                                potentialRenderer.Parent.SkipUpdateVisibleFromParent = true;
                                potentialRenderer.Parent.Hide();
                            }
                            else if (specialType == SpecialTextRenderer.SpecialTexts.ShopStatusEquipable)
                            {
                                potentialRenderer.Parent.SkipUpdateVisibleFromParent = false;
                                if (!potentialRenderer.Parent.IsVisible)
                                {
                                    potentialRenderer.Parent.Show();
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 購入可能かどうか返す
        /// </summary>
        private bool CanBuy(GameContent.ShopItemProperty item)
        {
            // お金が足りない
            if (item.Price > this.GameMain.data.party.GetMoney())
            {
                // Price is compared with the party's current money; having exactly the price is
                // enough.
                return false;
            }

            // 在庫が0
            if (item.Stock == 0)
            {
                // Zero stock blocks buying even for entries that stay listed because
                // HideWhenZeroStock is off.
                return false;
            }

            // Items without UseEnhance stack: if the party already holds some, buying only needs
            // the count below maxNum and no free slot. For example, 98 held with maxNum 99 allows
            // it, while 99 held does not.
            if(!item.Item.UseEnhance)
            {
                // 新規作成でなければ
                var num = this.GameMain.data.party.GetItemNum(item.Item.guId, true, false);
                if (num > 0)
                {
                    return num < item.Item.maxNum;
                }
            }
            // Enhance items, and stackable items not yet held, need at least one empty inventory
            // slot.
            return this.GameMain.data.party.checkInventoryEmptyNum() > 0;
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Adds ShopBuy to the base action set so rows with that action are handled by this
            // state.
            return base.GetAvailableLayoutActions(true, true)
                .Concat(new List<MenuItem.ActionType>
                    {
                        MenuItem.ActionType.ShopBuy
                    }
                );
        }
    }
}
