/*
 * Asks whether to return to the title screen. As in the trash prompt, the chosen layout action is
 * checked first, and the row index is used as a fallback. Yes reserves a change to the TITLE scene
 * on mapScene, unless the game is already on the title or a LayoutStateTitle is open. In that case
 * only the cancel sound plays and the prompt stays. No and Cancel return to the previous layout.
 */
using System.Collections.Generic;
using System.Linq;


namespace Mellero.Engine {
    internal class LayoutStateReturnTitle : AbstractLayoutState {
        internal LayoutStateReturnTitle(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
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
            
            if (action == Common.Rom.MenuSettings.MenuItem.ActionType.TitleSceneReturnYes) {

                if (GameMain.instance.nowScene == GameMain.Scenes.TITLE || layoutManager.HasSameLayoutState(typeof(LayoutStateTitle), true, true)) {

                    //同じシーンに行っても何もせず終了
                    Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

                    return true;
                }

                // On the action path, BGM and BGS are stopped before the change is reserved.
                Audio.StopBgm();
                Audio.StopBgs();
                Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);

                // The change is only reserved, and this prompt is not closed here.
                GameMain.mapScene.ReservationChangeScene(GameMain.Scenes.TITLE);

                return true;

            } else if (action == Common.Rom.MenuSettings.MenuItem.ActionType.TitleSceneReturnNo) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                BackToPrevious();

                return true;
            }

            // Row fallback: 0 acts as yes, 1 plays the cancel sound, and every row other than 0
            // falls through to the BackToPrevious below.
            int selectIndex = LayoutDrawer.GetSelectIndex();
            if (selectIndex == 0) {

                if (GameMain.instance.nowScene == GameMain.Scenes.TITLE || layoutManager.HasSameLayoutState(typeof(LayoutStateTitle), true, true)) {

                    //同じシーンに行っても何もせず終了
                    Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

                    return true;
                }

                Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);

                GameMain.mapScene.ReservationChangeScene(GameMain.Scenes.TITLE);

                return true;
            } else if (selectIndex == 1) {
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            }

            BackToPrevious();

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

        protected override void ConfigureContentPropertyCallBack() {
            LayoutDrawer.ConfigureContentProperty(-1);
        }

        public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions() {
            return base.GetAvailableLayoutActions(false, true)
                .Concat(new List<Common.Rom.MenuSettings.MenuItem.ActionType>()
                {
                    Common.Rom.MenuSettings.MenuItem.ActionType.TitleSceneReturnYes,
                    Common.Rom.MenuSettings.MenuItem.ActionType.TitleSceneReturnNo,
                });
        }
    }
}
