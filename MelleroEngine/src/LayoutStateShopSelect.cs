/*
 * Drives the shop's top menu, where the player picks buying, selling or leaving. Decide leaves
 * with the cancel sound on a ShopExit row, otherwise tries OpenSelectLayout and falls back to
 * leaving when no layout opens. Cancel also leaves. The static sTraded flag is set by the
 * sell-quantity state after a sale.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    class LayoutStateShopSelect : AbstractLayoutState
    {
        /// <summary>
        /// Static, so it is shared by every instance; LayoutStateShopSellQuantity sets it to true
        /// after each completed sale.
        /// </summary>
        internal static bool sTraded;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="layoutManager">制御しているレイアウトマネージャ</param>
        internal LayoutStateShopSelect(LayoutManager layoutManager)
            : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void InitializeCallback()
        {
            // Unlike the buy and sell lists there is no render-status pass here, so no rows are
            // greyed out.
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


            MenuItem select = LayoutDrawer.GetSelectMenuItem();
            // The null check covers a cursor that is not on any menu item; the ShopExit row closes
            // the shop with the cancel sound.
            if (select != null && select.actionTypes == MenuItem.ActionType.ShopExit)
            {
                Audio.PlaySound(
                        GameMain.se.cancel,
                        0f,
                        1f,
                        1f,
                        Audio.SoundType.Normal
                        );
                BackToPrevious();
                return true;
            }

            // OpenSelectLayout reports whether a next layout was opened; when it wasn't, the row
            // is handled like an exit.
            if (OpenSelectLayout())
                return true;
            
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
        }

        protected override void ConfigureContentPropertyCallBack()
        {
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Adds ShopBack, ShopSelect and ShopExit to the base action set.
            return base.GetAvailableLayoutActions(true, true)
                .Concat(new List<MenuItem.ActionType>
                    {
                        MenuItem.ActionType.ShopBack,
                        MenuItem.ActionType.ShopSelect,
                        MenuItem.ActionType.ShopExit
                    }
                );
        }
    }
}
