/*
 * Runs the save slot list. The selected slot index lives in SelectProperty.SelectSaveIndex, and
 * whenever it changes, the slot's cached game data is loaded into GameContent.SaveData and the
 * content is reconfigured. Decide writes straight into an empty slot but opens another layout when
 * the slot already has a save date. Slot 0 is refused while auto-save is on. Save refreshes the
 * cache entry and the displayed data after writing. Cancel returns to the previous layout and
 * refreshes the map menu's party characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    /// <summary>
    /// セーブ場所直接指定画面処理クラス
    /// セーブ場所を選択する画面
    /// </summary>
    internal class LayoutStateSaveSelectDirect : AbstractLayoutState
    {
        internal LayoutStateSaveSelectDirect(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 反映タイミングの都合でInitializeを継承して処理を行うのは禁止
        /// </summary>
        protected override void InitializeCallback()
        {
            // Emptying the cache makes the first content update reread the slot instead of showing
            // data from an earlier visit.
            GameContent.GameDataCache.Clear();
            SelectProperty.SelectSaveIndex = this.LayoutDrawer.GetSelectIndex();
            UpdateGameContent();
            ConfigureContentProperty();
        }

        /// <summary>
        /// カーソルキーが押されて選択項目が変わる時に呼び出される
        /// </summary>
        /// <returns>false： キャンセルする</returns>
        public override bool Select()
        {
            if (!base.Select())
            {
                return false;
            }

            int old = SelectProperty.SelectSaveIndex;
            SelectProperty.SelectSaveIndex = this.LayoutDrawer.GetSelectIndex();

            // Content is rebuilt only when the cursor has moved to a different slot, so repeated
            // presses on the same slot do not reload its data.
            if (old != SelectProperty.SelectSaveIndex)
            {
                UpdateGameContent();
                ConfigureContentProperty();
            }
            return true;
        }

        /// <summary>
        /// 決定ボタンを押した際に呼び出される
        ///
        /// 対象処理の後に追加の処理がある場合はfalseリターンさせて追加処理を入れられるようにしてください。
        /// それ以外の処理はtrueリターンしてください。
        /// </summary>
        /// <returns>false： 処理停止
        ///          true：  処理継続</returns>
        public override bool Decide()
        {
            // This check comes before base.Decide, so choosing slot 0 does nothing at all while
            // auto-save is enabled. ChangeRenderStatusCallBack also hides that slot.
            if (SelectProperty.SelectSaveIndex == 0 && this.GameMain.catalog.getGameSettings().autoSave)
            {
                return false;
            }

            if (!base.Decide())
            {
                return false;
            }

            // An empty save date marks the slot as unused, so it is written at once; a slot that
            // is already used goes through another layout first.
            if (string.IsNullOrEmpty(Common.Util.getSaveDate(SelectProperty.SelectSaveIndex)))
            {
                Save(SelectProperty.SelectSaveIndex);
                Audio.PlaySound(this.GameMain.se.save, 0f, 1f, 1f);
            }
            else
            {
                OpenSelectLayout();
            }
            return true;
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

            this.GameMain.mapScene.menuWindow.RefreshPartyChr();

            Audio.PlaySound(this.GameMain.se.cancel, 0f, 1f, 1f);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            // Cleared first so that a slot with no cache entry shows no data instead of the
            // previous slot's data.
            GameContent.SaveData = null;
            var cache = GameContent.GetGameDataCache(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
            if (cache != null)
            {
                string saveDate = cache.saveDate;
                DateTime? saveTime = cache.saveDateTime;
                GameContent.SaveData = new AbstractRenderObject.GameContent.SaveProperty(saveDate, cache.data, saveTime.Value);
            }
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // Each render object whose layout type is MenuContainer is given the save slot count
            // from the game settings.
            for (int i = 0; i < this.LayoutDrawer.RenderObjectsCount; i++)
            {
                if (this.LayoutDrawer.ContainLayoutType(MenuSettings.MenuItem.LayoutType.MenuContainer, i))
                {
                    // 親要素がセーブ画面じゃないとエラーになる
                    this.LayoutDrawer.ConfigureContentProperty(this.GameMain.catalog.getGameSettings().saveSlotNum, i);
                }
            }
        }

        private void Save(int saveIndex)
        {
            this.GameMain.DoSave(saveIndex);
            this.GameMain.mapScene.ShowToast(this.GameMain.catalog.getGameSettings().glossary.saved);

            // The date and time are read back from the slot just written. The cache entry is
            // dropped so that the next lookup rebuilds it.
            var saveDate = Common.Util.getSaveDate(SelectProperty.SelectSaveIndex);
            var saveTime = Common.Util.getSaveDateTime(SelectProperty.SelectSaveIndex);
            GameContent.SaveData = null;
            GameContent.GameDataCache.Remove(saveIndex);
            if (!string.IsNullOrEmpty(saveDate) && saveTime != null)
            {
                var dataManager = GameDataManager.Load(this.GameMain.catalog, SelectProperty.SelectSaveIndex);
                GameContent.SaveData = new AbstractRenderObject.GameContent.SaveProperty(saveDate, dataManager, saveTime.Value);
            }
            // UpdateGameContent runs the callback above, which replaces SaveData again from a
            // fresh cache lookup for the same slot.
            ConfigureContentProperty();
            UpdateGameContent();
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // The index list is rebuilt on each call, so it always reflects the current auto-save
            // setting.
            RenderStatus.indices.Clear();
            //現在のメニューでは0番目のindexにある項目が自動セーブ項目なので、RenderStatusでnon表示のindexにしておく。
            if (this.GameMain.catalog.getGameSettings().autoSave)
            {
                RenderStatus.indices.Add(0);
            }

            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        public override IEnumerable<MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
        {
            IEnumerable<MenuSettings.MenuItem.ActionType> actions = GetAvailableLayoutActions(true, true);

            return actions.Concat(new[]
                    {
                        MenuSettings.MenuItem.ActionType.SaveSelectYesAction,
                    });
        }
    }
}
