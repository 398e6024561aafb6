/*
 * A TextBox that paints a placeholder icon and dimmed placeholder text while it is empty, and a
 * clickable clear icon at its right edge while it holds text. The overlays are drawn straight onto
 * the control in WndProc, just after the native WM_PAINT has run, and OnTextChanged invalidates so
 * they follow every text change. OnMouseMove records in onMouseClearButton whether the pointer is
 * over the clear icon, and OnMouseDown reads that flag, so a click clears the text only after a
 * move has set it. Theme colors are applied in the constructor and again in EndInit, after
 * designer-set properties; wheel messages can be passed to the parent instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using ObvoNix.Util;

namespace ObvoNix
{
    public class SBTextBox : TextBox, ISupportInitialize
    {
        /// <summary>
        /// Set by OnMouseMove, reset by OnMouseLeave and read by OnMouseDown. It stays false
        /// whenever ClearIcon is null, so clicks then never clear the text.
        /// </summary>
        private bool onMouseClearButton;

        /// <summary>
        /// Gap in pixels between the clear icon and the right edge. The hit test and the drawing
        /// both use it, so the clickable area lines up with the drawn icon.
        /// </summary>
        private const int CLEAR_ICON_OFFSET = 2;

        [Browsable(true)]
        [Category("Additional")]
        [Description("ホイールによるスクロールイベントを無視するかどうかを設定します")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IgnoreMouseWheel { get; set; }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンを指定すると、テキスト未入力の場合に表示されます。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Bitmap PlaceholderIcon { get; set; }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンを指定すると、テキスト入力済みの場合に、テキストをクリアするボタンとして表示されます。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Bitmap ClearIcon { get; set; }

        /// <summary>
        /// Used as the top edge of both the placeholder icon and the clear icon.
        /// </summary>
        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンの描画開始Yを指定できます。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int IconY { get; set; }

        /// <summary>
        /// Offsets only the placeholder icon, and through it the start of the placeholder text. The
        /// clear icon is anchored to the right edge instead.
        /// </summary>
        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンの描画開始Xを指定できます。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(0)]
        public int IconX { get; set; }

        [Browsable(true)]
        [Category("Additional")]
        [Description("文字列を指定すると、テキスト未入力の場合に表示されます。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PlaceholderText { get; set; }

        /// <summary>
        /// The initializer runs before the constructor body, so the constructor always sees true. A
        /// designer value of false takes effect only in EndInit.
        /// </summary>
        [DefaultValue(true)]
        public bool UseThemeColor { get; set; } = true;

        /// <summary>
        /// Shared by every instance. Color.Empty means unset: the constructor then keeps the stock
        /// BackColor, and EndInit falls back to ControlUtils.DefaultBackColor.
        /// </summary>
        public static Color sDefaultBackColor { get; set; }

        public SBTextBox()
        {
            this.ForeColor = ControlUtils.DefaultForeColor;
            if (!sDefaultBackColor.IsEmpty)
            {
                BackColor = sDefaultBackColor;
            }

            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode)
            {
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ClearIcon != null)
            {
                // Only X is tested, across the full height. With Width 120 and a 16 px icon, X
                // must be over 102. Empty text never counts as being on the button.
                bool isOnClearButton = (Text.Length > 0 && e.Location.X > Width - ClearIcon.Width - CLEAR_ICON_OFFSET);

                onMouseClearButton = isOnClearButton;

                Cursor = this.onMouseClearButton ? Cursors.Hand : Cursors.IBeam;
            }

        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            if (ClearIcon != null)
            {
                onMouseClearButton = false;
                // Leaving the control clears the flag, so a later click that arrives without a
                // move cannot clear the text.
                Cursor = Cursors.Default;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (onMouseClearButton)
            {
                // The assignment raises OnTextChanged, whose Invalidate removes the clear icon on
                // the next paint.
                Text = "";
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            // The overlays are only drawn during WM_PAINT. Without this repaint the clear icon or
            // placeholder would stay as it was before the edit.
            Invalidate();
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0xf) // WM_PAINT
            {
                // The native paint runs first so that the overlay is drawn on top of it.
                base.WndProc(ref m);
                using (Graphics g = CreateGraphics())
                {
                    // The placeholder is shown only when the box is enabled, editable and
                    // unfocused. The clear icon below ignores all three conditions.
                    if (Enabled && !ReadOnly && !Focused)
                    {
                        if (PlaceholderIcon != null || !string.IsNullOrEmpty(PlaceholderText))
                        {
                            if (TextLength == 0)
                            {
                                // Covers the native output with BackColor before the placeholder
                                // is drawn.
                                g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

                                int startX = 0;
                                if (PlaceholderIcon != null)
                                {
                                    Image img = PlaceholderIcon;
                                    g.DrawImage(img, IconX, IconY, img.Width, img.Height);
                                    // The text starts after the icon. For example, IconX 4 and a
                                    // 16 px icon give startX 20, and the string is drawn at X 21.
                                    startX = img.Width + IconX;
                                }

                                // Each channel is the mean of ForeColor and BackColor. Halving
                                // before adding keeps the sum at or below 254, inside the 0 to 255
                                // range. Black on opaque white gives alpha 254 and RGB 127, a mid
                                // gray.
                                Color col = Color.FromArgb(
                                    (ForeColor.A >> 1) + (BackColor.A >> 1),
                                    (ForeColor.R >> 1) + (BackColor.R >> 1),
                                    (ForeColor.G >> 1) + (BackColor.G >> 1),
                                    (ForeColor.B >> 1) + (BackColor.B >> 1)
                                );
                                g.DrawString(PlaceholderText, Font, new SolidBrush(col), startX + 1, 1);
                            }
                        }
                    }
                    if (ClearIcon != null)
                    {
                        if (Text.Length > 0)
                        {
                            Image img = ClearIcon;
                            // Uses the same X formula as the hit test in OnMouseMove.
                            g.DrawImage(img, Width - img.Width - CLEAR_ICON_OFFSET, IconY, img.Width, img.Height);
                        }
                    }
                }
                // Returning here skips the base.WndProc call at the end, which would otherwise
                // pass WM_PAINT to the native control a second time.
                return;
            }
            else if ((m.Msg == 0x20a) && IgnoreMouseWheel) // WM_MOUSEWHEEL
            {
                // The parent's window gets the wheel message in place of this box, which never
                // sees it.
                SendMessage(this.Parent.Handle, m.Msg, m.WParam, m.LParam);
                return;
            }
            base.WndProc(ref m);
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Runs after the designer has assigned properties, so the theme colors set here replace
        /// designer-set ones.
        /// </summary>
        public void EndInit()
        {
            if (ControlUtils.UseThemeColor && UseThemeColor && !this.DesignMode)
            {
                // Only a fully opaque BackColor is replaced; one with partial alpha is kept.
                if (BackColor.A == 255)
                {
                    BackColor = sDefaultBackColor.IsEmpty ? ControlUtils.DefaultBackColor : sDefaultBackColor;
                    // Marks the control with UseThemeColorTag.UnUse only when a shared default
                    // exists and no Tag is set, so an existing Tag is never overwritten.
                    if (!sDefaultBackColor.IsEmpty && this.Tag == null)
                    {
                        this.Tag = ControlUtils.UseThemeColorTag.UnUse;
                    }
                }
                ForeColor = ControlUtils.FORE_COLOR;
            }
        }

    }
}
