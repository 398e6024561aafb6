/*
 * Once loaded outside the designer, gives this control the theme back and fore colors and the user
 * font, then applies theme colors to each control returned by ControlUtils.GetAllControlList.
 * Coloring needs both the global ControlUtils.UseThemeColor switch and this instance's
 * UseThemeColor to be true. A control opts out when its Tag holds a UseThemeColorTag other than
 * DEFAULT.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ObvoNix.Util;

namespace ObvoNix {
	public class SBUserControl : UserControl {
		private UserFontApplier fontApply;

		[DefaultValue(true)]
		public bool	UseThemeColor { get; set; } = true;

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Designer instances keep their designed colors and font.
			if (this.DesignMode) {
				return;
			}
			if (ControlUtils.UseThemeColor && UseThemeColor) {
				object	targetTag = this.Tag;
				bool	applyTheme = true;
				if (targetTag is ControlUtils.UseThemeColorTag) {
					var	tagV = (ControlUtils.UseThemeColorTag)targetTag;
					if (tagV != ControlUtils.UseThemeColorTag.DEFAULT) {
						applyTheme = false;
					}
				}
				if (applyTheme) {
					this.BackColor = ControlUtils.DefaultBackColor;
					this.ForeColor = ControlUtils.FORE_COLOR;
				}
			}
			fontApply = new UserFontApplier();
			fontApply.setControlFont(this);

			var	sbUserControlList = ControlUtils.GetAllControlList(this);
			foreach (Control ddc in sbUserControlList) {
				if (ControlUtils.UseThemeColor && UseThemeColor) {
					object	targetTag = ddc.Tag;
					if (targetTag is ControlUtils.UseThemeColorTag) {
						var	tagV = (ControlUtils.UseThemeColorTag)targetTag;
						if (tagV != ControlUtils.UseThemeColorTag.DEFAULT) {
							continue;
						}
					}
					ControlUtils.SetThemeColor(ddc, false);
					// The two panels of a SplitContainer are themed explicitly, in addition to the
					// container itself.
					if (ddc is SplitContainer scd) {
						ControlUtils.SetThemeColor(scd.Panel1, false);
						ControlUtils.SetThemeColor(scd.Panel2, false);
					}
				}
			}
		}
	}
}
