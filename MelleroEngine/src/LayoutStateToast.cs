/*
 * Shows SelectProperty.MessageString briefly and then closes itself. Select serves as the
 * per-frame tick: it adds elapsed time and closes when a touch lands on any drawn element, or once
 * DefaultViewTime is reached outside preview. Decide and Cancel close it immediately.
 */
namespace Mellero.Engine {
    internal class LayoutStateToast : AbstractLayoutState {
        private static readonly float DefaultViewTime = 1.0f;
        private float elapsedTime;

         internal LayoutStateToast(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
            this.elapsedTime = 0.0f;
        }

        protected override void InitializeCallback() {
            // Reset so that a reused instance gets the full display time again.
            elapsedTime = 0;
            GameContent.Message = SelectProperty.MessageString;
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select())
                return false;

            // Time accumulates only while base.Select succeeds; e.g. steps of 0.25 reach
            // DefaultViewTime on the fourth call.
            elapsedTime += GameMain.getElapsedTime();

            if (Touch.IsDown()) {
                SharpZalvabexMath.Vector2 pos = Touch.GetTouchPosition(0);
                if (LayoutDrawer.IsTouchingAnything(pos)) {

                    BackToPrevious();
                    return true;
                }
            }

            // In preview the timer never closes the toast; only touch, Decide or Cancel do.
            if (elapsedTime >= DefaultViewTime && !LayoutDrawer.IsPreview) {
                BackToPrevious();
                return true;
            }

            return true;
        }

        public override bool Decide() {
            if (!base.Decide()) {
                return false;
            }

            BackToPrevious();
            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) {
                return false;
            }

            BackToPrevious();
            return true;
        }

        protected override void UpdateGameContentCallBack() {

        }

        protected override void ConfigureContentPropertyCallBack() {

        }
    }
}
