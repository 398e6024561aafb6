/*
 * A ToolStripDropDownButton with the same width, theme-image and drawing logic as
 * SBToolStripButton but without the repeat timer. A ToolStripButtonHelper draws it in the style
 * picked by UseOwnerDraw, and it keeps a cached theme image per Image. Widths from
 * GetAutoWidthImpl are widened by DROPDOWNICONWIDTH and are reported through GetPreferredSize
 * under AutoSize, or set by refreshWidth after the first layout otherwise. Text, Image and
 * UseOwnerDraw changes all call refreshWidth.
 */
using ObvoNix.Util;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix {
    public class SBToolstripDropDownButton : ToolStripDropDownButton, IToolStripItem {
        /// <summary>
        /// Pixels added to the measured width for the drop-down part; for example, a measured 60
        /// gives 64.
        /// </summary>
        private const int DROPDOWNICONWIDTH = 4;
        private Util.ControlUtils.OwnerDrawType useOwnerDraw = Util.ControlUtils.OwnerDrawType.ROUNDED;
        [System.ComponentModel.DefaultValue(typeof(Util.ControlUtils.OwnerDrawType), "ROUNDED")]
        public Util.ControlUtils.OwnerDrawType UseOwnerDraw {
            get {
                return useOwnerDraw;
            }
            set {
                useOwnerDraw = value;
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
        public override System.Drawing.Image Image {
            get {
                return base.Image;
            }
            set {
                Image oldImage = base.Image;
                base.Image = value;
                refreshWidth();

                // Switching images keeps the theme image in step. With cache {A: TA} and
                // ThemeImage TA, setting B clears ThemeImage, and setting A again restores TA;
                // with no theme image, nothing changes.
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
        private Image ThemeImage;
        // ２状態ボタンとして使用する場合にtrue;
        public bool DisplayCheckMark {
            get { return displayCheckMark; }
            set {
                displayCheckMark = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Passed to the helper's drop-down drawing together with DisplayCheckMark.
        /// </summary>
        public bool OverrideMenuIcon { get; set; }

        public bool AutoWidth { get; set; } = true;

        private Dictionary<Image, Image> themeImageCache = new Dictionary<Image, Image>();
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBToolstripDropDownButton() {
            helper = new Util.ToolStripButtonHelper(this, true);
        }

        protected override void Dispose(bool disposing) {
            helper.Dispose();
            foreach (var img in themeImageCache.Values) {
                // Theme images are disposed, except one that is the same object as the current
                // Image.
                if (img != Image) img?.Dispose();
            }
            base.Dispose(disposing);
        }

        public override Size GetPreferredSize(Size proposedSize) {
            Size calculatedSize = base.GetPreferredSize(proposedSize);

            if (AutoSize) {
                calculatedSize.Width = Util.ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font) + DROPDOWNICONWIDTH;
            }

            return calculatedSize;
        }

        /// <summary>
        /// Set at the first layout so refreshWidth stays idle before it.
        /// </summary>
        bool initialized = false;
        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            initialized = true;
            refreshWidth();
        }

        private void refreshWidth() {
            // Only explicit widths are set here; AutoSize sizing goes through GetPreferredSize.
            if (!AutoWidth) return;
            if (AutoSize) return;
            if (!initialized) return;

            Width = Util.ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font) + DROPDOWNICONWIDTH;
        }

        protected override void OnPaint(PaintEventArgs e) {
            // System render mode always uses base painting, whatever UseOwnerDraw says.
            if (ToolStripManager.RenderMode == ToolStripManagerRenderMode.System) {
                base.OnPaint(e);
                return;
            }

            switch (UseOwnerDraw) {
                case Util.ControlUtils.OwnerDrawType.NONE:
                    return;
                case Util.ControlUtils.OwnerDrawType.DISABLED:
                    base.OnPaint(e);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED:
                    // DisplayCheckMark is passed as is here, not combined with Checked as
                    // SBToolStripButton does.
                    helper.drawRoundedButtonForDropDownItem(e, DisplayCheckMark, OverrideMenuIcon, Util.ToolStripButtonHelper.DrawAttributes.NONE);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED_LEFT:
                    helper.drawRoundedButtonForDropDownItem(e, DisplayCheckMark, OverrideMenuIcon, Util.ToolStripButtonHelper.DrawAttributes.LEFT);
                    break;
                case Util.ControlUtils.OwnerDrawType.ROUNDED_RIGHT:
                    helper.drawRoundedButtonForDropDownItem(e, DisplayCheckMark, OverrideMenuIcon, Util.ToolStripButtonHelper.DrawAttributes.RIGHT);
                    break;
                case Util.ControlUtils.OwnerDrawType.FILL_BY_IMAGE:
                    helper.drawFillImage(e);
                    break;
            }
        }

        public Image GetThemeImage() {
            // In the designer the plain Image is returned so the design surface shows it.
            if (this.DesignMode) return Image;
            return ThemeImage;
        }

        public void SetThemeImage(Image image) {
            if (!this.DesignMode) {

                // A later theme image for an Image that is already cached updates ThemeImage but
                // not the cache.
                if (Image != null && !themeImageCache.ContainsKey(Image)) {
                    themeImageCache.Add(Image, image);
                }
                ThemeImage = image;
            }
        }

    }
}
