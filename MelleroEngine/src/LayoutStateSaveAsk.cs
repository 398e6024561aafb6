/*
 * Handles the confirmation prompt for overwriting a save slot. The slot is not chosen here: it is
 * read from SelectProperty.SelectSaveIndex. Each input handler first defers to the base class and
 * stops if the base returns false. Saving writes the slot and shows a toast. It then drops that
 * slot's cached game data and rebuilds GameContent.SaveData from the freshly read date and data
 * before the layout is reconfigured.
 */
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine {

    /// <summary>
    /// メニュー状態のうちのセーブ状態の処理を行う
    /// </summary>
    internal class LayoutStateSaveAsk : AbstractLayoutState {

        internal LayoutStateSaveAsk(LayoutManager layoutManager)
            : base(layoutManager) {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            UpdateGameContent();
            ConfigureContentProperty();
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

            // The selected action is captured before BackToPrevious closes the prompt. Every
            // Decide that passes the base check closes the prompt, whatever was chosen.
            Common.Rom.MenuSettings.MenuItem.ActionType actionType = LayoutDrawer.GetSelectAction();
            BackToPrevious();
            if (actionType == Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_CONFIRM_SAVE_YES) {
                Audio.PlaySound(GameMain.se.save);
                this.Save(SelectProperty.SelectSaveIndex);
                GameDataManager.Load(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
                this.ConfigureContentProperty();
            } else if (actionType == Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_CONFIRM_SAVE_NO) {
                Audio.PlaySound(GameMain.se.cancel);
            } else {

                // Items that carry neither the YES nor the NO action fall back to their position:
                // index 0 saves and index 1 cancels. Any other index just closes the prompt with
                // no sound.
                int index = LayoutDrawer.GetSelectIndex();
                if (index == 0) {
                    Audio.PlaySound(GameMain.se.save);
                    this.Save(SelectProperty.SelectSaveIndex);
                    GameDataManager.Load(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
                    this.ConfigureContentProperty();
                }
                if (index == 1) {
                    Audio.PlaySound(GameMain.se.cancel);
                }
            }
            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) {
                return false;
            }

            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel);
            return true;
        }

        protected override void UpdateGameContentCallBack() { }

        protected override void ConfigureContentPropertyCallBack() {
            LayoutDrawer.ConfigureContentProperty();
        }

        /// <summary>
        /// saveIndex is used for DoSave and for the cache removal. The date lookup and the reload
        /// use SelectProperty.SelectSaveIndex, and the shown callers pass that same value.
        /// </summary>
        private void Save(int saveIndex) {

            this.GameMain.DoSave(saveIndex);
            this.GameMain.mapScene.ShowToast(this.GameMain.catalog.getGameSettings().glossary.saved);

            string saveDate = Util.getSaveDate(SelectProperty.SelectSaveIndex);
            System.DateTime? saveDateTime = Util.getSaveDateTime(SelectProperty.SelectSaveIndex);
            // Update save data info.
            GameContent.SaveData = null;
            // The cache entry is removed so the overwritten slot's old data is not reused.
            // SaveData stays null if either the date string or the timestamp cannot be read after
            // saving.
            GameContent.GameDataCache.Remove(saveIndex);
            if (!string.IsNullOrEmpty(saveDate) && saveDateTime != null) {
                // Read game content.
                var data = GameDataManager.Load(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
                GameContent.SaveData = new AbstractRenderObject.GameContent.SaveProperty(saveDate, data, saveDateTime.Value);
            }

            ConfigureContentProperty();
            UpdateGameContent();
        }

        /// <summary>
        /// Extends the base action list with the two confirmation answers that Decide recognises.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(false, true)
                .Concat(new System.Collections.Generic.List<Common.Rom.MenuSettings.MenuItem.ActionType>() {
                    Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_CONFIRM_SAVE_YES,
                    Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_CONFIRM_SAVE_NO
                });
        }
    }
}
