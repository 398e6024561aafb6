/*
 * A ToolStripLabel that owner-draws itself through a ToolStripButtonHelper according to
 * CustomDrawType, keeps its width fitted to its content, and remembers a theme image for each
 * normal image. The Text, Image and CustomDrawType setters call refreshWidth, which does nothing
 * before the first OnLayout. After that it acts only when AutoWidth is on and AutoSize is off;
 * with AutoSize on, GetPreferredSize supplies the computed width instead. SetThemeImage stores the
 * theme image under the current Image in themeImageCache, and the Image setter reads that cache to
 * restore the matching theme image when the image is swapped.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using ObvoNix.Util;

namespace ObvoNix
{
    public class SBToolStripLabel : ToolStripLabel, IToolStripItem
    {
        private ToolStripButtonHelper helper;
        private bool initialized = false;
        /// <summary>
        /// Returned by GetThemeImage outside design mode. It is null until SetThemeImage runs, and
        /// again after an Image change finds no cached entry.
        /// </summary>
        private Image ThemeImage;

        [DefaultValue(typeof(ControlUtils.OwnerDrawType), "ROUNDED")]
        public ControlUtils.OwnerDrawType CustomDrawType
        {
            get
            {
                return customDrawType;
            }
            set
            {
                customDrawType = value;
                refreshWidth();
            }
        }
        private ControlUtils.OwnerDrawType customDrawType = ControlUtils.OwnerDrawType.ROUNDED;

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                refreshWidth();
            }
        }

        public override Image Image {
            get
            {
                return base.Image;
            }
            set
            {
                // The previous image is captured before it is overwritten, because it serves as
                // the cache key for the outgoing theme image.
                Image oldImage = base.Image;
                base.Image = value;
                refreshWidth();
                // A new Image after a theme image was set: reuse the theme image cached for it, or
                // else cache the current theme image under the old image and clear it until
                // SetThemeImage is called again.
                if (ThemeImage != null && value != null)
                {
                    // Trace: Image A with theme image TA is cached as A→TA. Setting B finds no
                    // entry, so ThemeImage becomes null. SetThemeImage(TB) then caches B→TB, and
                    // setting A again restores TA from the cache.
                    if (themeImageCache.ContainsKey(value))
                    {
                        ThemeImage = themeImageCache[value];
                        return;
                    }
                    else
                    {
                        if (oldImage != null && !themeImageCache.ContainsKey(oldImage)) themeImageCache.Add(oldImage, ThemeImage);
                        ThemeImage = null;
                    }
                }
            } 
        }


        /// <summary>
        /// Maps each normal image to the first theme image recorded for it. Entries are never
        /// removed before Dispose.
        /// </summary>
        private Dictionary<Image, Image> themeImageCache = new Dictionary<Image, Image>();

        [DefaultValue(true)]
        public bool AutoWidth { get; set; } = true;

        /// <summary>
        /// When true, ROUNDED drawing passes ControlUtils.applyOverrideColor(BackColor) to the
        /// helper; otherwise it passes null.
        /// </summary>
        [DefaultValue(false)]
        public bool UseBackColor { get; set; }

        [DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBToolStripLabel()
        {
            helper = new ObvoNix.Util.ToolStripButtonHelper(this, false);
            // The label puts its helper in the HOVER state once, and nothing in this class changes
            // it afterward.
            helper.state = ControlUtils.State.HOVER;
        }

        protected override void Dispose(bool disposing)
        {
            helper.Dispose();
            // Runs whatever the disposing flag is. A theme image that is the current Image is
            // skipped because the item still shows it; ?. allows for null entries cached by
            // SetThemeImage(null).
            foreach (Image img in themeImageCache.Values)
            {
                if (img != Image)
                {
                    img?.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            System.Drawing.Size preferredSize = base.GetPreferredSize(proposedSize);
            if (AutoSize)
            {
                // Only the width is replaced; the height comes from the base calculation.
                preferredSize.Width = ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
            }
            return preferredSize;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // From this point on, refreshWidth may set Width. Earlier calls, for example from
            // setters during construction, are no-ops.
            initialized = true;
            refreshWidth();
        }

        private void refreshWidth()
        {
            // AutoSize takes precedence, since sizing then goes through GetPreferredSize.
            if (!AutoWidth || AutoSize || !initialized)
                return;

            Width = ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With a custom renderer, CustomDrawType is ignored and the base painting is used.
            if (ToolStripManager.RenderMode == ToolStripManagerRenderMode.Custom)
            {
                base.OnPaint(e);
                return;
            }
            switch (CustomDrawType)
            {
                case ControlUtils.OwnerDrawType.DISABLED:
                    base.OnPaint(e);
                    break;
                case ControlUtils.OwnerDrawType.ROUNDED:
                    helper.drawRoundedButton(e, UseBackColor ? ControlUtils.applyOverrideColor(BackColor) : null);
                    break;
                case ControlUtils.OwnerDrawType.FILL_BY_IMAGE:
                    helper.drawFillImage(e);
                    break;
            }
        }

        public Image GetThemeImage()
        {
            // The designer sees the normal Image, because SetThemeImage never stores anything in
            // design mode.
            return DesignMode ? Image : ThemeImage;
        }

        public void SetThemeImage(System.Drawing.Image image)
        {
            if (DesignMode)
                return;

            // A null Image is not cached. Only the first theme image for an image is cached; later
            // calls still update ThemeImage.
            if (Image != null && !themeImageCache.ContainsKey(Image))
            {
                // A null Image is not used as a key; ThemeImage is still updated below.
                themeImageCache.Add(Image, image);
            }
            ThemeImage = image;
        }
    }
}
