/*
 * Drives the inn yes/no prompt. Initialization uses the window alignment setting to pick one of
 * nine aligned render objects, focuses that object's menu container and resets the cursor. Decide
 * records whether the party stays by writing SelectProperty.DecidedStayingAtInn, then returns to
 * the previous layout. Cancel returns without writing that value. Each content update copies the
 * inn price into GameContent, and the available actions add the two inn stay actions to the base
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    internal class LayoutStateInn : AbstractLayoutState
    {
        /// <summary>
        /// Index of the render object chosen for the current window alignment. It is set in
        /// InitializeCallback and used by Decide to read the selected action.
        /// </summary>
        private int renderObjectIndex;

        internal LayoutStateInn(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;

            this.renderObjectIndex = 0;
        }

        /// <summary>
        /// 反映タイミングの都合でInitializeを継承して処理を行うのは禁止
        /// </summary>
        protected override void InitializeCallback()
        {
            // Clears skip marks left by an earlier initialization before new ones are set.
            this.LayoutDrawer.ClearSkipDrawIndices();

            // The array order maps WindowAlign 0–8 onto a 3×3 grid row by row, so 4 selects Center
            // and 8 selects BottomRight. A value outside 0–8 throws IndexOutOfRangeException.
            var tagPositions = new[] {
                AbstractRenderObject.TagPositions.TopLeft,
                AbstractRenderObject.TagPositions.Top,
                AbstractRenderObject.TagPositions.TopRight,
                AbstractRenderObject.TagPositions.Left,
                AbstractRenderObject.TagPositions.Center,
                AbstractRenderObject.TagPositions.Right,
                AbstractRenderObject.TagPositions.BottomLeft,
                AbstractRenderObject.TagPositions.Bottom,
                AbstractRenderObject.TagPositions.BottomRight,
            };

            this.LayoutDrawer.SkipDrawingWithTagPosition(tagPositions[SelectProperty.WindowAlign], AbstractRenderObject.Events.Inn);
            // Uses the same tag position and event as the skip call above, so the stored index
            // refers to the render object picked for this alignment.
            this.renderObjectIndex = this.LayoutDrawer.GetIndexWithTagPosition(tagPositions[SelectProperty.WindowAlign], AbstractRenderObject.Events.Inn);

            //表示インデックスが飛び飛びでアライメントを採用してるので
            this.LayoutDrawer.ChangeFocusMenuContainer(false, this.LayoutDrawer.GetMenuContainerIndex(this.renderObjectIndex));
            // The cursor starts on the first item, which the fallback in Decide treats as staying.
            this.LayoutDrawer.SetSelectIndex(0);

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
            if (!base.Decide())
            {
                return false;
            }

            MenuSettings.MenuItem.ActionType action = this.LayoutDrawer.GetSelectAction(this.renderObjectIndex);

            if (action == MenuSettings.MenuItem.ActionType.InnStayYesAction)
            {
                SelectProperty.DecidedStayingAtInn = true;
                BackToPrevious();

                return false;
            }
            else if (action == MenuSettings.MenuItem.ActionType.InnStayNoAction)
            {
                SelectProperty.DecidedStayingAtInn = false;
                BackToPrevious();

                return false;
            }

            // Fallback for when the selected item carries neither inn action: index 0 means stay
            // and any other index means do not stay. Unlike the two branches above, which return
            // false, this path returns true.
            int i = this.LayoutDrawer.GetSelectIndex();

            SelectProperty.DecidedStayingAtInn = i == 0;

            BackToPrevious();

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

            Audio.PlaySound(this.GameMain.se.cancel, 0f, 1f, 1f);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            GameContent.InnPrice = SelectProperty.InnPrice;
        }

        protected override void ConfigureContentPropertyCallBack()
        {
        }

        public override IEnumerable<MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
        {
            IEnumerable<MenuSettings.MenuItem.ActionType> actions = GetAvailableLayoutActions(false, true);

            return actions.Concat(new List<MenuSettings.MenuItem.ActionType>()
                    {
                        MenuSettings.MenuItem.ActionType.InnStayYesAction,
                        MenuSettings.MenuItem.ActionType.InnStayNoAction,
                    });
        }
    }
}
