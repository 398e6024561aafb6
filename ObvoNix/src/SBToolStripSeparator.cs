/*
 * Paints a tool strip separator in theme colors. It clears to the parent's background and draws a
 * 1 px FORE_COLOR line, vertical when the item is taller than wide. When theme colors are off or a
 * custom renderer is active, the base painting is used.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ObvoNix
{
    public class SBToolStripSeparator : ToolStripSeparator
    {
        public SBToolStripSeparator() : base()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Util.ControlUtils.UseThemeColor || (ToolStripManager.RenderMode == ToolStripManagerRenderMode.Custom))
            {
                base.OnPaint(e);
                return;
            }
            // Without a parent, the theme default background is used.
            Color col = Parent?.BackColor ?? Util.ControlUtils.DefaultBackColor;
            if (Parent is ToolStripDropDownMenu) col = Util.ControlUtils.DefaultBackColor; // コンテクストメニューは塗れないようだ。
            e.Graphics.Clear(col);
            bool vertical = (Width < Height);
            using (Pen p = new Pen(Util.ControlUtils.FORE_COLOR, 1f))
            {
                if (vertical)
                {
                    int xx = Width / 2;
                    int y0 = Height / 5;
                    // The line covers the middle three fifths of the height; a height of 25 gives
                    // y 5 to 20.
                    int y1 = Height * 4/5;
                    e.Graphics.DrawLine(p, xx, y0, xx, y1);
                }
                else
                {
                    // The horizontal line runs from x 40 to the right edge, at mid-height.
                    int x0 = 40;
                    int yy = Height/ 2;
                    e.Graphics.DrawLine(p, x0, yy, Width, yy);
                }
            }
        }
    }
}
