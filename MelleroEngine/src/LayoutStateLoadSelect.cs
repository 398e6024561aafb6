/*
 * Drives the load-slot menu. Initialization clears the cached game data, sizes every menu
 * container to the configured save-slot count, rebuilds the shown content for the selected slot
 * and flags the empty slots in the render status. Decide starts a load only when the slot under
 * the cursor has both a save date string and a save time. It then hands the index to the title
 * scene and either returns to the title or starts the load on the map scene.
 */
using System;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Engine.AbstractRenderObject;

namespace Mellero.Engine
{
    class LayoutStateLoadSelect : AbstractLayoutState
    {
        // ロード画面
        internal LayoutStateLoadSelect(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            // Emptied before the steps below, which read save data back through GetGameDataCache
            // in UpdateGameContentCallBack.
            GameContent.GameDataCache.Clear();
            ConfigureContentProperty();
            UpdateGameContent();
            ChangeRenderStatus();
        }

        public override bool Select()
        {
            if (!base.Select())
                return false;
            SetSelectPropertyForSaveData();
            return true;
        }

        public override bool Decide()
        {
            // 表示していない場合は決定しない
            if (!layoutManager.LayoutDrawer.IsAnytingVisible() &&
                !layoutManager.LayoutDrawer.IsAnytingInOutAnimating())
                return false;
            // A slot counts as occupied only when the date string is non-empty and the DateTime is
            // present. ChangeRenderStatusCallBack uses the same test to mark the empty slots.
            var date = Util.getSaveDate(SelectProperty.SelectSaveIndex, false);
            var dateTime = Util.getSaveDateTime(SelectProperty.SelectSaveIndex);
            if (!string.IsNullOrEmpty(date) && dateTime != null)
            {
                // カーソルに表示されているセーブ有り
                Audio.PlaySound(GameMain.se.decide, 0f, 1f, 1f, Audio.SoundType.Normal);
                GameMain.instance.titleScene.SetLoadIndex(SelectProperty.SelectSaveIndex);
                // When the layout manager reports a LayoutStateTitle, returning here leaves the
                // load index set above for the title scene to act on.
                if (layoutManager.HasSameLayoutState(typeof(LayoutStateTitle), true, true))
                {
                    // タイトルからのロード時はタイトルに戻る
                    return true;
                }

                // タイトル以外なら直接ロードを開始
                GameMain.mapScene.StartLoadData();
                return true;
            }
            else
            {
                // An empty slot still consumes the decide and returns true; it only plays the
                // cancel sound.
                Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }
        }

        public override bool Cancel()
        {
            if (!base.Cancel())
                return false;
            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            // Reset first, so a slot with no cached data leaves SaveData null rather than keeping
            // the previously selected slot's save.
            GameContent.SaveData = null;
            var gameDataCache = GameContent.GetGameDataCache(GameMain.catalog, SelectProperty.SelectSaveIndex);
            if (gameDataCache != null)
            {
                string saveDate = gameDataCache.saveDate;
                DateTime? saveDateTime = gameDataCache.saveDateTime;
                GameContent.SaveData = new GameContent.SaveProperty(saveDate, gameDataCache.data, saveDateTime.Value);
            }
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            for (int containerIndex = 0; containerIndex < LayoutDrawer.RenderObjectsCount; ++containerIndex)
            {
                if (!LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, containerIndex))
                    continue;
                LayoutDrawer.ConfigureContentProperty(this.GameMain.catalog.getGameSettings(true).saveSlotNum, containerIndex);
            }
        }

        protected override void ChangeRenderStatusCallBack()
        {
            RenderStatus.indices.Clear();
            // Collects the empty slots. For example, with three slots where only slot 1 has a
            // save, indices becomes {0, 2}.
            for (int i = 0; i < GameMain.catalog.getGameSettings(true).saveSlotNum; i++)
            {
                string date = Util.getSaveDate(i, false);
                DateTime? time = Util.getSaveDateTime(i);
                if (string.IsNullOrEmpty(date) || time == null)
                    RenderStatus.indices.Add(i);
            }
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }
    }
}
