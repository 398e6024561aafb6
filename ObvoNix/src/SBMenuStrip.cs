/*
 * A MenuStrip that, when theming is on, takes a renderer from ControlUtils at construction. In
 * EndInit it applies shared back and fore colors and converts the images of its drop-down items
 * through SBToolStrip.ApplyThemeImage. The _items list records which items were already converted,
 * and items added later are converted as they arrive.
 */
using ObvoNix.Util;
using System.Collections.Generic;
using System.Windows.Forms;
using ObvoNix;

namespace ObvoNix {
    public class SBMenuStrip : MenuStrip, System.ComponentModel.ISupportInitialize {
        #region Properties
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;
        #endregion

        /// <summary>
        /// Holds the items whose images ApplyThemeImage has already replaced, so none is converted
        /// twice.
        /// </summary>
        private List<ToolStripItem> _items = new List<ToolStripItem>();

        public SBMenuStrip() {
            // DesignMode is still false inside a constructor because no site is assigned yet, and
            // UseThemeColor still holds its initializer value true here.
            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (ControlUtils.GetThemeRenderer != null) this.Renderer = (ToolStripRenderer)ControlUtils.GetThemeRenderer();
            }
        }

        public void BeginInit() {
        }

        public void EndInit() {
            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (this.BackColor.A == 255) {
                    // The shared SBToolStrip back color wins when it is set; otherwise the theme
                    // default is used.
                    this.BackColor = ObvoNix.SBToolStrip.sDefaultBackColor.IsEmpty ? ControlUtils.DefaultBackColor : ObvoNix.SBToolStrip.sDefaultBackColor;
                    if (!ObvoNix.SBToolStrip.sDefaultBackColor.IsEmpty && this.Tag == null) this.Tag = ControlUtils.UseThemeColorTag.UnUse;
                }
                this.ForeColor = ControlUtils.FORE_COLOR;
                foreach (var item in this.Items) {
                    if (item is ToolStripDropDownItem ddib) SBToolStrip.ApplyThemeImage(ddib, _items);
                }
            }
        }

        protected override void OnItemAdded(ToolStripItemEventArgs e) {
            base.OnItemAdded(e);
            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (e.Item is ToolStripDropDownItem dditem) SBToolStrip.ApplyThemeImage(dditem, _items);
            }
        }
        protected override void OnItemRemoved(ToolStripItemEventArgs e) {
            base.OnItemRemoved(e);
            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                // Dropping a removed item keeps the list to items still on the strip.
                _items.Remove(e.Item);
            }
        }
    }
}
