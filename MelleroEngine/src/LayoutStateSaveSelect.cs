/*
 * Drives the save-slot list. Moving the cursor stores the slot in SelectProperty.SelectSaveIndex
 * and rebuilds that slot's preview from GameContent's per-slot cache. Deciding saves at once into
 * an empty slot, or opens a select layout for an occupied one. When the game settings enable
 * auto-save, slot 0 is reserved: it is marked in the render status and Decide refuses it. The
 * cache is cleared whenever the state is initialised, and a save removes the written slot's entry.
 */
using System;
using System.Linq;
using Mellero.Common.Rom;
using Mellero.Common;

namespace Mellero.Engine {

    /// <summary>
    /// メニュー状態のうちのセーブ状態の処理を行う
    /// </summary>
    internal class LayoutStateSaveSelect : AbstractLayoutState {
        internal LayoutStateSaveSelect(LayoutManager layoutManager)
            : base(layoutManager) {
                this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            GameContent.GameDataCache.Clear();
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select()) {
                return false;
            }

            // The preview is rebuilt only when the cursor lands on a different slot. Repeated
            // Select calls on the same slot leave it as it is.
            int oldsaveindex = SelectProperty.SelectSaveIndex;
            SelectProperty.SelectSaveIndex = this.LayoutDrawer.GetSelectIndex();
            if (oldsaveindex != SelectProperty.SelectSaveIndex) {
                UpdateGameContent();
                ConfigureContentProperty();
            }
            return true;
        }

        public override bool Decide() {
            // This check runs before base.Decide, so a refused auto-save slot never reaches the
            // base handling. With autoSave off, slot 0 behaves like any other slot.
            if (SelectProperty.SelectSaveIndex == 0 && GameMain.catalog.getGameSettings().autoSave) {
                return false;
            }

            if (!base.Decide()) {
                return false;
            }

            // A null or empty save date means the slot is unused. Saving then proceeds without
            // confirmation, and the save sound plays after the write.
            string savedate = Util.getSaveDate(SelectProperty.SelectSaveIndex);
            if (string.IsNullOrEmpty(savedate)) {
                // not exist save data
                // do save without layout
                Save(SelectProperty.SelectSaveIndex);
                Audio.PlaySound(GameMain.se.save);
            } else {
                // exist save data
                // open confirm save layout
                OpenSelectLayout();
            }
            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) {
                return false;
            }

            BackToPrevious();
            // Leaving the list also refreshes the party characters shown in the menu window.
            GameMain.mapScene.menuWindow.RefreshPartyChr();
            Audio.PlaySound(GameMain.se.cancel);
            return true;
        }

        protected override void UpdateGameContentCallBack() {
            // SaveData is cleared first, so a slot with no cache entry shows no preview rather
            // than the previous slot's data.
            GameContent.SaveData = null;
            AbstractRenderObject.GameDataCache cache = GameContent.GetGameDataCache(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
            if (cache != null) {
                string saveDate = cache.saveDate;
                DateTime? saveDateTime = cache.saveDateTime;
                GameContent.SaveData = new AbstractRenderObject.GameContent.SaveProperty(saveDate, cache.data, saveDateTime.Value);
            }
        }

        protected override void ConfigureContentPropertyCallBack() {
            // Every render object containing a MenuContainer layout is configured with saveSlotNum
            // as its content count. For example, a setting of 3 gives each such container a count
            // of 3.
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++) {
                if (LayoutDrawer.ContainLayoutType(Common.Rom.MenuSettings.MenuItem.LayoutType.MenuContainer, i)) {
                    LayoutDrawer.ConfigureContentProperty(GameMain.catalog.getGameSettings().saveSlotNum, i);
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as the confirmation state's save. Here, however,
        /// UpdateGameContent runs before ConfigureContentProperty.
        /// </summary>
        private void Save(int saveIndex) {

            this.GameMain.DoSave(saveIndex);
            this.GameMain.mapScene.ShowToast(this.GameMain.catalog.getGameSettings().glossary.saved);

            string saveDate = Util.getSaveDate(SelectProperty.SelectSaveIndex);
            DateTime? saveDateTime = Util.getSaveDateTime(SelectProperty.SelectSaveIndex);
            // Update save data info.
            GameContent.SaveData = null;
            GameContent.GameDataCache.Remove(saveIndex);
            if (!string.IsNullOrEmpty(saveDate) && saveDateTime != null) {
                // Read game content.
                var data = GameDataManager.Load(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
                GameContent.SaveData = new AbstractRenderObject.GameContent.SaveProperty(saveDate, data, saveDateTime.Value);
            }
            UpdateGameContent();
            ConfigureContentProperty();
        }

        protected override void ChangeRenderStatusCallBack() {
            // The index list is rebuilt from scratch on each call. As a result, only slot 0 is
            // ever passed to ChangeSubMenuContainerRenderStatus, and only while auto-save is on.
            base.RenderStatus.indices.Clear();
            if (GameMain.catalog.getGameSettings().autoSave) {
                base.RenderStatus.indices.Add(0);
            }
            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(base.RenderStatus, false);
        }

        /// <summary>
        /// Adds OPEN_CONFIRM_SAVE to the actions returned by the base method.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return GetAvailableLayoutActions(true, true)
                .Concat(new Common.Rom.MenuSettings.MenuItem.ActionType[] {
                    Common.Rom.MenuSettings.MenuItem.ActionType.OPEN_CONFIRM_SAVE
                });
        }
    }
}
