/*
 * A ToolStripMenuItem that takes theme colors when ControlUtils.UseThemeColor is on and then shows
 * a multiply-grayscale version of its image. It repaints an owning drop-down button when its check
 * state changes. The owner is attached from outside through OwnerDropDownButton; without one,
 * check changes affect only this item. The owner is invalidated only when it displays a check mark
 * or overrides the menu icon.
 */
using System.Windows.Forms;
using System.ComponentModel;
using ObvoNix.Util;
using System.Drawing;

namespace ObvoNix
{
    public class SBToolStripMenuItem : ToolStripMenuItem
    {

        public SBToolstripDropDownButton OwnerDropDownButton { get; set; }

        [DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public override Image Image {
            get
            {
                // Every read converts the stored image; the setter keeps the original unchanged.
                if (ControlUtils.UseThemeColor && UseThemeImage && base.Image != null)
                    return ControlUtils._CreateMultiplyGrayScaleImage(base.Image);
                else
                    return base.Image;
            }
            set
            {
                base.Image = value;
            }
        }
        public SBToolStripMenuItem() : base()
        {
            base.CheckedChanged += new System.EventHandler(checkedChanged);
            if (ControlUtils.UseThemeColor)
            {
                BackColor = ControlUtils.DefaultBackColor;
                ForeColor = ControlUtils.FORE_COLOR;
            }
        }

        /// <summary>
        /// Hides the base Checked, so this setter runs only through an SBToolStripMenuItem
        /// reference. Changes made through a base-typed reference reach the owner via the
        /// CheckedChanged handler instead.
        /// </summary>
        public new bool Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                if (OwnerDropDownButton != null)
                {
                    if (OwnerDropDownButton.DisplayCheckMark || OwnerDropDownButton.OverrideMenuIcon)
                        OwnerDropDownButton.Invalidate();
                }
                base.Checked = value;
            }
        }

        private void checkedChanged(object sender, System.EventArgs e)
        {
            if (OwnerDropDownButton != null)
            {
                if (OwnerDropDownButton.DisplayCheckMark || OwnerDropDownButton.OverrideMenuIcon)
                    OwnerDropDownButton.Invalidate();
            }
        }
    }
}
