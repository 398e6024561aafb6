/*
 * Paints a radio button as a flat circle with hover feedback, while the Button appearance keeps
 * the stock painting. Mouse enter and leave set inHovering and invalidate, and OnPaint reads it to
 * size the inner dot or add a faint hover disc.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ObvoNix.Util;

namespace ObvoNix {
    public class SBRadioButton : RadioButton {

        bool inHovering;

        protected override void OnMouseEnter(EventArgs eventargs) {
            base.OnMouseEnter(eventargs);
            inHovering = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs eventargs) {
            base.OnMouseLeave(eventargs);
            inHovering = false;
            Invalidate();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pevent) {
            if (Appearance == Appearance.Button) {
                base.OnPaint(pevent);
                return;
            }
            // Base painting is skipped, so the whole control is cleared with BackColor first.
            Graphics gr = pevent.Graphics;
            gr.Clear(BackColor);
            gr.SmoothingMode = SmoothingMode.AntiAlias;

            // An 11-pixel circle at the left edge, centered vertically; for Height 17, y = (17 -
            // 11) / 2 = 3.
            int r = 11;
            int x = 0;
            int y = (Height - r) / 2;

            // A ControlText disc one pixel larger and offset half a pixel is drawn first; the fill
            // over it leaves a thin outline.
            using (SolidBrush b = new SolidBrush(SystemColors.ControlText)) {
                gr.FillEllipse(b, new RectangleF(x - .5F, y - .5F, r + 1, r + 1));
            }
            if (Checked) {
                using (SolidBrush b = new SolidBrush(SystemColors.Highlight)) {
                    gr.FillEllipse(b, x, y, r, r);
                }

                // The HighlightText dot grows from 5 to 7 pixels on hover and is centered by
                // offsetting (11 - 5) / 2 = 3 pixels.
                int r2 = inHovering ? 7 : 5;
                int a2 = x + (r - r2) / 2;
                int b2 = y + (r - r2) / 2;
                using (SolidBrush b = new SolidBrush(SystemColors.HighlightText)) {
                    gr.FillEllipse(b, a2, b2, r2, r2);
                }
            }
            else {
                using (SolidBrush b = new SolidBrush(SystemColors.Window)) {
                    gr.FillEllipse(b, x, y, r, r);
                }
                if (inHovering) {
                    int r2 = 9;
                    int a2 = x + (r - r2) / 2;
                    int b2 = y + (r - r2) / 2;
                    // Alpha 16 gives a faint ControlText tint as hover feedback.
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(16, SystemColors.ControlText))) {
                        gr.FillEllipse(b, a2, b2, r2, r2);
                    }
                }
            }

            // Text starts 3 pixels past the circle, at x = 14, on one line, vertically centered.
            int textX = x + r + 3;
            int textY = 0;
            Rectangle textRectangle = new Rectangle(textX, textY, Width - textX, Height);
            var flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            // Disabled text uses the theme color when ControlUtils.UseThemeColor is on, otherwise
            // GrayText.
            TextRenderer.DrawText(gr, Text, Font, textRectangle, Enabled ? ForeColor : ControlUtils.UseThemeColor ? ControlUtils.DefaultDisabledColor : SystemColors.GrayText, flags);
        }

    }
}
