/*
 * Draws a scroll bar, made of a background and a thumb, and turns touch input into a scroll
 * position. Each frame UpdateCallback lays out the thumb from the scroll range and then handles
 * input. Grabbing the thumb drags the value directly, and tapping beside the thumb pages it by one
 * window length. When no thumb is drawn, the whole bar works as a slide panel. With no drag, the
 * shown value eases toward the target. The range compares the window rectangle from MenuItem with
 * the content rectangle given to SetTargetRectangle. Touch focus is shared with other widgets
 * through the GameMain's LayoutDrawerFocusTracker.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// スクロールバーUIのRender制御用クラス
    /// </summary>
    public class ScrollBarRenderer : AbstractRenderObject
    {
        private GameMain               gameMain;
        private Catalog                catalog;

        // 表示用
        //
        private Texture                backgroundTexture;
        private Texture                thumbTexture;
        private WindowDrawer           backgroundWindow;
        private WindowDrawer           thumbWindow;

        private Color                  backgroundColor;
        /// <summary>
        /// Positive values draw the outline inside the widget bounds; negative values draw it
        /// outside them (see DrawBackground).
        /// </summary>
        private int                    backgroungOutLineThickness;
        private Color                  backgroundOutLineColor;
        private bool                   useBackgroundRect;
        private Vector2                expandedColliderSize;

        private Color                  thumbColor;
        private int                    thumbMinSize;
        /// <summary>
        /// Gap kept free at each end of a texture thumb's travel.
        /// </summary>
        private int                    thumbMovementMargin;
        private bool                   useThumbRect;

        private int                    windowX;
        private int                    windowY;
        private int                    windowW;
        private int                    windowH;

        /// <summary>
        /// Content area being scrolled, in the same space as the window rectangle; GetScrollRange
        /// and GetScrollOrg measure against it.
        /// </summary>
        private System.Drawing.RectangleF targetAreaRectangle;

        /// <summary>
        /// Enables ParentClipping; DrawCallback forces it to true.
        /// </summary>
        private bool                   isClip;

        // スクロール可能量
        //
        private float                  currentValue;
        /// <summary>
        /// currentValue is the position shown; targetValue is where it eases to in UpdateCallback.
        /// The Value setter writes both, so drags move at once without easing.
        /// </summary>
        private float                  targetValue;
        public float Value
        {
            get { return currentValue; }
            private set
            {
                currentValue = value;
                targetValue = value;
            }
        }

        // サム矩形
        //
        private System.Drawing.RectangleF thumbRect;
        /// <summary>
        /// thumbDrawRect is what is drawn; thumbRect is the touch hit area, widened to the bar's
        /// full thickness and clipped by the parent.
        /// </summary>
        private System.Drawing.RectangleF thumbDrawRect;
        /// <summary>
        /// Range of the thumb's leading edge between value 0 and the full range, used to turn a
        /// drag position into a 0..1 fraction.
        /// </summary>
        private float                  thumbPosMin;
        private float                  thumbPosMax;


        // ドラッグ操作用
        //
        private SharpZalvabexMath.Vector2   grabPosition;
        /// <summary>
        /// Thumb rectangle and touch point at the moment of the grab, so dragging moves the thumb
        /// by the touch's delta.
        /// </summary>
        private System.Drawing.RectangleF grabThumbRect;


        /// <summary>
        /// OnLoad()時のデータを保持する
        /// リセットされている可能性があるので
        /// 一応すべての要素を保持しておく
        /// </summary>
        private MenuSettings.MenuItem.SliderDirections? scrollBarDirection_;
        /// <summary>
        /// Falls back to the MenuItem's direction, then to Vertical, when no direction has been
        /// stored.
        /// </summary>
        private MenuSettings.MenuItem.SliderDirections ScrollBarDirection
        {
            get
            {
                if(scrollBarDirection_ != null){
                    return scrollBarDirection_.Value;
                }
                return MenuItem?.scrollBarDirection ?? MenuSettings.MenuItem.SliderDirections.Vertical;
            }
            set { scrollBarDirection_ = value; }
        }


        /// <summary>
        /// Drawn one depth level below the parent when one is given.
        /// </summary>
        internal ScrollBarRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, Guid.Empty, null, -1, menuItem.drawable, Vector2.Zero, Vector2.Zero, Vector2.One, 1.0f, isPreview, isThumbnail)
        {
            this.gameMain   = gameMain;
            this.catalog    = catalog;

            if (parent != null) {
                Parent = parent;
                Depth  = parent.Depth + 1;
            }

            ResetProperty();
        }

        /// <summary>
        /// テクスチャの開放
        /// </summary>
        private void ReleaseTextures()
        {
            Release(ref backgroundTexture);
            Release(ref thumbTexture);
        }

        /// <summary>
        /// レイアウト関連のパラメータを初期化する
        /// </summary>
        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();
            ResetProperty();
        }
        /// <summary>
        /// Reloads all settings from MenuItem and resets Value to 0. An empty image Guid means a
        /// plain filled rectangle. A 9-slice texture gets a WindowDrawer so it can be stretched.
        /// </summary>
        private void ResetProperty()
        {
            Position = new Vector2(MenuItem.scrollBarPositionX, MenuItem.scrollBarPositionY);
            Size     = new Vector2(MenuItem.scrollBarWidth, MenuItem.scrollBarHeight);
            Value    = 0;
            backgroundWindow = null;
            thumbWindow = null;

            useBackgroundRect = false;
            if (MenuItem.scrollBarBackgroundImage == Guid.Empty) {
                useBackgroundRect = true;
            } else {
                // If the lookup yields no Texture, the field stays null and that part is not drawn
                // (see IsDrawBackground and IsDrawThumb).
                backgroundTexture = catalog.getItemFromGuid(MenuItem.scrollBarBackgroundImage, false) as Texture;
                if (backgroundTexture != null) {
                    Graphics.LoadImage(backgroundTexture);
                    if(backgroundTexture.slice == Texture.Slice.Slice9){
                        backgroundWindow = new WindowDrawer(backgroundTexture, false);
                    }
                }
            }

            useThumbRect = false;
            if (MenuItem.scrollBarThumbImage == Guid.Empty) {
                useThumbRect = true;
            } else {
                thumbTexture = catalog.getItemFromGuid(MenuItem.scrollBarThumbImage, false) as Texture;
                if(thumbTexture != null){
                    Graphics.LoadImage(thumbTexture);
                    if(thumbTexture.slice == Texture.Slice.Slice9){
                        thumbWindow = new WindowDrawer(thumbTexture, false);
                    }
                }
            }

            thumbMinSize        = MenuItem.scrollBarThumbMinSize;
            thumbMovementMargin = MenuItem.scrollBarThumbMovementMargin;

            expandedColliderSize = Vector2.Zero; // コライダーサイズは常に0

            backgroundColor            = MenuItem.GetColor(MenuItem.scrollBarBackgroundColor);
            backgroungOutLineThickness = MenuItem.scrollBarBackgroundOutLineThickness;
            backgroundOutLineColor     = MenuItem.GetColor(MenuItem.scrollBarBackgroundOutLineColor);

            thumbColor = MenuItem.GetColor(MenuItem.scrollBarThumbColor);

            windowX = MenuItem.scrollBarWindowX;
            windowY = MenuItem.scrollBarWindowY;
            windowW = MenuItem.scrollBarWindowW;
            windowH = MenuItem.scrollBarWindowH;

        }

        /// <summary>
        /// 親のクリッピングチェック対象となる矩形
        /// </summary>
        /// <param name="rect"></param>
        public void SetTargetRectangle(System.Drawing.RectangleF rect)
        {
            // The origin is floored and the far edges are ceiled, so the rectangle covers every
            // partly touched pixel. For example, X 10.4 and width 5.2 give x 10 and width
            // ceil(15.6 - 10) = 6.
            float x = (float)Math.Floor(rect.X);
            float y = (float)Math.Floor(rect.Y);
            float width  = (float)Math.Ceiling(rect.Right  - x);
            float height = (float)Math.Ceiling(rect.Bottom - y);
            targetAreaRectangle = new System.Drawing.RectangleF(x, y, width, height);
        }

        /// <summary>
        /// 子の自身のクリッピング設定
        /// </summary>
        /// <param name="isClip"></param>
        public void SetClip(bool isClip)
        {
            this.isClip = isClip;
        }

        public override bool IsClippingSelf()
        {
            return isClip;
        }


        /// <summary>
        /// スライド方向のセット
        /// </summary>
        /// <param name="direction"></param>
        public void SetScrollBarDirection(MenuSettings.MenuItem.SliderDirections direction)
        {
        }
        /// <summary>
        /// Every direction other than Horizontal is treated as vertical.
        /// </summary>
        private bool IsHorizontal()
        {
            if (ScrollBarDirection == MenuSettings.MenuItem.SliderDirections.Horizontal) {
                return true;
            }
            return false;
        }
        private bool IsVertical()
        {
            return !IsHorizontal();
        }


        /// <summary>
        /// 親のクリッピングチェックを行った矩形を返す
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        private System.Drawing.RectangleF ParentClipping(System.Drawing.RectangleF rect)
        {
            // Intersects with the clip area of the parent's parent. With no such ancestor, the
            // rectangle is returned unchanged.
            if (isClip) {
                if (Parent?.Parent != null) {
                    System.Drawing.RectangleF base_;
                    base_ = GetRectangleF(Parent.Parent.GetClipAreaRectangle());
                    return System.Drawing.RectangleF.Intersect(rect, base_);
                }
            }
            return rect;
        }

        /// <summary>
        /// 現在の表示矩形を基にサムの矩形を更新する
        /// </summary>
        public void UpdateThumbRect()
        {
            // サムサイズを計算
            Func<float, int> calcThumbSize = size => Math.Max((int)(GetThumbRatio() * size), thumbMinSize);

            // Cleared first so that every early return leaves an empty hit area that no touch can
            // grab.
            thumbRect = System.Drawing.RectangleF.Empty;

            // 表示可能範囲がなければ描画不要
            if (HasDrawArea() == false) {
                return;
            }

            // 各サイズ取得
            Vector2 renderPos  = GetRenderPosition();
            Vector2 scaleSize  = GetScaledSize();
            float thumbPos     = 0;
            float scrollRange  = GetScrollRange();

            if(scrollRange > 0){
                // Fraction of the way through the range, for example Value 150 of 300 gives 0.5.
                // It stays 0 when nothing can scroll.
                thumbPos = Value / scrollRange;
                thumbPos = Util.Clamp(thumbPos, 0f, 1f);
            }

            if(useThumbRect == false){
                if(thumbTexture == null){
                    return;
                }

                // サムのテクスチャ情報を取る
                int s_image_w = Graphics.GetImageWidth(thumbTexture);
                int s_image_h = Graphics.GetImageHeight(thumbTexture);

                // 描画に使うサム矩形サイズ
                int s_draw_w = s_image_w;
                int s_draw_h = s_image_h;


                // サイズ可変時はサムサイズを可変させるための処理
                if(MenuItem.scrollBarThumbFlexibleSize == true){
                    // サムの占める比率
                    var ratio_ = GetThumbRatio();

                    if(IsHorizontal()){
                        // サム部分の大きさ
                        var real_thumb_width  = Math.Max(scaleSize.X - thumbMovementMargin * 2, 0.0f);

                        // スライドの最小サイズ
                        float min_width = s_image_w;

                        if(thumbWindow != null){
                            min_width = thumbWindow.paddingLeft + thumbWindow.paddingRight;
                        }

                        // サム比率に合わせて可変
                        s_draw_w = (int)Math.Max(real_thumb_width * ratio_, min_width);
                    }
                    else {
                        // サム部分の大きさ
                        var real_thumb_height = Math.Max(scaleSize.Y - thumbMovementMargin * 2, 0.0f);

                        // スライドの最小サイズ
                        float min_height = s_image_h;
                        if(thumbWindow != null){
                            min_height = thumbWindow.paddingTop + thumbWindow.paddingBottom;
                        }

                        // サム比率に合わせて可変
                        s_draw_h = (int)Math.Max(real_thumb_height * ratio_, min_height);
                    }
                }


                float backgroundX      = renderPos.X;
                float backgroundY      = renderPos.Y;
                float backgroundWidth  = scaleSize.X;
                float backgroundHeight = scaleSize.Y;

                float thumbX      = backgroundX;
                float thumbY      = backgroundY;
                float thumbWidth  = s_draw_w;
                float thumbHeight = s_draw_h;

                // ドラッグ方向により座標、幅高さを調整
                if (IsHorizontal()) {
                    // For example, track X 0, width 200, thumb 40 and margin 10 leave a travel of
                    // 140 starting at 30. Then thumbPosMin is 10 and thumbPosMax is 150, and at
                    // 0.5 the thumb X is 30 + 70 - 20 = 80.
                    AdjustThumbRange(ref backgroundX, ref backgroundWidth, thumbWidth, thumbMovementMargin);

                    thumbPosMin  = backgroundX - thumbWidth * 0.5f;
                    thumbPosMax  = thumbPosMin + backgroundWidth;

                    thumbX = backgroundX + (backgroundWidth * thumbPos) - thumbWidth * 0.5f;
                    // Centred across the bar's thickness.
                    thumbY += (backgroundHeight * 0.5f) - (thumbHeight * 0.5f);
                }
                else {
                    AdjustThumbRange(ref backgroundY, ref backgroundHeight, thumbHeight, thumbMovementMargin);

                    thumbPosMin  = backgroundY - thumbHeight * 0.5f;
                    thumbPosMax  = thumbPosMin + backgroundHeight;

                    thumbX += (backgroundWidth * 0.5f) - (thumbWidth * 0.5f);
                    thumbY = backgroundY + (backgroundHeight * thumbPos) - thumbHeight * 0.5f;
                }

                thumbDrawRect = new System.Drawing.RectangleF(thumbX, thumbY, thumbWidth, thumbHeight);
            }
            else {
                // A rectangle thumb fills the bar's thickness and travels the track length minus
                // its own length.
                float thumbX      = renderPos.X;
                float thumbY      = renderPos.Y;
                float thumbWidth  = scaleSize.X;
                float thumbHeight = scaleSize.Y;

                if (IsHorizontal()) {
                    if (MenuItem.scrollBarThumbFlexibleSize) {
                        thumbWidth = calcThumbSize(scaleSize.X);
                    }
                    else {
                        thumbWidth = thumbMinSize;
                    }
                    // Capped at the track length so the travel never goes negative.
                    thumbWidth = Math.Min(thumbWidth, scaleSize.X);
                    thumbPosMin  = thumbX;
                    thumbPosMax  = thumbPosMin + (scaleSize.X - thumbWidth);
                    // For example, a track of 200, a thumb of 50 and a thumbPos of 0.5 move the
                    // thumb 75 from the start.
                    thumbX += (scaleSize.X - thumbWidth) * thumbPos;
                }
                else {
                    if (MenuItem.scrollBarThumbFlexibleSize) {
                        thumbHeight = calcThumbSize(scaleSize.Y);
                    }
                    else {
                        thumbHeight = thumbMinSize;
                    }
                    thumbHeight = Math.Min(thumbHeight, scaleSize.Y);
                    thumbPosMin  = thumbY;
                    thumbPosMax  = thumbPosMin + (scaleSize.Y - thumbHeight);
                    thumbY += (scaleSize.Y - thumbHeight) * thumbPos;
                }

                thumbDrawRect = new System.Drawing.RectangleF(thumbX, thumbY, thumbWidth, thumbHeight);
            }

            // サムの座標を保存
            thumbRect = thumbDrawRect;
            // Widens the hit area across the full bar thickness, centred on the thumb, so a touch
            // anywhere across the bar at the thumb grabs it.
            if (IsHorizontal()) {
                if(scaleSize.Y > thumbRect.Height){
                    thumbRect.Y -= (scaleSize.Y - thumbRect.Height) * 0.5f;
                    thumbRect.Height = scaleSize.Y;
                }
            }
            else {
                if (scaleSize.X > thumbRect.Width) {
                    thumbRect.X -= (scaleSize.X -thumbRect.Width) * 0.5f;
                    thumbRect.Width = scaleSize.X;
                }
            }

            // 親でクリッピング
            thumbRect = ParentClipping(thumbRect);
        }

        /// <summary>
        /// 座標を矩形内に収め、矩形左上からの相対座標で返す
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private static Vector2 GetPositionInRectangle(System.Drawing.RectangleF rect, Vector2 pos)
        {
            // Clamps the point into the rectangle first, so the offset lies between 0 and the
            // rectangle's size.
            float x = Util.Clamp(pos.X, rect.X, rect.Right);
            float y = Util.Clamp(pos.Y, rect.Y, rect.Bottom);

            float dx = x - rect.X;
            float dy = y - rect.Y;

            return new Vector2(dx, dy);
        }
        private static Vector2 GetPositionInRectangle(System.Drawing.RectangleF rect, SharpZalvabexMath.Vector2 pos)
        {
            var vec2 = new Vector2(pos.x, pos.y);
            return GetPositionInRectangle(rect, vec2);
        }


        /// <summary>
        /// サム操作の当たり判定処理
        /// </summary>
        /// <returns></returns>
        private bool UpdateThumbControl()
        {
            // With no thumb drawn, UpdateSlidePanelControl handles input instead.
            if (IsDrawThumb() == false) {
                return false;
            }

            var tracker = gameMain.GetLayoutDrawerFocusTracker();
            if(tracker == null){
                return false;
            }

            bool result = false;
            Vector2 renderPos = GetRenderPosition();
            Vector2 scaleSize = GetScaledSize();
            System.Drawing.RectangleF widgetRect = new System.Drawing.RectangleF(renderPos.X, renderPos.Y, scaleSize.X, scaleSize.Y);

            // 親でクリッピングをかけなければいけない
            widgetRect = ParentClipping(widgetRect);

            // 「動けるときに」
            if (tracker.IsTouchTrigger) {
                // タッチを得る
                SharpZalvabexMath.Vector2 touchPos = Touch.GetTouchPosition(0);

                // サムの矩形と接していたらサム移動とする
                if (thumbRect.Contains(touchPos.x, touchPos.y)) {
                    // Claims a new focus id. Later frames keep dragging only while the tracker
                    // still reports this id as focused.
                    focusedTouchId = tracker.GetTouchId();
                    grabThumbRect  = thumbRect;
                    grabPosition   = touchPos;
                }
                else if (widgetRect.Contains(touchPos.x, touchPos.y)) {
                    // サム矩形とウィジェット矩形の差の部分
                    if (IsHorizontal()) {
                        if (touchPos.x <= thumbRect.Left) {
                            targetValue -= windowW;
                        } else if (touchPos.x >= thumbRect.Right) {
                            targetValue += windowW;
                        }
                    } else {
                        if (touchPos.y <= thumbRect.Top) {
                            targetValue -= windowH;
                        } else if (touchPos.y >= thumbRect.Bottom) {
                            targetValue += windowH;
                        }
                    }

                    targetValue = Util.Clamp(targetValue, 0f, GetScrollRange());
                }
            }
            // 「押してる状態」
            else if (Touch.IsHold()) {
                // 押してるポインターがサムをつかんでいたならば制御対象とする
                if (tracker.IsFocus(focusedTouchId)) {
                    // Measured from the grab point, not the previous frame, so rounding does not
                    // build up.
                    SharpZalvabexMath.Vector2 delta = (Touch.GetTouchPosition(0) - grabPosition);

                    if(thumbPosMax - thumbPosMin > 0){
                        float thumb = 0;
                        if (IsHorizontal()) {
                            // For example, thumbPosMin 10, thumbPosMax 150, a grab X of 80 and a
                            // delta of 35 give (115 - 10) / 140 = 0.75 of the range.
                            thumb = ((grabThumbRect.X + delta.x) - thumbPosMin) / (thumbPosMax - thumbPosMin);
                        }
                        else {
                            thumb = ((grabThumbRect.Y + delta.y) - thumbPosMin) / (thumbPosMax - thumbPosMin);
                        }

                        thumb = Util.Clamp(thumb, 0f, 1f);
                        Value = thumb * GetScrollRange();
                        result = true;
                    }
                }
                else {
                    // 他でフォーカスを取っていたらIDを変える
                    ResetFocusedTouchId();
                }
            }

            return result;
        }
        /// <summary>
        /// Used only when no thumb is drawn: a press inside the bar claims focus, and while held,
        /// the touch position along the bar maps proportionally onto Value.
        /// </summary>
        private bool UpdateSlidePanelControl()
        {
            if (IsDrawThumb()) {
                return false;
            }

            var tracker = gameMain.GetLayoutDrawerFocusTracker();
            if (tracker == null) {
                return false;
            }

            bool result = false;
            Vector2 renderPos = GetRenderPosition();
            Vector2 scaleSize = GetScaledSize();
            System.Drawing.RectangleF widgetRect = new System.Drawing.RectangleF(renderPos.X, renderPos.Y, scaleSize.X, scaleSize.Y);

            // 親でクリッピングをかけなければいけない
            widgetRect = ParentClipping(widgetRect);

            // 「動けるときに」
            if (tracker.IsTouchTrigger) {
                // タッチを得る
                SharpZalvabexMath.Vector2 touchPos = Touch.GetTouchPosition(0);

                if (widgetRect.Contains(touchPos.x, touchPos.y)) {
                    focusedTouchId = tracker.GetTouchId();
                }
            }
            // 「押してる状態」
            else if (Touch.IsHold()) {
                if (tracker.IsFocus(focusedTouchId)) {
                    // For example, on a horizontal bar 200 wide, a touch 50 from its left edge
                    // gives 0.25 of the range.
                    Vector2 offset = GetPositionInRectangle(widgetRect, Touch.GetTouchPosition(0));

                    float value = 0;
                    if (IsHorizontal()) {
                        if(scaleSize.X > 0){
                            value = offset.X / scaleSize.X;
                        }
                    }
                    else {
                        if(scaleSize.Y > 0){
                            value = offset.Y / scaleSize.Y;
                        }
                    }

                    Value = value * GetScrollRange();
                    Value = Util.Clamp(Value, 0f, GetScrollRange());

                    result = true;
                }
                else {
                    // 他でフォーカスを取っていたらIDを変える
                    ResetFocusedTouchId();
                }
            }

            return result;
        }

        /// <summary>
        /// スクロールの当たり判定
        /// </summary>
        protected override void UpdateCallback()
        {
            // ロック中は更新停止
            if (locked) {
                return;
            }


            // The thumb is laid out before input so hit tests use this frame's geometry. A preview
            // stops after the layout.
            UpdateThumbRect();
            if(isPreview == true){
                return;
            }

            // When either control moved Value this frame, easing is skipped.
            if (UpdateThumbControl() || UpdateSlidePanelControl()) {
            }
            else {
                // スクロール同期
                if (System.Math.Abs(targetValue - currentValue) <= 1) {
                    currentValue = targetValue;
                }
                else {
                    float per = Util.Attenuation(0.35f, GameMain.getElapsedTime());
                    currentValue += (targetValue - currentValue) * per;
                }
            }
        }


        /// <summary>
        /// ダイレクト指定で表示を行う色作成
        /// </summary>
        /// <param name="col"></param>
        /// <param name="alpha"></param>
        /// <returns></returns>
        private Color RemakeColor(Color col, byte alpha)
        {
            // Scales RGB by the alpha, then the whole color by the render alpha. For example,
            // (200,100,0) with alpha 128 becomes (100,50,0,128) before that.
            var a = (((float)alpha) / 255.0f);
            var newColor = new Color((byte)(col.R * a), (byte)(col.G * a), (byte)(col.B * a), alpha);
            return newColor * GetRenderAlpha();
        }

        /// <summary>
        /// 色のアルファ値をそのまま使う
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        private Color RemakeColor(Color col)
        {
            return RemakeColor(col, col.A);
        }

        /// <summary>
        /// 矩形を塗りつぶす
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="color"></param>
        private void DrawFillRect(float x, float y, float width, float height, Color color, bool isClip)
        {
            // Sizes are truncated to int, and empty or inverted sizes draw nothing.
            if (width > 0 && height > 0) {
                Mellero.Engine.Graphics.DrawFillRect((int)x, (int)y, (int)width, (int)height, color.R, color.G, color.B, color.A, isClip, 1);
            }
        }
        private void DrawFillRect(Vector2 pos, Vector2 size, Color color, bool isClip)
        {
            DrawFillRect(pos.X, pos.Y, size.X, size.Y, color, isClip);
        }
        private void DrawRect(Rectangle rect, Color col)
        {
            if (rect.Width > 0 && rect.Height > 0) {
                Mellero.Engine.Graphics.DrawLineRect(rect.X, rect.Y, rect.Width, rect.Height, col.R, col.G, col.B, col.A, 1);
            }
        }
        private void DrawRect(System.Drawing.RectangleF rect, Color col)
        {
            DrawRect(GetRectangle(rect), col);
        }
        private void DrawRect(float x, float y, float width, float height, Color col)
        {
            DrawRect(new Rectangle((int)x, (int)y, (int)width, (int)height), col);
        }

        /// <summary>
        /// 表示可能か
        /// </summary>
        /// <returns></returns>
        private bool HasDrawArea()
        {
            // 表示サイズがおかしい物は表示できない
            Vector2 scaleSize = GetScaledSize();
            if (scaleSize.X <= 0 || scaleSize.Y <= 0) {
                return false;
            }
            return true;
        }
        private bool IsDrawBackground()
        {
            if (HasDrawArea() == false) {
                return false;
            }

            // テクスチャの指定もなければ無いのと一緒
            if (useBackgroundRect == false && backgroundTexture == null) {
                return false;
            }
            return true;
        }
        private bool IsDrawThumb()
        {
            if (HasDrawArea() == false) {
                return false;
            }

            // テクスチャの指定もなければ無いのと一緒
            if (useThumbRect == false && thumbTexture == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 描画処理用コールバック
        /// </summary>
        protected override bool DrawCallback()
        {
            // Forcing isClip here makes ParentClipping apply from the first draw on. A preview
            // pins Value at 0 and outlines the window area in LimeGreen.
            if (drawable == false) {
                return false;
            }

            // クリッピングは制御できない
            isClip = true;

            if(isPreview == true){
                Value = 0;
            }

            if (IsDrawBackground()) {
                DrawBackground();
            }
            if (IsDrawThumb()) {
                DrawThumb();
            }

            if(isPreview == true){
                // 設定したサイズの確認用
                Rectangle rect = GetChildClipRectangle();
                DrawRect(rect, Color.LimeGreen);
            }

            return true;
        }

        /// <summary>
        /// 背景部分描画
        /// </summary>
        private void DrawBackground()
        {
            Vector2 renderPos = GetRenderPosition();
            Vector2 scaleSize = GetScaledSize();

            // 描画色
            Color renderColor = RemakeColor(backgroundColor);

            // 枠の範囲取得
            int thicknessW = backgroungOutLineThickness;
            // Limits the outline to half the shorter side so the inner rectangle keeps a
            // non-negative size. For example, a 30x10 bar with thickness 8 gets 5. Negative
            // thickness is not limited.
            if (thicknessW >= 0) {
                float min_size = Math.Min(scaleSize.X, scaleSize.Y);

                // 短い方より大幅に小さくしない
                if (thicknessW * 2 > min_size) {
                    thicknessW = (int)(min_size / 2);
                }
            }

            // 矩形描画
            if (useBackgroundRect) {
                Color outLineColor = RemakeColor(backgroundOutLineColor);

                // つぶす
                Vector2 pos2   = renderPos;
                Vector2 size2  = scaleSize;

                // 表側を狭くする
                pos2.X        += thicknessW;
                pos2.Y        += thicknessW;
                size2.X       -= (thicknessW * 2);
                size2.Y       -= (thicknessW * 2);

                // With negative thickness, pos2 and size2 grow outward by its size, so the outline
                // is drawn larger first and the body goes over it at the normal size. With zero,
                // pos2 and size2 equal the bounds.
                if (thicknessW > 0) {
                    // 外側先に描画してから
                    DrawFillRect(renderPos, scaleSize, outLineColor, isClip);

                    // 内側を描く
                    DrawFillRect(pos2, size2, renderColor, isClip);
                }
                else if (thicknessW < 0) {
                    // 内側先に描画してから
                    DrawFillRect(pos2, size2, outLineColor, isClip);

                    // 内側を描く
                    DrawFillRect(renderPos, scaleSize, renderColor, isClip);
                }
                else {
                    // 表側を普通に描いて終わり
                    DrawFillRect(pos2, size2, renderColor, isClip);
                }
            }
            else {
                // テクスチャ用描画
                if(backgroundWindow != null){
                    // A 9-slice background is stretched by the WindowDrawer; otherwise the whole
                    // image is scaled into the bar's rectangle.
                    backgroundWindow.Draw(renderPos, scaleSize, renderColor, true, true);
                }
                else if (backgroundTexture != null) {
                    Rectangle rect = new Rectangle((int)renderPos.X, (int)renderPos.Y, (int)scaleSize.X, (int)scaleSize.Y);
                    Rectangle image_rect = new Rectangle(0, 0, Graphics.GetImageWidth(backgroundTexture), Graphics.GetImageHeight(backgroundTexture));
                    Graphics.DrawImage(backgroundTexture, rect, image_rect, isClip, 0, renderColor, 1);
                }
            }
        }

        /// <summary>
        /// サム部分描画
        /// </summary>
        private void DrawThumb()
        {
            float x      = thumbDrawRect.X;
            float y      = thumbDrawRect.Y;
            float width  = thumbDrawRect.Width;
            float height = thumbDrawRect.Height;

            Color thumbRenderColor = RemakeColor(thumbColor);

            if (!useThumbRect) {
                // テクスチャ描画
                if (thumbTexture != null)
                {
                    // サムのテクスチャ情報を取る
                    int s_image_w = Graphics.GetImageWidth(thumbTexture);
                    int s_image_h = Graphics.GetImageHeight(thumbTexture);

                    // サム描画
                    if (thumbWindow != null)
                    {
                        thumbWindow.Draw(new Vector2(x, y), new Vector2(width, height), thumbRenderColor, false, true);
                    }
                    else
                    {
                        Rectangle rect = GetRectangle(thumbDrawRect);
                        Rectangle image_rect = new Rectangle(0, 0, s_image_w, s_image_h);
                        Graphics.DrawImage(thumbTexture, rect, image_rect, isClip, 0, thumbRenderColor, 1);
                    }
                }
            }
            else {
                // 矩形描画
                DrawFillRect(x, y, width, height, thumbRenderColor, isClip);
            }
        }


        /// <summary>
        /// スクロール不足量
        /// </summary>
        /// <returns></returns>
        private float GetScrollOrg()
        {
            // How far the window's start lies past the content's start on the scroll axis, never
            // negative. It turns Value into an offset relative to the window.
            var clip = GetChildClipRectangle();
            float org = 0.0f;
            if (IsHorizontal()) {
                // Horizontal
                org = clip.Left - targetAreaRectangle.Left;
            } else {
                org = clip.Top - targetAreaRectangle.Top;
            }
            if (org < 0) {
                org = 0;
            }
            return org;
        }
        /// <summary>
        /// スクロール量取得
        /// </summary>
        /// <returns></returns>
        private float GetScrollRange()
        {
            // Length of the union of window and content on the scroll axis, minus the window
            // length. For example, a window top 100 with height 200 and content 100..600 give 300.
            // Content that fits gives 0.
            float range = 0;
            System.Drawing.RectangleF clip = GetChildClipRectangleF();
            if (IsHorizontal()) {
                // Horizontal
                var right = Math.Max(clip.Right, targetAreaRectangle.Right);
                var left  = Math.Min(clip.Left, targetAreaRectangle.Left);
                range     = right - left - clip.Width;
            } else {
                var bottom = Math.Max(clip.Bottom, targetAreaRectangle.Bottom);
                var top    = Math.Min(clip.Top, targetAreaRectangle.Top);
                range      = bottom - top - clip.Height;
            }
            if (range < 0) {
                range = 0;
            }
            return range;
        }

        /// <summary>
        /// サムの占める割合を返す
        /// </summary>
        /// <returns></returns>
        private float GetThumbRatio()
        {
            // Visible share of the whole span. For example, a window of 200 with a range of 300
            // gives 0.4. An empty span gives 0.
            float scrollOrg = GetScrollRange();
            Rectangle childClip = GetChildClipRectangle();
            float visibleSize = 0;
            if (IsHorizontal()) {
                visibleSize = childClip.Width;
            } else {
                visibleSize = childClip.Height;
            }

            float thumbSize = visibleSize + scrollOrg;
            if (thumbSize > 0) {
                thumbSize = visibleSize / thumbSize;
            }
            else {
                thumbSize = 0;
            }
            thumbSize = Util.Clamp(thumbSize, 0f, 1f);
            return thumbSize;
        }


        /// <summary>
        /// スクロール描画オフセット
        /// </summary>
        /// <returns></returns>
        public Vector2 GetRenderOffset()
        {
            // Offset is the clamped Value minus GetScrollOrg on the scroll axis, or zero when
            // nothing can scroll. For example, Value 120 with org 0 gives 120.
            Vector2 offset = Vector2.Zero;
            float scrollOrg = GetScrollRange();
            if (scrollOrg > 0) {
                float currentPos = Value;
                currentPos = Util.Clamp(currentPos, 0f, scrollOrg) - GetScrollOrg();

                if (IsHorizontal()) {
                    offset.X = currentPos;
                }
                else {
                    offset.Y = currentPos;
                }
            }
            return offset;
        }

        /// <summary>
        /// 描画クリップ用矩形作成
        /// </summary>
        /// <returns></returns>
        public System.Drawing.RectangleF GetChildClipRectangleF()
        {
            // Window position from MenuItem is relative to the parent's render position.
            float x = windowX;
            float y = windowY;
            if (Parent != null) {
                Vector2 parentRenderOffset = Parent.GetRenderPosition();
                x += parentRenderOffset.X;
                y += parentRenderOffset.Y;
            }

            return new System.Drawing.RectangleF(x, y, windowW, windowH);
        }
        public override Rectangle GetChildClipRectangle()
        {
            return GetRectangle(GetChildClipRectangleF());
        }

        public System.Drawing.RectangleF GetVisibleRectangleF()
        {
            System.Drawing.RectangleF result = GetChildClipRectangleF();

            float scrollRange = GetScrollRange();
            // Uses targetValue rather than currentValue, so the result is where scrolling is
            // heading, not what is shown yet.
            float pos = targetValue;
            pos = Util.Clamp(pos, 0f, scrollRange) - GetScrollOrg();

            if (IsHorizontal()) {
                result.X += pos;
            } else {
                result.Y += pos;
            }

            return result;
        }
        private Rectangle GetVisibleRectangle()
        {
            return GetRectangle(GetVisibleRectangleF());
        }

        /// <summary>
        /// 内側に一回でも収まるように表示座標を変える
        /// 主に矩形選択のカーソル位置合わせ用
        /// </summary>
        /// <param name="rect"></param>
        public void AdjustViewPort(System.Drawing.RectangleF rect)
        {
            float scrollRange = GetScrollRange();
            if (scrollRange > 0) {
                System.Drawing.RectangleF visible = GetVisibleRectangleF();
                Rectangle childClip = GetChildClipRectangle();

                // 今の表示範囲を基に調整する
                if (IsHorizontal()) {
                    if (rect.Left < visible.Left) {
                        // Sets the target so the given edge is just inside the window with a 1
                        // unit gap. For example, vertical with childClip.Top 100, org 0, height
                        // 200 and rect.Bottom 450 gives 450 + 1 - 200 - 100 = 151.
                        targetValue = rect.Left - 1 - (childClip.Left - GetScrollOrg());
                    } else if (rect.Right > visible.Right) {
                        targetValue = rect.Right + 1 - childClip.Width - (childClip.Left - GetScrollOrg());
                    }
                } else {
                    if (rect.Top < visible.Top) {
                        targetValue = rect.Top - 1 - (childClip.Top - GetScrollOrg());
                    } else if (rect.Bottom > visible.Bottom) {
                        targetValue = rect.Bottom + 1 - childClip.Height - (childClip.Top - GetScrollOrg());
                    }
                }

                // 範囲を超えないように
                targetValue = Util.Clamp(targetValue, 0f, scrollRange);
            }
        }

        /// <summary>
        /// 内側にあるかどうかの検査
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Side IsInsideWindow(System.Drawing.RectangleF rect)
        {
            // Returns the side where rect sticks out of the visible window, or None when it fits
            // or is longer than the window and cannot fit at all.
            System.Drawing.RectangleF visible = GetVisibleRectangleF();
            if (IsHorizontal()) {
                // 横幅オーバー
                if (rect.Width > visible.Width) {
                    return Side.None;
                }

                // 押し出し
                if (rect.Left < visible.Left) {
                    return Side.Left;
                } else if (rect.Right > visible.Right) {
                    return Side.Right;
                }
            } else {
                // 縦幅オーバー
                if (rect.Height > visible.Height) {
                    return Side.None;
                }

                // 押し出し
                if (rect.Top < visible.Top) {
                    return Side.Up;
                }
                else if (rect.Bottom > visible.Bottom) {
                    return Side.Down;
                }
            }
            return Side.None;
        }

        /// <summary>
        /// 表示矩形を超えない場合はTrue
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public bool IsWindowInside(System.Drawing.RectangleF rect)
        {
            // Compares only the length along the scroll axis against the window, not the position.
            System.Drawing.RectangleF wsize = GetChildClipRectangleF();
            if (IsHorizontal()) {
                if (rect.Width <= wsize.Width) {
                    return true;
                }
            } else {
                if (rect.Height <= wsize.Height) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// テクスチャの解放
        /// </summary>
        /// <param name="tex"></param>
        internal static void Release(ref Texture tex)
        {
            // Unloads the image and nulls the caller's field, so a second call does nothing.
            if (tex != null) {
                Graphics.UnloadImage(tex);
                tex = null;
            }
        }

        /// <summary>
        /// サムの移動開始座標と移動範囲を調整する
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="range"></param>
        /// <param name="thumbSize"></param>
        /// <param name="margin"></param>
        internal static void AdjustThumbRange(ref float pos, ref float range, float thumbSize, float margin)
        {
            // Travel is the track minus both margins and the thumb. If that is negative, the start
            // moves to the track's middle and the travel becomes 0.
            float orgRange = range;
            range -= (margin * 2 + thumbSize);

            if (range < 0) {
                // 中央に寄せる
                pos += (orgRange * 0.5f);
                range = 0;
            } else {
                // オフセット分
                pos += (margin + thumbSize * 0.5f);
            }
        }

        /// <summary>
        /// Values returned by IsInsideWindow, with None as -1.
        /// </summary>
        public enum Side
        {
            None = -1,
            Up = 0,
            Down,
            Left,
            Right,
        }
    }
}
