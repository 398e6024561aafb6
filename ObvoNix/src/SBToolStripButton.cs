/*
 * A ToolStripButton drawn through a ToolStripButtonHelper in one of several rounded or
 * image-filled styles, with an optional check mark, a press-and-hold repeat event, and a theme
 * image cached per Image. Text, Image and CustomDrawType changes call refreshWidth, which after
 * the first layout sets an explicit width from GetAutoWidthImpl unless AutoSize is on; with
 * AutoSize, GetPreferredSize reports that width instead. The repeat timer starts on mouse down
 * only when RepeatHandler has subscribers, and it is disposed on mouse up, on leave and in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix {
    public class SBToolStripButton : ToolStripButton, Util.IToolStripItem {
        /// <summary>
        /// Starts at ROUNDED, matching its DefaultValue, so a new button uses the helper's rounded
        /// drawing.
        /// </summary>
        private Util.ControlUtils.OwnerDrawType customDrawType = Util.ControlUtils.OwnerDrawType.ROUNDED;
        [System.ComponentModel.DefaultValue(false)]
        public bool Centering { get; set; }
        [System.ComponentModel.DefaultValue(typeof(Util.ControlUtils.OwnerDrawType), "ROUNDED")]
        public Util.ControlUtils.OwnerDrawType CustomDrawType {
            get {
                return customDrawType;
            }
            set {
                customDrawType = value;
                refreshWidth();
            }
        }

        public override string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
                refreshWidth();
            }
        }
        /// <summary>
        /// When a theme image was already set, switching Image reuses its cached theme image, or
        /// stores the current one under the old image and clears it.
        /// </summary>
        public override System.Drawing.Image Image {
            get {
                return base.Image;
            }
            set {
                Image oldImage = base.Image;
                base.Image = value;
                refreshWidth();

                // This only acts when a theme image is in use. For example, with cache {A: TA},
                // setting B clears ThemeImage, and setting A again restores TA.
                if (ThemeImage != null && value != null) {
                    if (themeImageCache.ContainsKey(value)) {
                        ThemeImage = themeImageCache[value];
                    } else {
                        if (oldImage != null && !themeImageCache.ContainsKey(oldImage)) themeImageCache.Add(oldImage, ThemeImage);
                        ThemeImage = null;
                    }
                }
            }
        }

        private Util.ToolStripButtonHelper helper;
        /// <summary>
        /// Forwards to the helper, which holds the button's drawing state.
        /// </summary>
        private Util.ControlUtils.State state { get { return helper.state; } set { helper.state = value; } }
        private bool displayCheckMark;
        private System.Windows.Forms.Timer repeatTimer;
        private int repeatCounter;
        private MouseEventArgs EvArgForRepeat;
        private Image ThemeImage;
        // ２状態ボタンとして使用する場合にtrue;
        [System.ComponentModel.DefaultValue(false)]
        public bool DisplayCheckMark {
            set {
                displayCheckMark = value;
                this.Invalidate();
            }
            get {
                return displayCheckMark;
            }
        }

        [System.ComponentModel.Browsable(true)]
        public event MouseEventHandler RepeatHandler;

        [System.ComponentModel.DefaultValue(true)]
        public bool AutoWidth { get; set; } = true;

        /// <summary>
        /// Keyed by the normal image; each value is the theme image first set for it.
        /// </summary>
        private Dictionary<Image, Image> themeImageCache = new Dictionary<Image, Image>();
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBToolStripButton() {
            // The helper is created here and disposed in Dispose, so it exists for the button's
            // whole lifetime.
            helper = new Util.ToolStripButtonHelper(this, true);
        }

        protected override void Dispose(bool disposing) {
            DisposeRepeatTimer();
            helper.Dispose();
            // Cached theme images are disposed, except one that is the same object as the current
            // Image.
            foreach (var img in themeImageCache.Values) {
                if (img != Image) img?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DisposeRepeatTimer() {
            if (repeatTimer != null) {
                repeatTimer.Stop();
                repeatTimer.Dispose();
                repeatTimer = null;
                EvArgForRepeat = null;
            }
        }

        public override Size GetPreferredSize(Size proposedSize) {
            Size calculatedSize = base.GetPreferredSize(proposedSize);

            // With AutoSize, the base height is kept, but the width comes from the helper's
            // measure of the display style, image, text and font.
            if (AutoSize) {
                calculatedSize.Width = Util.ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
            }

            return calculatedSize;
        }

        /// <summary>
        /// This becomes true at the first layout; until then refreshWidth does nothing, so property
        /// sets made during construction do not size the button.
        /// </summary>
        bool initialized = false;
        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            initialized = true;
            refreshWidth();

            // When the owner strip shows no tooltips, the helper is told to show its own.
            if (Owner != null && !Owner.ShowItemToolTips) {
                helper.UseToolTip = true;
            }
        }

        private void refreshWidth() {
            // Width is set only when AutoWidth is on and AutoSize is off, since AutoSize sizing
            // goes through GetPreferredSize.
            if (!AutoWidth) return;
            if (AutoSize) return;
            if (!initialized) return;
            if (Text == null) return;

            Width = Util.ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            // The timer is only created when RepeatHandler has subscribers.
            if (RepeatHandler != null) {
                // A timer from an earlier button still held down is stopped first.
                DisposeRepeatTimer();
                repeatCounter = 0;
                EvArgForRepeat = e;
                repeatTimer = new System.Windows.Forms.Timer();
                repeatTimer.Tick += new EventHandler(repeatTimer_Tick);
                repeatTimer.Interval = 16;
                repeatTimer.Start();
            }
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            DisposeRepeatTimer();
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            DisposeRepeatTimer();
        }

        protected override void OnPaint(PaintEventArgs e) {
            // In System render mode the base painting always runs and CustomDrawType is ignored.
            if (ToolStripManager.RenderMode == ToolStripManagerRenderMode.System) {
                base.OnPaint(e);
                return;
            }

            switch (CustomDrawType) {
                case Util.ControlUtils.OwnerDrawType.NONE:
                    // NONE paints nothing at all for this button.
                    return;
                case Util.ControlUtils.OwnerDrawType.DISABLED:
                    base.OnPaint(e);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED:
                    // The check mark is drawn only when the button is checked and DisplayCheckMark
                    // is on.
                    helper.useCheckMark = Checked && DisplayCheckMark;
                    helper.drawRoundedButton(e, null, Centering, Util.ToolStripButtonHelper.DrawAttributes.NONE);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED_LEFT:
                    helper.useCheckMark = Checked && DisplayCheckMark;
                    helper.drawRoundedButton(e, null, Centering, Util.ToolStripButtonHelper.DrawAttributes.LEFT);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED_RIGHT:
                    helper.useCheckMark = Checked && DisplayCheckMark;
                    helper.drawRoundedButton(e, null, Centering, Util.ToolStripButtonHelper.DrawAttributes.RIGHT);
                    break;
                case Util.ControlUtils.OwnerDrawType.FILL_BY_IMAGE:
                    helper.drawFillImage(e);
                    break;
            }
        }

        void repeatTimer_Tick(object sender, EventArgs e) {
            repeatCounter++;
            // At 16 ms per tick, the first repeat fires on tick 8, about 128 ms after the press as
            // requested, and then on every third tick.
            if (repeatCounter >= 8 && (repeatCounter - 8) % 3 == 0 && repeatTimer != null) {
                RepeatHandler(this /* not sender */, EvArgForRepeat);
            }
        }

        public Image GetThemeImage() {
            // In the designer the plain Image is returned so the design surface shows it.
            if (this.DesignMode) return Image;
            return ThemeImage;
        }

        public void SetThemeImage(Image image) {
            if (!this.DesignMode) {

                // Only the first theme image for a given Image is cached; later calls change
                // ThemeImage alone.
                if (Image != null && !themeImageCache.ContainsKey(Image)) {
                    themeImageCache.Add(Image, image);
                }
                ThemeImage = image;
            }
        }

    }
}
