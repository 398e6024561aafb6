/*
 * Lets the player choose how many of the selected item to sell, then completes the sale. Quantity
 * starts at 1 and is bounded by how many the party holds; left and right on a payment row step it
 * with wrap-around. A decide on a payment row pays half the unit price per item and removes the
 * items. It also shows a toast if configured, sets LayoutStateShopSelect.sTraded and returns to
 * the previous layout. UpdateGameContentCallBack keeps GameContent's shop item, unit sell price
 * and quantity in step with these fields.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    class LayoutStateShopSellQuantity : AbstractLayoutState
    {
        /// <summary>
        /// Number of the selected item the party holds, read once in InitializeCallback; 0 when
        /// nothing is selected.
        /// </summary>
        private int maximumQuantity = 0;
        /// <summary>
        /// Count to sell, kept between 1 and maximumQuantity while an item is selected.
        /// </summary>
        private int quantity = 0;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="layoutManager">制御しているレイアウトマネージャ</param>
        internal LayoutStateShopSellQuantity(LayoutManager layoutManager)
            : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitializeCallback()
        {
            if (SelectProperty.SelectShopItem == null)
            {
                this.quantity = 0;
                this.maximumQuantity = 0;
                // The price is zeroed here because UpdateGameContentCallBack only sets it when an
                // item exists.
                GameContent.ShopItemPrice = 0;
            }
            else
            {
                this.quantity = 1;
                // The held count is read with both flags false, unlike the buy check, which passes
                // true for the first.
                this.maximumQuantity = this.GameMain.data.party.GetItemNum(SelectProperty.SelectShopItem.guId, false, false);
            }
            UpdateGameContent();
            ConfigureContentProperty();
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
            MenuItem.ActionType selectAction = LayoutDrawer.GetSelectAction();

            bool payment = false;
            // Quantity can be changed while the cursor is on a quantity or yes/no payment row, or
            // on the first QuickSelect row.
            if (selectAction == MenuItem.ActionType.ShopSelectQuantity
                || selectAction == MenuItem.ActionType.ShopPaymentSelectYesNo)
            {
                payment = true;
            }
            

            if (selectAction == MenuItem.ActionType.QuickSelect
                && selectIndex == 0)
            {
                payment = true;
            }
            
            // With exactly one item held there is nothing to change, so left and right are
            // ignored.
            if (payment && maximumQuantity != 1)
            {
                if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.RIGHT, Input.GameState.MENU))
                {
                    // Right steps up and wraps to 1 past the maximum, e.g. with 5 held, 5 becomes
                    // 1.
                    quantity++;
                    if (quantity > maximumQuantity)
                    {
                        quantity = 1;
                    }
                    Audio.PlaySound(
                        GameMain.se.select,
                        0f,
                        1f,
                        1f,
                        Audio.SoundType.Normal
                        );
                    GameContent.ShopQuantity = quantity;
                    UpdateGameContent();
                    ChangeRenderStatus();
                }
                if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.LEFT, Input.GameState.MENU))
                {
                    // Left steps down and wraps to the maximum below 1, e.g. with 5 held, 1
                    // becomes 5.
                    quantity--;
                    if (quantity < 1)
                    {
                        quantity = maximumQuantity;
                    }
                    Audio.PlaySound(
                        GameMain.se.select,
                        0f,
                        1f,
                        1f,
                        Audio.SoundType.Normal
                        );
                    GameContent.ShopQuantity = quantity;
                    UpdateGameContent();
                    ChangeRenderStatus();
                }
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

            // Nothing selected: the decide is consumed without selling.
            if (SelectProperty.SelectShopItem == null)
                return true;

            int selectIndex = LayoutDrawer.GetSelectIndex();
            MenuItem.ActionType selectAction = LayoutDrawer.GetSelectAction();

            if (selectAction == MenuItem.ActionType.ShopPaymentAndReturn
                || selectAction == MenuItem.ActionType.ShopPaymentSelectYesNo)
            {
                Audio.PlaySound(
                    GameMain.se.buy,
                    0f,
                    1f,
                    1f,
                    Audio.SoundType.Normal
                    );
                // Integer division happens before the multiply, so a price of 15 selling 3 pays 15
                // / 2 = 7 per item, 21 in total.
                GameMain.data.party.AddMoney(SelectProperty.SelectShopItem.price / 2 * quantity);
                // A negative count removes that many of the item from the party.
                GameMain.data.party.AddItem(SelectProperty.SelectShopItem.guId, -quantity, false, false);
                // The toast shows only when the sellComplete text is set, with the item name
                // passed as its first format argument.
                if (!string.IsNullOrEmpty(GameMain.catalog.getGameSettings(true).glossary.sellComplete))
                {
                    GameMain.mapScene.ShowToast(string.Format(GameMain.catalog.getGameSettings(true).glossary.sellComplete, SelectProperty.SelectShopItem.name));
                }
                // Container, content and render state are refreshed with the new money and
                // inventory before BackToPrevious.
                ConfigureContentProperty();
                UpdateGameContent();
                ChangeRenderStatus();
                LayoutStateShopSelect.sTraded = true;
                BackToPrevious();
                return true;
            }

            // The second QuickSelect row completes the same sale; the first row is the quantity
            // row handled in Select.
            if (selectAction == MenuItem.ActionType.QuickSelect
                && selectIndex == 1)
            {
                Audio.PlaySound(
                    GameMain.se.buy,
                    0f,
                    1f,
                    1f,
                    Audio.SoundType.Normal
                    );
                GameMain.data.party.AddMoney(SelectProperty.SelectShopItem.price / 2 * quantity);
                GameMain.data.party.AddItem(SelectProperty.SelectShopItem.guId, -quantity, false, false);
                if (!string.IsNullOrEmpty(GameMain.catalog.getGameSettings(true).glossary.sellComplete))
                {
                    GameMain.mapScene.ShowToast(string.Format(GameMain.catalog.getGameSettings(true).glossary.sellComplete, SelectProperty.SelectShopItem.name));
                }
                ConfigureContentProperty();
                UpdateGameContent();
                ChangeRenderStatus();
                LayoutStateShopSelect.sTraded = true;
                BackToPrevious();
            }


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
            GameContent.ShopItem = SelectProperty.SelectShopItem;
            if (SelectProperty.SelectShopItem != null)
            {
                // Unit sell price is half the item price with integer division, e.g. 15 gives 7.
                GameContent.ShopItemPrice = SelectProperty.SelectShopItem.price / 2;
            }
            GameContent.ShopQuantity = quantity;
        }

        protected override void ConfigureContentPropertyCallBack()
        {

        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Base actions are requested with false for the first flag, unlike the other shop
            // states, and the three quantity and payment actions are added.
            return base.GetAvailableLayoutActions(false, true)
                .Concat(new List<MenuItem.ActionType>
                    {
                        MenuItem.ActionType.ShopSelectQuantity,
                        MenuItem.ActionType.ShopPaymentSelectYesNo,
                        MenuItem.ActionType.ShopPaymentAndReturn
                    }
                );
        }
    }
}
