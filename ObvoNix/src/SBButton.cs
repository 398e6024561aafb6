/*
 * A WinForms button that can fire a repeating mouse event while it is held down, keeps a Checked
 * flag that repaints on change, and holds a theme image alongside its normal Image. Pressing the
 * button starts a 16 ms timer, and its ticks raise RepeatHandler after a delay; releasing the
 * button or leaving it disposes the timer. SetThemeImage records the theme image for the current
 * Image in a cache, and the Image setter uses that cache to restore or clear the theme image when
 * Image changes. EndInit applies shared theme colors once initialization ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix {
    public class SBButton : System.Windows.Forms.Button, Util.ISBButton, System.ComponentModel.ISupportInitialize {
        [System.ComponentModel.DefaultValue(typeof(Util.ControlUtils.OwnerDrawType), "DISABLED")]
        public Util.ControlUtils.OwnerDrawType CustomDrawType {
            get; set;
        }

        [System.ComponentModel.DefaultValue(typeof(ToolStripItemImageScaling), "None")]
        public ToolStripItemImageScaling ImageScaling {
            get; set;    // Image のサイズを調整します。
        }

        private bool _checked;

        [System.ComponentModel.Browsable(true),System.ComponentModel.DefaultValue(false)]
        public bool Checked {
            get {
                return this._checked;
            }
            set {
                this._checked = value;
                // Invalidate forces a repaint so the drawn state follows the new value.
                this.Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        public event MouseEventHandler RepeatHandler;

        private System.Windows.Forms.Timer repeatTimer;
        private int repeatCounter;
        private MouseEventArgs EvArgForRepeat;
        private Image ThemeImage;

        private ObvoNix.Util.ControlUtils util = new Util.ControlUtils();
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;
        [System.ComponentModel.Browsable(true), System.ComponentModel.DefaultValue(typeof(System.Drawing.ContentAlignment), "MiddleLeft")]
        public System.Drawing.ContentAlignment ExTextAlign { get; set; } = System.Drawing.ContentAlignment.MiddleLeft;
        /// <summary>
        /// This is declared with new, so only references typed as SBButton reach this setter; a
        /// Button reference sets base.Image without touching the theme cache.
        /// </summary>
        public new System.Drawing.Image Image {
            get {
                return base.Image;
            }
            set {
                Image oldImage = base.Image;
                base.Image = value;

                // This only acts when a theme image is in use. For example, with cache {A: TA} and
                // ThemeImage TA, setting Image to B adds nothing and clears ThemeImage, and
                // setting it back to A restores TA.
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

        /// <summary>
        /// Maps each normal image to the theme image first set for it; the Image keys compare by
        /// reference.
        /// </summary>
        private Dictionary<Image, Image> themeImageCache = new Dictionary<Image, Image>();
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBButton() {
            util.Management(this);
        }
        protected override void Dispose(bool disposing) {
            DisposeRepeatTimer();
            if (themeImageCache != null) {
                // Cached theme images are disposed, except one that is the same object as the
                // current Image.
                foreach (var img in themeImageCache.Values) {
                    if (img != Image) img?.Dispose();
                }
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

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            // The timer is only created when RepeatHandler has subscribers, so a plain button
            // never runs one.
            if (RepeatHandler != null) {
                // A timer from an earlier button still held down is stopped first.
                DisposeRepeatTimer();
                repeatCounter = 0;
                // The press arguments are kept so every repeat reports the original mouse button
                // and position.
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

        void repeatTimer_Tick(object sender, EventArgs e) {
            repeatCounter++;
            // At 16 ms per tick, the first repeat comes on tick 8 (about 128 ms requested) and
            // then on every third tick, e.g. ticks 8, 11 and 14.
            if (repeatCounter >= 8 && (repeatCounter - 8) % 3 == 0 && repeatTimer != null) {
                RepeatHandler(this /* not sender */, EvArgForRepeat);
            }
        }

        public void BeginInit() {
        }

        public void EndInit() {
            // The colors change only when the global and per-button theme switches are both on and
            // the control is not in the designer.
            if (Util.ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                // Only an opaque back color is replaced, so a partly transparent one is kept.
                if (this.BackColor.A == 255) {
                    this.BackColor = Util.ControlUtils.DefaultBackColor;
                }
                this.ForeColor = Util.ControlUtils.FORE_COLOR;
            }
        }

        public Image GetThemeImage() {
            // In the designer the plain Image is returned so the design surface shows it.
            if (this.DesignMode) return Image;
            return ThemeImage;
        }

        public void SetThemeImage(Image image) {
            if (!this.DesignMode) {
                // Only the first theme image given for an Image is cached; later calls for the
                // same Image change ThemeImage but not the cache entry.
                if (Image != null && !themeImageCache.ContainsKey(Image)) {
                    themeImageCache.Add(Image, image);
                }
                ThemeImage = image;
            }
        }
    }
}
