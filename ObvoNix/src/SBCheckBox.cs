/*
 * A check box that can paint itself in a themed style instead of using the stock look. EndInit
 * applies theme colors once the designer has finished setting properties. The mouse overrides
 * record the pointer state in a shared field and repaint. OnPaint reads that field, together with
 * Checked and Enabled, to pick the glyph it draws. Owner drawing is used only when the global
 * theme switch and UseOwnerDraw are both on and Appearance is not Button.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using static ObvoNix.Util.ControlUtils;

namespace ObvoNix
{
    [SuppressMessage("Major Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "<保留>")]
    [SuppressMessage("Minor Code Smell", "S3881:\"IDisposable\" should be implemented correctly", Justification = "<保留>")]
    public class SBCheckBox : System.Windows.Forms.CheckBox, ISupportInitialize
    {
        /// <summary>
        /// Pointer state, written by the four mouse overrides and read by OnPaint to choose between
        /// the normal, hot and pressed glyphs. It starts at the enum's default value until the
        /// first mouse event.
        /// </summary>
        State state;

        [DefaultValue(false)]
        public bool UseOwnerDraw { get; set; }

        [DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        public SBCheckBox()
        {
        }

        public void BeginInit()
        {
            // Nothing is prepared before initialization; all theme work happens in EndInit, after
            // the designer has set the properties.
            return;
        }

        public void EndInit()
        {
            // Colors are replaced only when the global switch and this control's own UseThemeColor
            // are both true, and never in the designer.
            if (Util.ControlUtils.UseThemeColor && UseThemeColor && !DesignMode)
            {
                // Only a fully opaque BackColor is swapped for the theme color, so a translucent
                // or transparent background set on the control is kept.
                if (BackColor.A == 255)
                {
                    BackColor = Util.ControlUtils.DefaultBackColor;
                }

                ForeColor = FORE_COLOR;
            }
        }

        protected override void OnMouseEnter(System.EventArgs eventargs)
        {
            base.OnMouseEnter(eventargs);
            state = State.HOVER;
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs eventargs)
        {
            base.OnMouseLeave(eventargs);
            state = State.NORMAL;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            state = State.MOUSEDOWN;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            // Releasing the button returns to NORMAL, not HOVER, so the hot glyph shows again only
            // after the next MouseEnter.
            state = State.NORMAL;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // In any of these cases the base CheckBox paints itself and the owner-drawn code below
            // never runs.
            if (!Util.ControlUtils.UseThemeColor || !UseOwnerDraw || Appearance == System.Windows.Forms.Appearance.Button)
            {
                base.OnPaint(e);
                return;
            }

            // CheckBox 背景（外枠）
            Graphics g = e.Graphics;
            // The whole client area is filled with BackColor first, so no earlier paint shows
            // through around the glyph and the text.
            g.Clear(BackColor);

            // Check外枠
            int x = 1;
            int y = 4;
            int size = 13;
            // The glyph is fixed at 13×13 pixels with its top-left at (1,4), whatever the font or
            // control height.
            System.Drawing.Rectangle checkRect = new System.Drawing.Rectangle(x, y, size, size);
            System.Windows.Forms.VisualStyles.CheckBoxState checkState;
            // Disabled takes precedence over the mouse state, so a disabled box never shows the
            // hot or pressed glyph. An Indeterminate CheckState also reports Checked as true, so
            // it takes this checked branch.
            if (Checked)
            {
                if (!Enabled)
                {
                    checkState = System.Windows.Forms.VisualStyles.CheckBoxState.CheckedDisabled;
                }
                else
                {
                    checkState = state switch
                    {
                        State.NORMAL => System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal,
                        State.HOVER => System.Windows.Forms.VisualStyles.CheckBoxState.CheckedHot,
                        State.MOUSEDOWN => System.Windows.Forms.VisualStyles.CheckBoxState.CheckedPressed,
                        _ => System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal,
                    };
                }
            }
            else
            {
                if (!Enabled)
                {
                    checkState = System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled;
                }
                else
                {
                    checkState = state switch
                    {
                        State.NORMAL => System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal,
                        State.HOVER => System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedHot,
                        State.MOUSEDOWN => System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedPressed,
                        _ => System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal,
                    };
                }
            }

            System.Windows.Forms.CheckBoxRenderer.DrawCheckBox(g, checkRect.Location, checkState);

            if (!string.IsNullOrEmpty(Text))
            {
                // Worked example: textX = 1 + 13 + 1 = 15 and textY = 1, so the text rectangle is
                // Width − 16 wide and Height − 5 high.
                int textX = x + size + 1;
                int textY = x;
                System.Drawing.Rectangle textRect = new System.Drawing.Rectangle(textX, textY, Width - textX - x, Height - textY - y);

                // SingleLine keeps the text on one line even if it contains line breaks.
                TextFormatFlags f = TextFormatFlags.SingleLine;

                if (Enabled)
                {
                    System.Windows.Forms.TextRenderer.DrawText(g, Text, Font, textRect, ForeColor, f);
                }
                else
                {
                    // Disabled text is drawn in the fixed color RGB(91,91,89) rather than a color
                    // derived from ForeColor.
                    System.Drawing.Color fore = System.Drawing.Color.FromArgb(91, 91, 89);
                    System.Windows.Forms.TextRenderer.DrawText(g, Text, Font, textRect, fore, f);
                }
            }

            if (Focused && ShowFocusCues)
            {
                // The focus rectangle covers the whole client area, not only the text.
                System.Windows.Forms.ControlPaint.DrawFocusRectangle(g, ClientRectangle);
            }
        }
    }
}
