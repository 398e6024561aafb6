/*
 * Runs a yes/no confirmation layout and reports the answer back to the layout manager. Decide
 * first checks the selected item's action type; if it is neither decide nor cancel, it falls back
 * to the cursor index (0 yes, 1 no). Cancel and any other index count as no. isDecided is reset on
 * each initialization and handed to the manager before returning to the previous layout.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;
using static Mellero.Engine.Graphics.Layout.LayoutParts;

namespace Mellero.Engine {
    internal class LayoutStateDecisionCancel :AbstractLayoutState {
        /// <summary>
        /// True only after a yes answer; it is the value ToPrevious passes to the layout manager.
        /// </summary>
        private bool isDecided = false;
        internal LayoutStateDecisionCancel(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            this.isDecided = false;
            this.UpdateGameContent();
            this.ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select()) {
                return false;
            }

            return true;        // キーボードはTrue返さないとだめ
        }

        public override bool Decide() {
            if (!base.Decide()) {
                return false;
            }

            // Menu items bound to the two DecisionCancel action types take precedence over their
            // position in the list.
            Common.Rom.MenuSettings.MenuItem.ActionType seledtActionType = this.LayoutDrawer.GetSelectAction();
            if (seledtActionType == Common.Rom.MenuSettings.MenuItem.ActionType.DecisionCancel_Decide) {
                // はいが押された
                Audio.PlaySound(GameMain.se.decide, 0, 1, 1);
                this.isDecided = true;
                this.ToPrevious();
                return true;
            }
            else if (seledtActionType == Common.Rom.MenuSettings.MenuItem.ActionType.DecisionCancel_Cancel) {
                // いいえが押された
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1);
                this.ToPrevious();
                return true;
            }
            // Index fallback for items without those action types; any index other than 0 or 1
            // leaves isDecided false and closes as a no, without a sound.
            int selectIndex = this.LayoutDrawer.GetSelectIndex();
            if (selectIndex == 0) {
                // はいが押された
                Audio.PlaySound(GameMain.se.decide, 0, 1, 1);
                this.isDecided = true;
                this.ToPrevious();
            } else if (selectIndex == 1) {
                // いいえが押された
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1);
                this.ToPrevious();
            } else {
                // メニュー項目が選択されていないので、キャンセル扱いにする
                this.ToPrevious();
            }
            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) {
                return false;
            }
            // Closes the layout before playing the sound, the reverse of the order used in Decide.
            this.ToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1);
            return true;
        }

        private void ToPrevious() {
            // Hands the answer to the manager before switching back, whether it came from Decide
            // or Cancel.
            this.layoutManager.SetDecisionCancelToPreviousLayout(this.isDecided);
            this.BackToPrevious();
        }

        protected override void UpdateGameContentCallBack() {
        }

        protected override void ConfigureContentPropertyCallBack() {
            this.LayoutDrawer.ConfigureContentProperty(-1);
        }

        public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            // Adds the two yes/no action types to the base set so menu items can be bound to them.
            var actions = this.GetAvailableLayoutActions(false, true);
            actions = actions.Concat(new List<Common.Rom.MenuSettings.MenuItem.ActionType> {
                Common.Rom.MenuSettings.MenuItem.ActionType.DecisionCancel_Decide,
                Common.Rom.MenuSettings.MenuItem.ActionType.DecisionCancel_Cancel
            });
            return actions;
        }

    }
}
