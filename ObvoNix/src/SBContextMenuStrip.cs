/*
 * Themes a context menu. The constructor applies the user font and, when available, the theme
 * renderer. EndInit then sets colors and themed images on the drop-down items already present.
 * OnItemAdded and OnItemRemoved keep the images in step as items change later. Every call to
 * SBToolStrip.ApplyThemeImage receives the shared _items list, and removed items are taken out of
 * that list.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using ObvoNix.Util;
using ObvoNix;

namespace ObvoNix
{
    public class SBContextMenuStrip : ContextMenuStrip, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// Created in the constructor and used there to apply the user font to this strip.
        /// </summary>
        private UserFontApplier fontApply;

        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        /// <summary>
        /// Passed to every SBToolStrip.ApplyThemeImage call. This class itself only removes entries
        /// from it, in OnItemRemoved.
        /// </summary>
        private List<ToolStripItem> _items = new List<ToolStripItem>();

        public SBContextMenuStrip(IContainer components) : base(components)
        {
            fontApply = new UserFontApplier();
            fontApply.setControlFont(this);

            // GetThemeRenderer is null-checked and then invoked, and its result is cast to
            // ToolStripRenderer. With no renderer available, the default rendering stays.
            if (ControlUtils.UseThemeColor && UseThemeColor && !DesignMode && ControlUtils.GetThemeRenderer != null)
            {
                this.Renderer = (ToolStripRenderer)ControlUtils.GetThemeRenderer();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            if (ControlUtils.UseThemeColor && UseThemeColor && !DesignMode)
            {
                // Only an opaque back color is replaced. Colors with alpha below 255 keep their
                // designer value.
                if (BackColor.A == 255)
                {
                    // The shared SBToolStrip default is used here, not the SBTextBox one used by
                    // SBComboBox.
                    BackColor = SBToolStrip.sDefaultBackColor.IsEmpty ? ControlUtils.DefaultBackColor : SBToolStrip.sDefaultBackColor;
                    if (!SBToolStrip.sDefaultBackColor.IsEmpty && Tag == null)
                    {
                        Tag = ControlUtils.UseThemeColorTag.UnUse;
                    }
                }

                ForeColor = ControlUtils.FORE_COLOR;

                // Only ToolStripDropDownItem entries get theme images. Separators and other item
                // types are skipped.
                foreach (var item in Items)
                {
                    if (item is ToolStripDropDownItem toolStripDropDownItem)
                    {
                        SBToolStrip.ApplyThemeImage(toolStripDropDownItem, _items);
                    }
                }

                // The renderer is assigned again once the designer properties are in place.
                if (ControlUtils.GetThemeRenderer != null)
                {
                    this.Renderer = (ToolStripRenderer)ControlUtils.GetThemeRenderer();
                }
            }
        }

        /// <summary>
        /// Items added after construction get the same image theming. The base call runs first, so
        /// the item is already in Items.
        /// </summary>
        protected override void OnItemAdded(ToolStripItemEventArgs e)
        {
            base.OnItemAdded(e);

            if (ControlUtils.UseThemeColor && UseThemeColor && !DesignMode)
            {
                if (e.Item is ToolStripDropDownItem toolStripDropDownItem)
                {
                    SBToolStrip.ApplyThemeImage(toolStripDropDownItem, _items);
                }
            }
        }

        protected override void OnItemRemoved(ToolStripItemEventArgs e)
        {
            base.OnItemRemoved(e);

            if (ControlUtils.UseThemeColor && UseThemeColor && !DesignMode)
            {
                // Items are removed only under the same condition that passed them to
                // ApplyThemeImage.
                _items.Remove(e.Item);
            }
        }
    }
}
