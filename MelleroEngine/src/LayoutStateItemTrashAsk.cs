/*
 * Asks the player to confirm discarding SelectProperty.SelectItem. The answer comes from the
 * chosen layout action ItemTrashSceneYes or ItemTrashSceneNo. When the action matches neither, row
 * 0 is read as yes and row 1 as no. On yes, SetItemNum is called with 0 for the selected item and
 * with TrashNewItemNum for the incoming item. Afterwards it returns to the previous layout when a
 * LayoutStateMenu is open, or hides every layout when a LayoutStateItemTrash is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Mellero.Common.Rom.MenuSettings.MenuItem;


namespace Mellero.Engine {
    internal class LayoutStateItemTrashAsk : AbstractLayoutState {
        internal LayoutStateItemTrashAsk(LayoutManager layoutManager) : base(layoutManager) {
            skipBattleReplace = true;
        }

        protected override void InitializeCallback() {
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select()) return false;

            return true;
        }

        public override bool Decide() {
            if (!base.Decide()) return false;

            Common.Rom.MenuSettings.MenuItem.ActionType action = LayoutDrawer.GetSelectAction();
            
            if (action == ActionType.ItemTrashSceneYes) {

                Audio.PlaySound(GameMain.se.item, 0, 1, 1, Audio.SoundType.Normal);

                // The inventory is left unchanged when nothing is selected, the row is the
                // placeholder, the guid is empty, or the selected row is the incoming item itself.
                if (SelectProperty.SelectItem != null && SelectProperty.SelectItem.item != null && SelectProperty.SelectItem.item.guId != Guid.Empty && SelectProperty.SelectItem.item.guId != SelectProperty.TrashNewItemGuid) {
                    // Both calls pass absolute counts. For example, holding 3 of X with incoming Y
                    // at 2 gives calls of X 0 and Y 2.
                    GameMain.data.party.SetItemNum(SelectProperty.SelectItem.item.guId, 0, false);
                    GameMain.data.party.SetItemNum(SelectProperty.TrashNewItemGuid, SelectProperty.TrashNewItemNum, false);
                }

                // The menu check comes first, so it wins when both states exist; content is
                // refreshed before leaving so the menu shows the changed inventory.
                if (layoutManager.HasSameLayoutState(typeof(LayoutStateMenu), true, true)) {
                    UpdateGameContent();
                    ConfigureContentProperty();
                    ChangeRenderStatus();
                    BackToPrevious();
                } else if (layoutManager.HasSameLayoutState(typeof(LayoutStateItemTrash), true, true)) {
                    HideAllLayout();
                }

                return true;

            } else if (action == ActionType.ItemTrashSceneNo) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                BackToPrevious();

                return true;
            }

            // Row-based fallback for layouts whose selection carries neither action; row 0 repeats
            // the yes path exactly.
            int selectIndex = LayoutDrawer.GetSelectIndex();
            if (selectIndex == 0) {

                Audio.PlaySound(GameMain.se.item, 0, 1, 1, Audio.SoundType.Normal);

                if (SelectProperty.SelectItem != null && SelectProperty.SelectItem.item != null && SelectProperty.SelectItem.item.guId != Guid.Empty && SelectProperty.SelectItem.item.guId != SelectProperty.TrashNewItemGuid) {
                    GameMain.data.party.SetItemNum(SelectProperty.SelectItem.item.guId, 0, false);
                    GameMain.data.party.SetItemNum(SelectProperty.TrashNewItemGuid, SelectProperty.TrashNewItemNum, false);
                }

                if (layoutManager.HasSameLayoutState(typeof(LayoutStateMenu), true, true)) {
                    UpdateGameContent();
                    ConfigureContentProperty();
                    ChangeRenderStatus();
                    BackToPrevious();
                } else if (layoutManager.HasSameLayoutState(typeof(LayoutStateItemTrash), true, true)) {
                    HideAllLayout();
                }

                return true;
            } else if (selectIndex == 1) {
                // Rows other than 0 and 1 do nothing and keep the prompt open.
                BackToPrevious();
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            }

            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) return false;

            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            return true;
        }

        protected override void UpdateGameContentCallBack() {

        }

        /// <summary>
        /// -1 is passed here, the same value the title prompt uses.
        /// </summary>
        protected override void ConfigureContentPropertyCallBack() {
            LayoutDrawer.ConfigureContentProperty(-1);
        }

        /// <summary>
        /// The base set (false, true) is extended with the yes and no trash actions.
        /// </summary>
        public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(false, true)
                .Concat(new List<Common.Rom.MenuSettings.MenuItem.ActionType>()
                {
                    Common.Rom.MenuSettings.MenuItem.ActionType.ItemTrashSceneYes,
                    Common.Rom.MenuSettings.MenuItem.ActionType.ItemTrashSceneNo,
                });
        }
    }
}
