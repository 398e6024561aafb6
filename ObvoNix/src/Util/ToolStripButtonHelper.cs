/*
 * Adds mouse-state tracking, tooltips, width measurement and rounded owner-draw painting to the
 * ToolStripItem it wraps. The constructor can hook the item's mouse events, which move state
 * between NORMAL, HOVER and MOUSEDOWN and request repaints. The paint methods then read state to
 * pick a background image from ControlUtils. drawRoundedButtonForDropDownItem sets
 * alternativeImage and useCheckMark from the checked child before calling drawRoundedButton, which
 * draws the 9-patch background, the optional check overlay, the icon and the text, in that order.
 * GetAutoWidthImpl is a static helper that sizes an item from its display style, image and text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvoNix.Properties;

namespace ObvoNix.Util
{
    /// <summary>
    /// SBカスタムコントロールのToolStripButtonUIに関する操作を担うクラス
    /// </summary>
    public class ToolStripButtonHelper
    {
        /// <summary>
        /// アイコンとテキスト共通の左側のパディング
        /// </summary>
        public const int LEFT_MARGIN = 4;

        /// <summary>
        /// テキスト要素のための中央のパディング
        /// </summary>
        public const int CENTER_MARGIN = 0;

        /// <summary>
        /// テキスト要素のための右側のパディング
        /// </summary>
        public const int RIGHT_MARGIN = 4;

        /// <summary>
        /// ボタン画像の左側のパディング
        /// </summary>
        public const int LEFT_MARGIN_IMAGE = 2;

        /// <summary>
        /// ボタン画像の右側のパディング
        /// </summary>
        public const int RIGHT_MARGIN_IMAGE = 2;

        /// <summary>
        /// アイコンもテキストもないボタンの幅
        /// </summary>
        public const int EMPTY_BUTTON_SIZE = 20;


        /// <summary>
        /// Current visual state: changed by the mouse handlers and read by every painting method.
        /// It is public, so it can also be set from outside this class.
        /// </summary>
        public ControlUtils.State state;

        /// <summary>
        /// When true, drawRoundedButton paints the CHECKED background over the normal one and skips
        /// the hover text colour; drawRoundedButtonForDropDownItem recomputes it on each call.
        /// </summary>
        public bool useCheckMark = false;

        ToolStripItem self;

        /// <summary>
        /// Records whether the mouse handlers were attached; drawRoundedButton applies the hover
        /// text colour only when this is true.
        /// </summary>
        bool useMouseEvent = false;

        /// <summary>
        /// ボタン表示用の代替画像(ボタンの画像を固定するために使用。メニューボタンで使用中
        /// )
        /// </summary>
        Image alternativeImage = null;

        /// <summary>
        /// Exists only while UseToolTip is true; mouse_enter shows it and mouse_leave hides it.
        /// </summary>
        private ToolTip myToolTip;

        internal bool UseToolTip
        {
            get => myToolTip != null;
            set
            {
                if (value)
                {
                    if (myToolTip == null)
                    {
                        myToolTip = new ToolTip();
                    }

                    // The line count is taken from ToolTipText at the moment UseToolTip is set to
                    // true, splitting on CRLF only. Text changed later keeps the old count until
                    // the property is set again, and null or empty text counts as one line.
                    string[] sArray = (self.ToolTipText ?? "").Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    toolTipTextLines = sArray.Length;
                }
                else
                {
                    myToolTip?.Dispose();
                    myToolTip = null;
                }
            }
        }

        /// <summary>
        /// ツールチップテキストのLF区切りの行数
        /// </summary>
        private int toolTipTextLines = 1;

        /// <summary>
        /// このクラスの機能の利用を許す、boolで指定したToolStripのタイプを列挙
        /// </summary>
        /// <param name="_self">機能を許すToolStripのタイプ(ToolStripButton、または、ToolStripMenuItem)</param>
        public ToolStripButtonHelper(ToolStripItem _self, bool inUseMouseEvent = true)
        {
            self = _self;
            useMouseEvent = inUseMouseEvent;

            // Without mouse events the state never changes here and stays NORMAL unless it is set
            // from outside.
            if( inUseMouseEvent )
            {
                //ハンドラーを定義
                self.MouseEnter += new EventHandler(mouse_enter);		//①
                self.MouseLeave += new EventHandler(mouse_leave);		//②
                self.MouseDown += new MouseEventHandler(mouse_down);	//③
                self.MouseUp += new MouseEventHandler(mouse_up);		//④
            }
        }

        public void Dispose()
        {
            myToolTip?.Dispose();
        }

        #region event handlers
        //①ボタンにマウスが乗った時に呼ばれます
        private void mouse_enter(object sender, EventArgs e)
        {
            this.state = ControlUtils.State.HOVER;   //オバーの画像に差し替えます

            self.Invalidate();   //再描画を指示

            // The tooltip is shown on the owner's parent control and raised above the cursor by
            // the item height times the tooltip line count. For example, a height of 24 with two
            // lines puts it 48 pixels higher. It disappears after 5000 ms or on mouse_leave, and
            // items whose owner has no parent get no tooltip.
            if (myToolTip != null && !string.IsNullOrEmpty(self.ToolTipText) && self.Owner.Parent != null)
            {
                Point pos = Cursor.Position;

                pos = self.Owner.Parent.PointToClient(pos);
                int tooltipShowPosOffset = self.Height * toolTipTextLines;
                pos.Y -= tooltipShowPosOffset;

                myToolTip.Show(self.ToolTipText, self.Owner.Parent, pos.X, pos.Y, 5000); // 親の親を指定しないとテキストが半透明になる
            }
        }

        //②ボタンからマウスが離れた時に呼ばれます
        private void mouse_leave(object sender, EventArgs e)
        {
            // A repaint is requested only when leaving from HOVER; after a press the state is
            // MOUSEDOWN or NORMAL, so no repaint is requested here.
            if ( state == ControlUtils.State.HOVER)	//HOVER直後のMOUSEDOWNを考慮して
            {
                self.Invalidate();   //再描画を指示
            }

            this.state = ControlUtils.State.NORMAL;	//通常の画像に差し替えます

            if (myToolTip != null && !string.IsNullOrEmpty(self.ToolTipText) && self.Owner.Parent != null)
            {
                myToolTip.Hide(self.Owner.Parent);
            }
        }
        //③ボタンでマウスが押された時
        private void mouse_down(object sender, MouseEventArgs e)
        {
            this.state = ControlUtils.State.MOUSEDOWN;   //押された画像に差し替えます
        }
        //④ボタンでマウスが離れた時
        private void mouse_up(object sender, MouseEventArgs e)
        {
            // Releasing the button always returns the state to NORMAL, even while the cursor is
            // still over the item, so the hover look comes back only on the next mouse_enter.
            this.state = ControlUtils.State.NORMAL;	//通常の画像に差し替えます
        }
        #endregion

        /// <summary>
        /// アイコンとテキスト両方用の処理をした幅を返す
        /// </summary>
        /// <param name="image">アイコン</param>
        /// <param name="text">テキスト</param>
        /// <param name="font">フォント</param>
        /// <returns>アイコンとテキスト両方用の処理をした幅</returns>
        public static int GetAutoWidthImpl(ToolStripItemDisplayStyle style, Image image, string text, Font font)
        {

            // For Text and ImageAndText, every '&' is stripped before measuring, so mnemonic
            // markers add no width, and LEFT_MARGIN plus RIGHT_MARGIN are added, plus the image
            // width for ImageAndText; empty text gives EMPTY_BUTTON_SIZE. Example: text measuring
            // 50 with a 16-pixel image gives 4 + 4 + 50 + 16 = 74. For Image and None, the width
            // is the image width plus LEFT_MARGIN, e.g. 16 + 4 = 20.
            int w;
            if (style == ToolStripItemDisplayStyle.Text || style == ToolStripItemDisplayStyle.ImageAndText)
            {
                // A throwaway 1x1 bitmap supplies a Graphics object for MeasureString, which is
                // given a layout width limit of 1024 pixels.
                using (var g = Graphics.FromImage(new Bitmap(1, 1)))
                {
                    text = text.Replace("&", "");

                    // まずはテキスト用のサイズを測る.
                    if (style == ToolStripItemDisplayStyle.None || string.IsNullOrEmpty(text)) w = EMPTY_BUTTON_SIZE;
                    else
                    {
                        w = LEFT_MARGIN + RIGHT_MARGIN;   // ボタン領域で確保するマージン分前もって足しておく.
                        if (style == ToolStripItemDisplayStyle.Text || style == ToolStripItemDisplayStyle.ImageAndText)
                        {
                            w += (int)g.MeasureString(text, font, 1024).Width;
                        }
                        if (style == ToolStripItemDisplayStyle.Image || style == ToolStripItemDisplayStyle.ImageAndText)
                        {
                            if (image != null) w += image.Width;
                        }
                    }
                }
            }
            else
            {
                // The ?? applies to the whole sum: a null image makes image?.Width + LEFT_MARGIN
                // null, so the result falls back to EMPTY_BUTTON_SIZE.
                w = image?.Width + LEFT_MARGIN ?? EMPTY_BUTTON_SIZE;
            }

            return w;
        }

        /// <summary>
        /// Uses the ControlUtils background for the current state when that image is set; a null
        /// image, or a state outside the four listed, falls back to GetImageImpl with this item's
        /// owner-draw type.
        /// </summary>
        public Image GetStateImage()
        {
            Image image = null;

            switch (state)
            {
                case ControlUtils.State.NORMAL: image = ControlUtils.NNORMAL_BG; break;
                case ControlUtils.State.CHECKED: image = ControlUtils.NCHECKED_BG; break;
                case ControlUtils.State.HOVER: image = ControlUtils.NHOVER_BG; break;
                case ControlUtils.State.MOUSEDOWN: image = ControlUtils.NPRESSED_BG; break;
            }
            if (image == null)
            {
                return ControlUtils.GetImageImpl(state, getOwnerDrawType());
            }
            return image;
        }

        /// <summary>
        /// 有効な列挙
        /// </summary>
        public enum DrawAttributes
        {
            /// <summary>
            /// LEFT and RIGHT make drawRoundedButton extend the background 6 pixels past the item's
            /// right or left edge respectively; NONE keeps the background inside the padded bounds.
            /// </summary>
            NONE = 0,
            LEFT,
            RIGHT,
        }

        
        /// <summary>
        /// Shifts the origin by the left and top padding and shrinks the size by the padding on
        /// each side.
        /// </summary>
        public Rectangle GetDrawBounds()
        {
            // Example: a 60x24 item with padding 2 on every side gives X=2, Y=2 and a size of
            // 56x20.
            var bounds = new Rectangle(0, 0, self.Width, self.Height);
            bounds.X += self.Padding.Left;
            bounds.Y += self.Padding.Top;
            bounds.Width -= self.Padding.Left + self.Padding.Right;
            bounds.Height -= self.Padding.Top + self.Padding.Bottom;
            return bounds;
        }
        /// <summary>
        /// drawFillImageを実行します。
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        public void drawFillImage(PaintEventArgs e)
        {
            // Draws the item's own image stretched over the whole item: as is when NORMAL, through
            // a gray override when CHECKED, and through the 0.25 disabled attributes for any other
            // state such as HOVER or MOUSEDOWN. The source rectangle uses the item's size, not the
            // image's, and nothing is drawn without an image.
            if (this.self.Image != null)
            {

                var g = e.Graphics;
                if(state == ControlUtils.State.NORMAL)
                {
                    g.DrawImage(self.Image, new Rectangle(0, 0, self.Width, self.Height));
                }
                else
                {
                    if (state == ControlUtils.State.CHECKED)
                    {
                        var attr = ControlUtils.applyOverrideColor(Color.Gray);
                        g.DrawImage(self.Image,
                            new Rectangle(0, 0, self.Width, self.Height),
                            0, 0, self.Width, self.Height,
                            GraphicsUnit.Pixel,
                            attr);
                    }
                    else
                    {
                        ///<hack>
                        ///<param id="0.25f">参照系の暗くする割合をいじると表示が狂うのでこのままにしておく方がいいかもしれない(暫定対応)</param>
                        ///</hack>
                        var attr = ControlUtils.applyDisabledColor(0.25f);
                        g.DrawImage(self.Image,
                            new Rectangle(0, 0, self.Width, self.Height),
                            0, 0, self.Width, self.Height,
                            GraphicsUnit.Pixel,
                            attr);
                    }
                }
            }
        }

        /// <summary>
        /// drawRoundedButtonを実行します。
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        public void drawRoundedButton(PaintEventArgs e, System.Drawing.Imaging.ImageAttributes inBackImageAttributes = null, bool centering = false, DrawAttributes attr = DrawAttributes.NONE)
        {
            var g = e.Graphics;

            // The background image follows the current state, so hovering and pressing change the
            // 9-patch that is drawn first.
            var img = GetStateImage();

            // リサイズの領域は指定しない
            var rect = new Rectangle(0, 0, self.Width, self.Height);

            // GetDrawBounds applies the padding.
            var backRect = GetDrawBounds();

            // LEFT widens the background 6 pixels to the right, and RIGHT shifts it 6 pixels left
            // while widening it, so that side's edge lies past the item bounds; 6 is the same
            // value passed to Draw9Patch. Both adjustments are undone right after, so the check
            // mark, icon and text keep the padded bounds.
            if (attr == DrawAttributes.LEFT)
            {
                backRect.Width += 6;
            }
            else if (attr == DrawAttributes.RIGHT)
            {
                backRect.X -= 6;
                backRect.Width += 6;
            }

            ControlUtils.Draw9Patch(g, backRect, img, 6, inBackImageAttributes);

            if (attr == DrawAttributes.LEFT)
            {
                backRect.Width -= 6;
            }
            else if (attr == DrawAttributes.RIGHT)
            {
                backRect.X += 6;
                backRect.Width -= 6;
            }

            // Drawn after the background so the CHECKED overlay covers it, and before the icon and
            // text so they stay visible on top.
            drawCheckMark(g, backRect);


            // スタイルに見合った描画を行う
            string drawText = "";
            if (self.DisplayStyle == ToolStripItemDisplayStyle.Text ||
                self.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText) drawText = self.Text;

            var drawRect = backRect;

            // alternativeImage, set by drawRoundedButtonForDropDownItem from the checked child,
            // replaces the item's own image when present.
            var drawImage = (self.DisplayStyle == ToolStripItemDisplayStyle.Image ||
                self.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText) ? (alternativeImage != null ? alternativeImage : self.Image) : null;
            var itemDrawImage = this.self as IToolStripItem;
            // Items implementing IToolStripItem draw their theme image instead. The first time
            // that image is missing, a grayscale version of the chosen image is made and stored on
            // the item, so later paints reuse it.
            if (itemDrawImage != null)
            {
                if (itemDrawImage.GetThemeImage() == null
                    && drawImage != null)
                {
                    var grayImage = ControlUtils._CreateMultiplyGrayScaleImage(drawImage);
                    itemDrawImage.SetThemeImage(grayImage);
                }
                drawImage = itemDrawImage.GetThemeImage();
            }
            // SizeToFit makes the icon a square as tall as the measured text, or 4 pixels shorter
            // than the padded height when there is no text; e.g. a 20-pixel background without
            // text gives a 16x16 icon. Otherwise the icon keeps its own size, or zero when there
            // is none.
            if (self.ImageScaling == ToolStripItemImageScaling.SizeToFit)   // このボタンの標準の状態.
            {
                int textHeight = backRect.Height - 4;
                if (!string.IsNullOrEmpty(drawText)) textHeight = (int)g.MeasureString(drawText, self.Font).Height;
                drawRect.Width = drawRect.Height = textHeight;
            }
            else
            {
                if (drawImage == null) drawRect.Size = Size.Empty;
                else drawRect.Size = drawImage.Size;
            }

            // Image-only items are placed by ImageAlign within the leftover space. With text, the
            // icon is inset 4 pixels and centred vertically, and text-only items simply start 4
            // pixels in.
            if (self.DisplayStyle == ToolStripItemDisplayStyle.Image)
            {
                // イメージのみの場合は文字の描画位置を使って描画
                var rm = backRect.Size - drawRect.Size;
                ControlUtils.AdjustAlignment(self.ImageAlign, ref drawRect, rm);
            }
            else if (self.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText)
            {
                var rm = backRect.Size - drawRect.Size;
                drawRect.X += 4; drawRect.Y += rm.Height / 2;
            }
            else
            {
                drawRect.X += 4;
            }


            if (drawImage != null)
            {
                if (!self.Enabled)
                {
                    ///<hack>
                    ///<param id="0.25f">参照系の暗くする割合をいじると表示が狂うのでこのままにしておく方がいいかもしれない(暫定対応)</param>
                    ///</hack>
                    var disabledAttr = ControlUtils.applyDisabledColor(0.25f);
                    g.DrawImage(drawImage, drawRect, 0, 0, drawImage.Width, drawImage.Height, GraphicsUnit.Pixel, disabledAttr);
                }
                else
                {
                    g.DrawImage(drawImage, drawRect);
                }
                // Advancing by the icon width makes the text start right after the icon.
                drawRect.X += drawRect.Width;
            }

            if (self.DisplayStyle == ToolStripItemDisplayStyle.Text ||
                self.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText)
            {
                // The text box spans the full item height and starts at drawRect.X, so
                // VerticalCenter centres the text on the whole item rather than on the padded
                // area.
                backRect = rect;
                backRect.X = drawRect.X;
                var color = self.ForeColor;
                // Disabled takes precedence over hover; the hover colour needs mouse events and is
                // skipped while a check mark is shown.
                if (!self.Enabled) color = ControlUtils.DISABLED_COLOR;
                else if (useMouseEvent && state == ControlUtils.State.HOVER && !this.useCheckMark) color = ControlUtils.HOVER_COLOR;

                TextFormatFlags flag = TextFormatFlags.VerticalCenter;
                flag |= centering ? TextFormatFlags.HorizontalCenter : 0;

                TextRenderer.DrawText(g, drawText, self.Font, backRect, color, flag);
            }
        }
        /// <summary>
        /// Returns the first checked ToolStripMenuItem among the direct children, skipping
        /// separators and other item types; returns null when none is checked.
        /// </summary>
        public ToolStripMenuItem getCheckedItem(ToolStripDropDownItem dropDownItem)
        {
            foreach (ToolStripItem item in dropDownItem.DropDownItems)
            {
                var menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                {
                    if (menuItem.Checked)
                    {
                        return menuItem;
                    }
                }
            }
            return null;
        }
        public void drawRoundedButtonForDropDownItem(PaintEventArgs e, bool checkMark, bool overrideMenuIcon, DrawAttributes attr = DrawAttributes.NONE)
        {
            var g = e.Graphics;

            var rect = GetDrawBounds();

            bool hasImage = self.DisplayStyle == ToolStripItemDisplayStyle.Image ||
                self.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText;

            // Precondition: self must be a ToolStripDropDownItem, because getCheckedItem reads
            // DropDownItems from this cast result.
            var checkdItem = this.getCheckedItem(self as ToolStripDropDownItem);
            // Cleared on every paint, so the icon of a previously checked child does not linger
            // once nothing is checked.
            alternativeImage = null;
            // The non-short-circuit & is still true only when all three hold: a checked child
            // exists, the style shows an image, and the caller asked for the override.
            if ((checkdItem != null) & hasImage & overrideMenuIcon)
            {
                alternativeImage = checkdItem.Image;
            }
            useCheckMark = (checkdItem != null) & hasImage & checkMark;

            drawRoundedButton(e, null, false, attr);


            // The drop-down arrow is drawn last, on top of everything, aligned bottom-right using
            // the padded width and height measured from the item origin.
            var downArrowImage = Resources._08_dropDown;
            g.DrawImage(downArrowImage, new Rectangle(rect.Width - downArrowImage.Width, rect.Height - downArrowImage.Height, downArrowImage.Width, downArrowImage.Height));
        }

        private void drawCheckMark(Graphics g, Rectangle rect)
        {
            if (!this.useCheckMark)
            {
                return;
            }
            // State is switched to CHECKED only long enough for GetStateImage to return the
            // checked background, then restored, so hover and press tracking are not disturbed.
            var prevState = state;
            state = ControlUtils.State.CHECKED;

            ControlUtils.Draw9Patch(g, rect, GetStateImage(), 6, null);

            state = prevState;
        }

        /// <summary>
        /// 自身がOwnerDrawを行うかどうかを定義した列挙値
        /// </summary>
        private ControlUtils.OwnerDrawType getOwnerDrawType()
        {
            // Each custom item type reports its own owner-draw setting; any other item type gets
            // ROUNDED.
            var stb = self as SBToolStripButton;
            if (stb != null)
            {
                return stb.CustomDrawType;
            }
            var dd = self as SBToolstripDropDownButton;
            if (dd != null)
            {
                return dd.UseOwnerDraw;
            }
            var l = self as SBToolStripLabel;
            if (l != null)
            {
                return l.CustomDrawType;
            }
            var sp = self as SBToolstripSplitButton;
            if (sp != null)
            {
                return sp.UseOwnerDraw;
            }
            return ControlUtils.OwnerDrawType.ROUNDED;
        }
    }
}
