/*
 * A ToolStrip that applies a shared theme renderer and theme colors, converts drop-down item
 * images once, and adjusts two window messages. The constructor picks the theme renderer, and
 * EndInit sets colors and turns on RemoveHilite. ApplyThemeImage, also used by SBMenuStrip,
 * replaces each drop-down item's image with a converted one and records the item in a list.
 * WndProc keeps a click from being discarded on activation and, after each paint, covers the
 * strip's bottom and right edges with the back color.
 */
using ObvoNix.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix {
    public class SBToolStrip : ToolStrip, System.ComponentModel.ISupportInitialize {
        protected const int WM_MOUSEACTIVATE = 0x0021;
        protected const int MA_ACTIVATEANDEAT = 0x0002;
        protected const int MA_NOACTIVATE = 0x0003;
        protected const int WM_PAINT = 0xF;
        /// <summary>
        /// Shared by every SBToolStrip and SBMenuStrip; an empty color means the theme default is
        /// used instead.
        /// </summary>
        static public Color sDefaultBackColor { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool RemoveHilite { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool KeepBackColor { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        private List<ToolStripItem> _items = new List<ToolStripItem>();

        public SBToolStrip() {
            if (ObvoNix.Util.ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (ObvoNix.Util.ControlUtils.GetThemeRenderer != null)
                    Renderer = (ToolStripRenderer)ObvoNix.Util.ControlUtils.GetThemeRenderer();
            }
        }

        public void BeginInit() {
        }

        public void EndInit() {
            if (ObvoNix.Util.ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (BackColor.A == 255) {
                    BackColor = sDefaultBackColor.IsEmpty ? ObvoNix.Util.ControlUtils.DefaultBackColor : sDefaultBackColor;
                    if (!sDefaultBackColor.IsEmpty && Tag == null) Tag = ObvoNix.Util.ControlUtils.UseThemeColorTag.UnUse;
                }
                ForeColor = ObvoNix.Util.ControlUtils.FORE_COLOR;
                RemoveHilite = true;

                foreach (var item in this.Items) {
                    if (item is ToolStripDropDownItem menuItem) ApplyThemeImage(menuItem, _items);
                }
            }
        }

        internal static void ApplyThemeImage(ToolStripDropDownItem dditem, List<ToolStripItem> items) {
                    // Children are converted first, depth first, before the item itself.
                    foreach (var item in dditem.DropDownItems) {
                        if (item is ToolStripDropDownItem ddi) ApplyThemeImage(ddi, items);
                    }

            if (dditem.Image != null) {
                // SBToolStripMenuItem items and items already in the list keep their image.
                if (dditem is SBToolStripMenuItem) return;
                if (items.Contains(dditem)) return;

                var bmp = ObvoNix.Util.ControlUtils._CreateMultiplyGrayScaleImage(dditem.Image);
                if (bmp != null) {
                    // The original image is disposed only once a converted one exists; if
                    // conversion returns null, the item keeps its image and is not recorded.
                    dditem.Image.Dispose();
                    dditem.Image = bmp;
                    items.Add(dditem);
                }
            }
        }

        protected override void OnItemAdded(ToolStripItemEventArgs e) {
            base.OnItemAdded(e);
            if (ObvoNix.Util.ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                if (e.Item is ToolStripDropDownItem dditem) ApplyThemeImage(dditem, _items);
            }
        }
        protected override void OnItemRemoved(ToolStripItemEventArgs e) {
            base.OnItemRemoved(e);
            if (ObvoNix.Util.ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode) {
                // Dropping a removed item keeps the list to items still on the strip.
                _items.Remove(e.Item);
            }
        }

        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);

            if (m.Msg == WM_MOUSEACTIVATE) {
                // Replacing activate-and-eat with no-activate lets the click on an inactive window
                // reach the strip item instead of being discarded.
                if (m.Result == (IntPtr)MA_ACTIVATEANDEAT)
                    m.Result = (IntPtr)MA_NOACTIVATE;
            }

            // This runs after base painting. With Width 200 and Height 25 it fills (0,23,200,2)
            // and (198,0,2,25), covering the two-pixel bottom and right edges the renderer drew.
            if (m.Msg == WM_PAINT && RemoveHilite) {
                using (Graphics graphics = Graphics.FromHwnd(Handle)) {
                    using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(BackColor)) {
                        Rectangle r = new Rectangle(0, Height - 2, Width, 2);
                        graphics.FillRectangle(brush, r);
                        r = new Rectangle(Width - 2, 0, 2, Height);
                        graphics.FillRectangle(brush, r);
                    }
                }
            }
        }
    }
}
