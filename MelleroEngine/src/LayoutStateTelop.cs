/*
 * Shows a telop message from SelectProperty, either as fixed text or as scrolling text, and closes
 * it through BackToPrevious. InitializeCallback builds the message entry, hides render objects by
 * the telop's background, image and scroll settings, and finds the text object to use. A fixed
 * telop closes on decide, on fast-forward in test play or with message skip. A scrolling telop
 * closes itself once its text has left the screen.
 */
using System;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    class LayoutStateTelop : AbstractLayoutState
    {
        private bool isScrolling;
        private int scrollTextIndex;

        internal LayoutStateTelop(LayoutManager layoutManager)
            : base(layoutManager)
        {
            this.layoutManager = layoutManager;
            this.isScrolling = false;
            this.scrollTextIndex = 0;
        }

        protected override void InitializeCallback()
        {
            // Without a TelopProperty nothing is set up, including the content update and
            // container sizing at the end.
            if (SelectProperty.TelopProperty == null)
            {
                return;
            }
            isScrolling = SelectProperty.TelopProperty.ScrollText;
            var messageString = this.GameMain.replaceForFormat(SelectProperty.MessageString, SelectProperty.MessageSender, /*skipRefCheck=*/false);
            MessageReader.MessageEntry messageEntry = new MessageReader.MessageEntry(null);
            messageEntry.text = messageString;
            messageEntry.separateByCommands(1.0f, Microsoft.Xna.Framework.Color.White);
            messageEntry.time = short.MaxValue;
            GameContent.MessageEntry = messageEntry;
            GameContent.RenderTelopProperty = SelectProperty.TelopProperty;

            LayoutDrawer.ClearSkipDrawIndices();
            // Tagged parts are skipped depending on whether a background is used, whether an image
            // is set (any Guid other than Guid.Empty) and whether the text scrolls.
            LayoutDrawer.SkipDrawingWithTagTelop(SelectProperty.TelopProperty.UseBackGround, SelectProperty.TelopProperty.ImageGuid != Guid.Empty, isScrolling);
            scrollTextIndex = LayoutDrawer.GetIndexWithTagTelop(AbstractRenderObject.TagTelop.TelopScrollText);
            // A negative index means no scroll-text object was found, so scrolling is enabled on
            // none.
            if (scrollTextIndex >= 0)
            {
                LayoutDrawer.EnableScrollText(isScrolling, scrollTextIndex);
            }

            int validIndex = -1;
            if (isScrolling)
            {
                validIndex = scrollTextIndex;
            }
            else
            {
                validIndex = LayoutDrawer.GetIndexWithTagTelop(AbstractRenderObject.TagTelop.TelopText);
            }
            // The line offset is applied only when the chosen text object exists; a missing tag
            // gives -1 and skips it.
            if (validIndex >= 0 &&validIndex < LayoutDrawer.RenderObjectsCount)
            {
                messageEntry.SetLineOffset(LayoutDrawer.lineOffset);
            }
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select()
        {
            if (!base.Select())
                return false;

            // A scrolling telop ends by itself once something is visible, nothing is animating in
            // or out, and its text is out of the screen; false is returned after BackToPrevious.
            if (isScrolling
                    && LayoutDrawer.IsAnytingVisible()
                    && !LayoutDrawer.IsAnytingInOutAnimating()
                    && LayoutDrawer.IsTextOutOfScrren(scrollTextIndex))
            {
                BackToPrevious();
                return false;
            }

            // なんかしらのキー が押されてたら消す。(イベントけし)
            if (LayoutDrawer.IsAnytingVisible()
                    && !LayoutDrawer.IsAnytingInOutAnimating()
                    && !isScrolling)
            {
                // Fixed telops can be skipped with fast-forward only in test play, or at any time
                // while message skip is on.
                if (   (GameMain.IsTestPlayMode && Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.FAST_FORWARD, Input.GameState.MENU))
                    || GameMain.MessageSkip)
                {
                    BackToPrevious();
                    return false;
                }
            }
            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide())
                return false;

            // Decide closes only a fixed telop whose in/out animation has finished; a scrolling
            // one ignores it.
            if (LayoutDrawer.IsAnytingVisible()
                    && !LayoutDrawer.IsAnytingInOutAnimating()
                    && !isScrolling)
            {
                BackToPrevious();
                return false;
            }
            return true;
        }

        public override bool Cancel()
        {
            // Cancel never closes the telop; only the base handling runs.
            if (!base.Cancel())
                return false;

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
