/*
 * A ToolStripSplitButton that owner-draws itself through a ToolStripButtonHelper according to
 * UseOwnerDraw. It keeps its width fitted to its content and remembers a theme image for each
 * normal image. In ROUNDED mode the helper's drop-down drawing receives DisplayCheckMark and
 * OverrideMenuIcon. The Text, Image and UseOwnerDraw setters call refreshWidth, which acts only
 * after the first OnLayout, with AutoWidth on and AutoSize off. SetThemeImage fills
 * themeImageCache under the current Image, and the Image setter uses it to bring back the matching
 * theme image.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using ObvoNix.Util;
using System.Drawing;

namespace ObvoNix
{
    public class SBToolstripSplitButton : ToolStripSplitButton, IToolStripItem
    {
        private ToolStripButtonHelper helper;
        private bool initialized = false;
        private bool displayCheckMark = false;
        /// <summary>
        /// Returned by GetThemeImage outside design mode. It is null until SetThemeImage runs, and
        /// again after an Image change finds no cached entry.
        /// </summary>
        private Image ThemeImage;

        [DefaultValue(typeof(ControlUtils.OwnerDrawType), "ROUNDED")]
        public ControlUtils.OwnerDrawType UseOwnerDraw
        {
            get
            {
                return useOwnerDraw;
            }
            set
            {
                useOwnerDraw = value;
                refreshWidth();
            }
        }
        private ControlUtils.OwnerDrawType useOwnerDraw = ControlUtils.OwnerDrawType.ROUNDED;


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

        public override Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                // The outgoing image is kept because it becomes the cache key for the current
                // theme image.
                Image oldImage = base.Image;
                base.Image = value;
                refreshWidth();
                // A new Image after a theme image was set: reuse the theme image cached for it, or
                // else cache the current one under the old image and clear it until SetThemeImage
                // is called again.
                if (ThemeImage != null && value != null)
                {
                    // Trace: with A→TA cached, setting B clears ThemeImage. After
                    // SetThemeImage(TB), switching back to A restores TA.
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
        /// Maps each normal image to the first theme image recorded for it. Entries are kept until
        /// Dispose.
        /// </summary>
        private Dictionary<Image, Image> themeImageCache = new Dictionary<Image, Image>();
        /// <summary>
        /// Forwards to the helper, so the helper holds the only copy of the state.
        /// </summary>
        private ControlUtils.State state { get { return helper.state; } set { helper.state = value; } }
        public bool DisplayCheckMark
        {
            get
            {
                return displayCheckMark;
            }
            set
            {
                displayCheckMark = value;
                // Repaints at once because the check mark is part of the owner-drawn face.
                // OverrideMenuIcon has no such repaint when it is set.
                this.Invalidate();
            }
        }
        public bool OverrideMenuIcon { get; set; }

        public bool AutoWidth { get; set; } = true;

        [DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBToolstripSplitButton() : base()
        {
            // Unlike the label, the split button creates its helper with true and leaves its state
            // unset.
            helper = new ToolStripButtonHelper(this, true);
        }

        protected override void Dispose(bool disposing)
        {
            helper.Dispose();
            // Runs whatever the disposing flag is. The current Image is skipped because the button
            // still shows it; ?. covers null theme images cached by SetThemeImage(null).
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
                // Only the width comes from the helper; the height stays the base value.
                preferredSize.Width = ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
            }
            return preferredSize;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Enables refreshWidth; width changes requested before the first layout are ignored.
            initialized = true;
            refreshWidth();
        }

        private void refreshWidth()
        {
            // AutoSize takes precedence, since GetPreferredSize then supplies the width.
            if (!AutoWidth || AutoSize || !initialized)
                return;

            Width = ToolStripButtonHelper.GetAutoWidthImpl(DisplayStyle, Image, Text, Font);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A custom renderer overrides UseOwnerDraw completely.
            if (ToolStripManager.RenderMode == ToolStripManagerRenderMode.Custom)
            {
                base.OnPaint(e);
                return;
            }
            switch (UseOwnerDraw)
            {
                case ControlUtils.OwnerDrawType.DISABLED:
                    base.OnPaint(e);
                    break;
                case ControlUtils.OwnerDrawType.ROUNDED:
                    helper.drawRoundedButtonForDropDownItem(e, DisplayCheckMark, OverrideMenuIcon);
                    break;
                case ControlUtils.OwnerDrawType.FILL_BY_IMAGE:
                    helper.drawFillImage(e);
                    break;
            }
        }
        public Image GetThemeImage()
        {
            // The designer gets the normal Image, because SetThemeImage stores nothing in design
            // mode.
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
                // A null Image is never a key; ThemeImage is still updated below.
                themeImageCache.Add(Image, image);
            }
            ThemeImage = image;
        }

    }
}
