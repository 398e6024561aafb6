/*
 * A layout state that adds no behaviour of its own to the base menu state: on initialization it
 * sets the first-select properties through the layout manager and refreshes the content, and each
 * input handler just forwards to the base class and returns its result.
 */
using System.Linq;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    internal class LayoutStateDrawer : AbstractLayoutState
    {
        internal LayoutStateDrawer(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        /// <summary>
        /// 反映タイミングの都合でInitializeを継承して処理を行うのは禁止
        /// </summary>
        protected override void InitializeCallback()
        {
            // Runs before the two refresh calls so that they read whatever selection properties it
            // sets.
            this.layoutManager.SetFirstSelectProperty();
            UpdateGameContent();
            ConfigureContentProperty();
        }

        /// <summary>
        /// カーソルキーが押されて選択項目が変わる時に呼び出される
        /// </summary>
        /// <returns>false：キャンセルする</returns>
        public override bool Select()
        {
            // Returns false when the base rejects the move; otherwise the move is accepted with no
            // extra handling.
            if (!base.Select())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 決定ボタンを押した際に呼び出される
        /// </summary>
        /// <returns>false：処理停止
        ///          true：処理継続</returns>
        public override bool Decide()
        {
            if (!base.Decide())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// キャンセルボタンを押した際に呼び出される
        /// </summary>
        /// <returns>false：処理停止
        ///          true：処理継続</returns>
        public override bool Cancel()
        {
            if (!base.Cancel())
            {
                return false;
            }

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
        }

        protected override void ConfigureContentPropertyCallBack()
        {
        }
    }
}
