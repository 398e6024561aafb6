/*
 * Lets the player choose how many units of the selected shop item to buy, then completes the
 * purchase. Initialization sets the count to 1 (or 0 when no item is selected), computes a cap
 * from the stock limit, money, and either inventory space or the item limit, and clamps the count
 * to at least 0 and at most the cap. Left and right keys on the quantity item cycle the count
 * through 1 to the cap and push it into GameContent. Decide on a yes action calls ItemBuyImpl,
 * which takes the money, adds the items, lowers the stock, sets LayoutStateShopSelect.sTraded and
 * returns to the previous layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    /// <summary>
    /// 購入の個数選択
    /// </summary>
    class LayoutStateShopBuyQuantity : AbstractLayoutState
    {
        /// <summary>
        /// Upper bound for quantity, computed once in InitializeCallback. A value of 0 means
        /// nothing can be bought.
        /// </summary>
        private int maximumQuantity;
        private int quantity;               // 購入数

        internal LayoutStateShopBuyQuantity(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 反映タイミングの都合でInitializeを継承して処理を行うのは禁止
        /// </summary>
        protected override void InitializeCallback()
        {
            // Starts at 1 when an item is selected, so the prompt opens on a single unit. The
            // clamp below drops it to 0 when the cap is 0.
            this.quantity = (SelectProperty.SelectShopItemProperty == null || SelectProperty.SelectShopItem == null) ? 0 : 1;

            CalcMaximumQuantity();
            this.quantity = Math.Max(0, Math.Min(this.quantity, this.maximumQuantity));

            UpdateGameContent();
            ConfigureContentProperty();
        }

        private void CalcMaximumQuantity()
        {
            if (SelectProperty.SelectShopItemProperty == null
                || SelectProperty.SelectShopItem == null
                || this.GameMain.data?.party == null)
            {
                this.maximumQuantity = 0;
                return;
            }

            //初期値は在庫数上限
            this.maximumQuantity = SelectProperty.SelectShopItemProperty.MaxNum;

            //ショップの在庫の残高で購入数が決まる。
            if (SelectProperty.SelectShopItemPrice != 0)
            {
                // Integer division rounds down to the number of affordable units: 250 money at a
                // price of 100 gives 2. A price of 0 skips this step, so free items are capped
                // only by the other limits.
                this.maximumQuantity = Math.Min(this.GameMain.data.party.GetMoney() / SelectProperty.SelectShopItemPrice, this.maximumQuantity);
            }

            // UseEnhance items are limited by the number of free inventory slots. Other items are
            // limited by their own maxNum minus the count already held, so maxNum 99 with 95 held
            // leaves 4. A negative result is not clamped here; InitializeCallback clamps quantity
            // to at least 0.
            if (SelectProperty.SelectShopItem.UseEnhance)
            {
                //MaxNumのチェックは加工品足りないので
                this.maximumQuantity = Math.Min(this.GameMain.data.party.checkInventoryEmptyNum(), this.maximumQuantity);
            }
            else
            {
                //道具屋の場合は、所持アイテム以上は購入できない。
                this.maximumQuantity = Math.Min(SelectProperty.SelectShopItem.maxNum - this.GameMain.data.party.GetItemNum(SelectProperty.SelectShopItem.guId), this.maximumQuantity);
            }
        }

        /// <summary>
        /// カーソルキーが押されて選択項目が変わる時に呼び出される
        ///
        ///個数決定選択肢：DynamicText
        ///Actionはconstで設定するので注意。
        ///
        /// </summary>
        /// <returns>false： キャンセルする</returns>
        public override bool Select()
        {
            if (!base.Select())
            {
                return false;
            }

            int i = this.LayoutDrawer.GetSelectIndex();
            MenuSettings.MenuItem.ActionType action = this.LayoutDrawer.GetSelectAction();

            bool quantity = false;
            if (action == MenuSettings.MenuItem.ActionType.ShopSelectBuyingNumberAction
                || action == MenuSettings.MenuItem.ActionType.ShopSelectBuyingNumberYesAction)
            {
                quantity = true;
            }

            // In layouts that use the Constant action, index 0 is the quantity row, and Decide
            // treats index 1 as the confirm row.
            if (action == MenuSettings.MenuItem.ActionType.Constant && i == 0)
            {
                quantity = true;
            }

            // With a cap of 1 or less, the keys do nothing, since there is no other value to cycle
            // to.
            if (quantity && this.maximumQuantity > 1)
            {
                if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.RIGHT, Input.GameState.MENU))
                {
                    // Right wraps from the cap back to 1, so with a cap of 3 the count goes 1, 2,
                    // 3, 1. Left wraps the other way, from 1 to 3.
                    this.quantity++;
                    if (this.quantity > this.maximumQuantity)
                    {
                        this.quantity = 1;
                    }
                    Audio.PlaySound(this.GameMain.se.select, 0f, 1f, 1f);
                    GameContent.ShopQuantity = this.quantity;
                    // UpdateGameContent also rewrites ShopQuantity from the field, so the
                    // assignment above and the callback agree.
                    UpdateGameContent();
                    ChangeRenderStatus();
                }
                if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.LEFT, Input.GameState.MENU))
                {
                    this.quantity--;
                    if (this.quantity < 1)
                    {
                        this.quantity = this.maximumQuantity;
                    }
                    Audio.PlaySound(this.GameMain.se.select, 0f, 1f, 1f);
                    GameContent.ShopQuantity = this.quantity;
                    UpdateGameContent();
                    ChangeRenderStatus();
                }
            }
            return true;
        }

        /// <summary>
        /// 決定ボタンを押した際に呼び出される
        ///
        ///個数選択　→　はい：DynamicText
        /// </summary>
        /// <returns>false： 処理停止
        ///          true：  処理継続</returns>
        public override bool Decide()
        {
            if (!base.Decide())
            {
                return false;
            }

            int i = this.LayoutDrawer.GetSelectIndex();
            MenuSettings.MenuItem.ActionType action = this.LayoutDrawer.GetSelectAction();

            // InnStayYesAction is accepted here too, so a confirm item configured with the inn yes
            // action also completes the purchase.
            if (action == MenuSettings.MenuItem.ActionType.InnStayYesAction
                || action == MenuSettings.MenuItem.ActionType.ShopSelectBuyingNumberYesAction)
            {
                ItemBuyImpl();
            }

            if (action == MenuSettings.MenuItem.ActionType.Constant && i == 1)
            {
                ItemBuyImpl();
            }
            return true;
        }

        private void ItemBuyImpl()
        {
            // Guards against a count of 0, which happens when the cap was 0 or no item was
            // selected.
            if (SelectProperty.SelectShopItem == null || this.quantity <= 0)
            {
                return;
            }
            Audio.PlaySound(this.GameMain.se.buy, 0f, 1f, 1f);

            // When the price is non-zero, the cap computed at initialization keeps this total
            // within the party's money.
            this.GameMain.data.party.SubtractMoney(SelectProperty.SelectShopItemPrice * this.quantity);

            this.GameMain.data.party.AddItem(SelectProperty.SelectShopItem.guId, this.quantity);

            // Only a positive stock is reduced; a stock of 0 or below is left unchanged.
            if (SelectProperty.SelectShopItemProperty.Stock > 0)
            {
                SelectProperty.SelectShopItemProperty.Stock -= this.quantity;
            }

            // 情報量が少ない。
            if (!string.IsNullOrEmpty(this.GameMain.catalog.getGameSettings().glossary.tradeComplete))
            {
                this.GameMain.mapScene.ShowToast(string.Format(this.GameMain.catalog.getGameSettings().glossary.tradeComplete, SelectProperty.SelectShopItem.name));
            }

            UpdateGameContent();
            ChangeRenderStatus();

            // Sets a static flag on LayoutStateShopSelect that the shop selection layout can read
            // after this one closes.
            LayoutStateShopSelect.sTraded = true;
            BackToPrevious(); //SellCheck → Buy or Cancel →　(Buy：Yes)SelectQuantity →　(No) Select Qunatityの選択に戻る。
        }

        /// <summary>
        /// キャンセルボタンを押した際に呼び出される
        /// 前の画面に戻る際は処理を呼び出しておく。
        /// </summary>
        /// <returns>false： 処理停止
        ///          true：  処理継続</returns>
        public override bool Cancel()
        {
            if (!base.Cancel())
            {
                return false;
            }

            BackToPrevious();
            Audio.PlaySound(this.GameMain.se.cancel, 0f, 1f, 1f);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            GameContent.ShopItemProperties = SelectProperty.ShopItemProperties;
            GameContent.SelectShopItemProperty = SelectProperty.SelectShopItemProperty;
            GameContent.ShopItemPrice = SelectProperty.SelectShopItemPrice;
            GameContent.ShopQuantity = this.quantity;
        }

        protected override void ConfigureContentPropertyCallBack()
        {
        }

        public override IEnumerable<MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
        {
            //取引説明
            IEnumerable<MenuSettings.MenuItem.ActionType> actions = GetAvailableLayoutActions(false, true);

            return actions.Concat(new List<MenuSettings.MenuItem.ActionType>()
                    {
                        MenuSettings.MenuItem.ActionType.ShopSelectBuyingNumberAction,
                        MenuSettings.MenuItem.ActionType.ShopCheckBuyingNoAction,
                        MenuSettings.MenuItem.ActionType.ShopSelectBuyingNumberYesAction,
                        MenuSettings.MenuItem.ActionType.InnStayYesAction,
                    });
        }
    }
}
