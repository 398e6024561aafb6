/*
 * Sets up and handles the title menu. On initialisation it scans the save slots for any save date.
 * If one exists, the ENABLE_NEWGAME item is enabled and preselected; otherwise that item is
 * disabled, marked in the render status, and the cursor goes to NEWGAME. Deciding NEWGAME starts
 * the title scene's fade-out for a new game, and any other item opens the select layout.
 */
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine {

    /// <summary>
    /// メニュー状態のうちのタイトル状態の処理を行う
    /// </summary>
	internal class LayoutStateTitle : AbstractLayoutState {
        /// <summary>
        /// Set to true once any slot has a save date. ChangeRenderStatusCallBack reads it to decide
        /// whether ENABLE_NEWGAME items are marked.
        /// </summary>
        private bool hasSaveData;

        internal LayoutStateTitle(LayoutManager layoutManager)
            : base(layoutManager) {
            this.layoutManager = layoutManager;
            this.hasSaveData = false;
        }

        protected override void InitializeCallback() {
            this.LayoutDrawer.SetSelectIndex(0);
            // Slots are checked from 0 up to saveSlotNum - 1, and the scan stops at the first
            // non-empty date. For example, with 3 slots where only slot 2 is used, slots 0 and 1
            // are read first.
            for (int i = 0; i < GameMain.instance.catalog.getGameSettings(true).saveSlotNum; i++) {
                string saveDate = Util.getSaveDate(i);
                if (!string.IsNullOrEmpty(saveDate)) {
                    hasSaveData = true;
                    break;
                }
            }
            // SetSelectItem runs after SetSelectItemEnable and overrides the index 0 set above. If
            // the wanted action is absent, the cursor stays at 0.
            if (hasSaveData) {
                SetSelectItemEnable(Common.Rom.MenuSettings.MenuItem.ActionType.ENABLE_NEWGAME, true);
                SetSelectItem(Common.Rom.MenuSettings.MenuItem.ActionType.ENABLE_NEWGAME);
            } else {
                SetSelectItemEnable(Common.Rom.MenuSettings.MenuItem.ActionType.ENABLE_NEWGAME, false);
                SetSelectItem(Common.Rom.MenuSettings.MenuItem.ActionType.NEWGAME);
            }
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override bool Select() {
            if (!base.Select()) {
                return false;
            }
            return true;
        }

        public override bool Decide() {
            if (!base.Decide()) {
                return false;
            }

            LayoutDrawer.GetSelectMenuItem();
            // Only NEWGAME is handled directly. Every other decided item, including ENABLE_NEWGAME
            // and OPEN_SAVE_LIST, goes through OpenSelectLayout, and this class plays no sound for
            // it.
            if (LayoutDrawer.GetSelectAction() == Common.Rom.MenuSettings.MenuItem.ActionType.NEWGAME) {
                GameMain.instance.titleScene.SetState(TitleScene.State.FADEOUT_FOR_NEWGAME);
                Audio.PlaySound(GameMain.se.decide);
                return true;
            }

            OpenSelectLayout();
            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) {
                return false;
            }
            return true;
        }

        protected override void UpdateGameContentCallBack() { }

        protected override void ConfigureContentPropertyCallBack() {
            LayoutDrawer.ConfigureContentProperty();
        }

        protected override void ChangeRenderStatusCallBack() {
            base.RenderStatus.indices.Clear();
            // Every selectable index whose action is ENABLE_NEWGAME is marked while no save data
            // exists. When save data exists, the list stays empty.
            int selectableItemCount = LayoutDrawer.GetMaximumSelectIndex();
            for (int i = 0; i < selectableItemCount; ++i) {
                if (LayoutDrawer.GetAction(i) == Common.Rom.MenuSettings.MenuItem.ActionType.ENABLE_NEWGAME && !hasSaveData) {
                    base.RenderStatus.indices.Add(i);
                }
            }
            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(base.RenderStatus, false);
        }

        private void SetSelectItemEnable(Common.Rom.MenuSettings.MenuItem.ActionType selectItemKind, bool enable) {
            // The search does not stop at a match, so if several items share the action, the last
            // one is used. An index of -1 means no item has the action, and nothing changes.
            int index = -1;
            // get index of selectItemKind in selectable items
            {
                int selectableItemCount = LayoutDrawer.GetMaximumSelectIndex();
                for (int i = 0; i < selectableItemCount; ++i) {
                    if (LayoutDrawer.GetAction(i) == selectItemKind) {
                        index = i;
                    }
                }
            }

            if (index == -1) {
                return;
            }

            this.LayoutDrawer.EnableSubContainer(enable, index);
            // A new RenderStatus is built for this single change. Disabling marks only this index,
            // while enabling passes an empty list.
            AbstractRenderObject.RenderStatus renderStatus = new AbstractRenderObject.RenderStatus();
            if (!enable && !renderStatus.indices.Contains(index)) {
                renderStatus.indices.Add(index);
            }
            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(renderStatus, false);
        }

        private void SetSelectItem(Common.Rom.MenuSettings.MenuItem.ActionType selectItemKind) {
            // Uses the same last-match search as SetSelectItemEnable. For selectable actions
            // NEWGAME, ENABLE_NEWGAME and OPEN_SAVE_LIST, asking for ENABLE_NEWGAME selects index
            // 1.
            int index = -1;
            // get index of selectItemKind in selectable items
            {
                int selectableItemCount = LayoutDrawer.GetMaximumSelectIndex();
                for (int i = 0; i < selectableItemCount; ++i) {
                    if (LayoutDrawer.GetAction(i) == selectItemKind) {
                        index = i;
                    }
                }
            }

            if (index == -1) {
                return;
            }

            this.LayoutDrawer.SetSelectIndex(index);
        }

        /// <summary>
        /// Adds the title-specific actions, including DISABLE_NEWGAME, to the actions returned by
        /// the base method.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(true, false)
                .Concat(new System.Collections.Generic.List<Common.Rom.MenuSettings.MenuItem.ActionType>() {
                    Common.Rom.MenuSettings.MenuItem.ActionType.NEWGAME,
                    Common.Rom.MenuSettings.MenuItem.ActionType.ENABLE_NEWGAME,
                    Common.Rom.MenuSettings.MenuItem.ActionType.DISABLE_NEWGAME,
                    Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_SAVE_LIST
                });
        }
    }
}
