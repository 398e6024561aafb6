/*
 * Paints tool strips and menus from a theme color table and can force one text color on items. The
 * constructor copies the rounded-edge and fore-color settings from the table. The text and
 * menu-background hooks apply ForeColor unless it is Transparent or the item's Tag opts out, and
 * the border hook decides whether any border is drawn.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace ObvoNix.Util
{
    /**
     * @briefSBThemeControl専用レンダラ
     */
    public class ThemeRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Color.Transparent means no override; any other value replaces the item's text color at
        /// paint time.
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// ツール描画で外枠の描画を無くす（ToolStripも含めて）
        /// </summary>
        public bool HideRenderToolStripBorder { get; set; }

        public ThemeRenderer(ThemeColorTable inColorTable) : base (inColorTable)
        {
            RoundedEdges = inColorTable.RoundedEdges;
            ForeColor = inColorTable.ForeColor;
        }

        /// <summary>
        /// 前景色を　"Color.Transparent"以外に設定することでテーマから設定された色の上書きを行う
        /// デフォルトは"Color.Transparent"
        /// </summary>
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            //本当は色が零の場合を設定したいのだけど
            if (this.ForeColor != Color.Transparent && !IsThemeColorUnused(e.Item))
            {
                e.TextColor = this.ForeColor;
            }

            base.OnRenderItemText(e);
        }

        /// <summary>
        /// アイテムのタグ指定でテーマの前景色を使用しないかを制御
        /// 指定しない場合は使用として処理します
        /// </summary>
        private static bool IsThemeColorUnused(ToolStripItem item)
        {
            // A Tag that is missing or is not a UseThemeColorTag counts as using the theme color,
            // so only UnUse opts out.
            if (item?.Tag is ControlUtils.UseThemeColorTag tag)
            {
                return tag == ControlUtils.UseThemeColorTag.UnUse;
            }
            return false;
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            //本当は色が零の場合を設定したいのだけど
            if (this.ForeColor != Color.Transparent && !IsThemeColorUnused(e.Item))
            {
                // This writes the item's own ForeColor, so the color stays on the item after
                // painting, not just for this draw call.
                e.Item.ForeColor = this.ForeColor;
            }

            base.OnRenderMenuItemBackground(e);
        }

        /// <summary>
        /// Base border drawing runs only when HideRenderToolStripBorder is true and the event has
        /// no ToolStrip; in every other case no border is drawn.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            //外枠を描画しない設定でなければ何もしない
            if (!HideRenderToolStripBorder) return;

            //ToolStripが無い場合のみ標準の描画
            if (e.ToolStrip == null) base.OnRenderToolStripBorder(e);
        }
    }
}
