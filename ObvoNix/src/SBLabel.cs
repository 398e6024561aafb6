/*
 * Label that takes the shared theme colors after designer initialization when theming is on. When
 * owner drawing is also on and the label is disabled, it paints its own text in
 * ControlUtils.DISABLED_COLOR. That custom painting mirrors the base label's alignment, mnemonic,
 * ellipsis and right-to-left settings through either GDI+ DrawString or TextRenderer.
 * UseCompatibleTextRendering chooses between the two, and the constructor ties it to the same
 * static default as UseOwnerDraw.
 */
using ObvoNix.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix
{
	public class SBLabel : Label, ISupportInitialize
	{
		[DefaultValue(false)]
		public bool UseOwnerDraw {
			get;
			set;
		}

		[DefaultValue(true)]
		public bool UseThemeColor {
			get;
			set;
		} = true;

		/// <summary>
		/// Read in each constructor, so it affects only labels created afterwards.
		/// </summary>
		public static bool sUseOwnerDrawDefault = false;

		public SBLabel()
		{
			// Both properties take the static default, so an owner-drawn label starts on the
			// DrawString path and any other label on the TextRenderer path, until either property
			// is set separately.
			base.UseCompatibleTextRendering = (this.UseOwnerDraw = SBLabel.sUseOwnerDrawDefault);
		}

		public void BeginInit()
		{
		}

		/// <summary>
		/// Runs after the designer has set properties, so the theme colors override values assigned
		/// there. Only a fully opaque back color (alpha 255) is replaced, so transparent or
		/// translucent backgrounds are kept.
		/// </summary>
		public void EndInit()
		{
			if (ControlUtils.UseThemeColor && this.UseThemeColor && !base.DesignMode) {
				if (base.BackColor.A == 255) {
					base.BackColor = ControlUtils.DefaultBackColor;
				}
				base.ForeColor = ControlUtils.FORE_COLOR;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Custom painting runs only when the global theme switch and UseOwnerDraw are both on
			// and the label is disabled; every other case uses the base label painting.
			if (!ControlUtils.UseThemeColor || !this.UseOwnerDraw || base.Enabled) {
				base.OnPaint(e);
				return;
			}
			Graphics graphics = e.Graphics;
			// Only an opaque color is cleared, so a translucent or transparent back color is left
			// unpainted here.
			if (base.BackColor.A == 255) {
				graphics.Clear(base.BackColor);
			}
			// With no text, only the background is drawn.
			if (string.IsNullOrEmpty(base.Text)) {
				return;
			}
			// The text area is the client area minus padding, clamped at zero. A 100x20 client
			// with padding 3 on every side gives (3, 3, 94, 14); padding larger than the client
			// gives zero width or height.
			Rectangle clientRectangle = new Rectangle(base.Padding.Left, base.Padding.Top, Math.Max(0, base.ClientSize.Width - base.Padding.Left - base.Padding.Right), Math.Max(0, base.ClientSize.Height - base.Padding.Top - base.Padding.Bottom));
			// In right-to-left layout the horizontal part of the alignment is mirrored, so TopLeft
			// becomes TopRight.
			ContentAlignment align = base.RtlTranslateContent(this.TextAlign);
			Color foreColor = base.Enabled ? base.ForeColor : ControlUtils.DISABLED_COLOR;
			if (base.UseCompatibleTextRendering) {
				using (StringFormat stringFormat = new StringFormat()) {
					stringFormat.Trimming = (this.AutoEllipsis ? StringTrimming.EllipsisCharacter : StringTrimming.None);
					stringFormat.HotkeyPrefix = (this.UseMnemonic ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.Hide);
					if (base.RightToLeft == RightToLeft.Yes) {
						stringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
					}
					// Alignment sets the horizontal position and LineAlignment the vertical one.
					// Near, Center and Far map the Left/Top, Center/Middle and Right/Bottom parts
					// of the content alignment.
					switch (align) {
					case ContentAlignment.TopLeft:
						stringFormat.Alignment = StringAlignment.Near;
						stringFormat.LineAlignment = StringAlignment.Near;
						break;
					case ContentAlignment.TopCenter:
						stringFormat.Alignment = StringAlignment.Center;
						stringFormat.LineAlignment = StringAlignment.Near;
						break;
					case ContentAlignment.TopRight:
						stringFormat.Alignment = StringAlignment.Far;
						stringFormat.LineAlignment = StringAlignment.Near;
						break;
					case ContentAlignment.MiddleLeft:
						stringFormat.Alignment = StringAlignment.Near;
						stringFormat.LineAlignment = StringAlignment.Center;
						break;
					case ContentAlignment.MiddleCenter:
						stringFormat.Alignment = StringAlignment.Center;
						stringFormat.LineAlignment = StringAlignment.Center;
						break;
					case ContentAlignment.MiddleRight:
						stringFormat.Alignment = StringAlignment.Far;
						stringFormat.LineAlignment = StringAlignment.Center;
						break;
					case ContentAlignment.BottomLeft:
						stringFormat.Alignment = StringAlignment.Near;
						stringFormat.LineAlignment = StringAlignment.Far;
						break;
					case ContentAlignment.BottomCenter:
						stringFormat.Alignment = StringAlignment.Center;
						stringFormat.LineAlignment = StringAlignment.Far;
						break;
					case ContentAlignment.BottomRight:
						stringFormat.Alignment = StringAlignment.Far;
						stringFormat.LineAlignment = StringAlignment.Far;
						break;
					}
					using (SolidBrush solidBrush = new SolidBrush(foreColor)) {
						graphics.DrawString(base.Text, base.Font, solidBrush, clientRectangle, stringFormat);
						return;
					}
				}
			}
			// WordBreak wraps long text onto further lines, and the two Preserve flags keep the
			// current clip and translation of the Graphics while drawing.
			TextFormatFlags textFormatFlags = TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform;
			if (!this.UseMnemonic) {
				textFormatFlags |= TextFormatFlags.NoPrefix;
			}
			if (this.AutoEllipsis) {
				textFormatFlags |= TextFormatFlags.EndEllipsis;
			}
			if (base.RightToLeft == RightToLeft.Yes) {
				textFormatFlags |= TextFormatFlags.RightToLeft;
			}
			// Left and top are TextRenderer's defaults, so TopLeft adds nothing and each other
			// case adds only its non-default parts.
			switch (align) {
			case ContentAlignment.TopLeft:
				textFormatFlags |= TextFormatFlags.Default;
				break;
			case ContentAlignment.TopCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter;
				break;
			case ContentAlignment.TopRight:
				textFormatFlags |= TextFormatFlags.Right;
				break;
			case ContentAlignment.MiddleLeft:
				textFormatFlags |= TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.MiddleCenter:
				textFormatFlags |= (TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				break;
			case ContentAlignment.MiddleRight:
				textFormatFlags |= (TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
				break;
			case ContentAlignment.BottomLeft:
				textFormatFlags |= TextFormatFlags.Bottom;
				break;
			case ContentAlignment.BottomCenter:
				textFormatFlags |= (TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter);
				break;
			case ContentAlignment.BottomRight:
				textFormatFlags |= (TextFormatFlags.Bottom | TextFormatFlags.Right);
				break;
			}
			TextRenderer.DrawText(graphics, base.Text, base.Font, clientRectangle, foreColor, textFormatFlags);
		}
	}
}
