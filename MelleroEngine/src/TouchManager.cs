/*
 * Rectangular touch hit-testing. TouchRectCollider tests points and rectangles against an
 * axis-aligned box and answers with its integer result or RESULT_OUT_OF_RANGE. TouchCollieders
 * keeps an ordered list of colliders and reports the first hit, and the row and column subclasses
 * fill that list by slicing one area into equal strips, so CreateColliders must run before their
 * hit tests. Static helpers turn a touch on a slider rectangle into a clamped offset or a step
 * value, and Draw overlays each collider as a translucent box in cycling colors.
 */
using System.Collections.Generic;
using SharpZalvabexMath;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.GameData;
using Vector2 = SharpZalvabexMath.Vector2;
using Rectangle = SharpZalvabexMath.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace Mellero.Engine
{
    /// <summary>
    /// タッチ座標集
    /// ID(result)が１つ以上あるプロパティがある場合に大きいことを優先するので
    /// 重なった部分に大きい値を振っていくと下のIDが出来なくなるので気をつけること
    ///
    /// 上記を行う場合は別のオブジェクトでコライダーを管理し、
    /// このオブジェクトを２つ作成し、それ用のコライダーを渡すみたいな感じにすると良いかも
    /// </summary>
    public class TouchCollieders
    {
        /// <summary>
        /// Checked in insertion order; the first hit wins.
        /// </summary>
        protected List<TouchCollider> colliders = new List<TouchCollider>();

        public TouchCollieders()
        {
        }

        /// <summary>
        /// Returns the first collider result that is not RESULT_OUT_OF_RANGE (-2), and an empty
        /// list also yields -2, so overlapping colliders answer with the one added first.
        /// </summary>
        public int IsTouchingAny(Vector2 touchPos)
        {
            int result = TouchCollider.RESULT_OUT_OF_RANGE;
            foreach (var c in colliders)
            {
                result = c.IsTouching(touchPos);
                if (result != (TouchCollider.RESULT_OUT_OF_RANGE))
                    return result;
            }
            return result;
        }

        /// <summary>
        /// True only when every collider misses, and also for an empty list.
        /// </summary>
        public bool AreOutOfRange(Vector2 touchPos)
        {
            foreach (var c in colliders)
            {
                if (!c.IsOutOfRange(touchPos))
                    return false;
            }
            return true;
        }

        public void Draw()
        {
            // Colors start at opaque red and advance one step per collider.
            Color color = new Color(255, 0, 0, 255);
            foreach (var col in colliders)
            {
                col.Draw(color);
                color = GetNextColor(color);
            }
        }

        public void AddCollider(TouchCollider coolider)
        {
            colliders.Add(coolider);
        }

        public void Clear()
        {
            colliders.Clear();
        }

        /// <summary>
        /// Walks the hue wheel in steps of 85, from red through yellow, green, cyan and blue toward
        /// magenta, and is back at red after 17 colors. In the blue branch the second check is not
        /// an else, so the step that brings G to 0 also adds 85 to R, and pure blue (0, 0, 255)
        /// never appears. Colors with no channel at 255 are returned unchanged.
        /// </summary>
        private Color GetNextColor(Color color)
        {
            if (color.R == 255)
            {
                if (color.G == 255)
                    color.R -= 85;
                else if (color.B > 0)
                    color.B -= 85;
                else if (color.B == 0)
                    color.G += 85;
            }
            else if (color.G == 255)
            {
                if (color.B == 255)
                    color.G -= 85;
                else if (color.R > 0)
                    color.R -= 85;
                else if (color.R == 0)
                    color.B += 85;
            }
            else if (color.B == 255)
            {
                if (color.G > 0)
                    color.G -= 85;
                if (color.G == 0)
                    color.R += 85;
            }
            return new Color(color.R, color.G, color.B, color.A);
        }
        /// <summary>
        /// スライダーのタッチ地点を取得する
        ///
        /// sliderPosとtouchPosが同じだった場合、Vector2(0, 0)を返す
        ///
        /// sliderSizeの範囲外の値の場合、
        /// それぞれの方向でのもっとも近いsliderSizeの値にクランプする
        /// </summary>
        /// <param name="sliderPos">スライダーの位置</param>
        /// <param name="sliderSize">スライダーの大きさ</param>
        /// <param name="touchPos">タッチされた位置</param>
        /// <returns></returns>
        public static Vector2 GetSliderTouchPosition(Vector2 sliderPos, Vector2 sliderSize, Vector2 touchPos)
        {
            // Offset from the slider origin, clamped to the slider, with Y flipped so the bottom
            // edge reads 0: slider (100, 50), size (200, 40) and touch (150, 60) give (50, 10) and
            // then (50, 30).
            Vector2 inPos = touchPos - sliderPos;
            inPos.x = Util.Clamp(inPos.x, 0, sliderSize.x);
            inPos.y = Util.Clamp(inPos.y, 0, sliderSize.y);
            inPos.y = sliderSize.y - inPos.y;
            return inPos;
        }
        /// <summary>
        /// 横方向のスライダーのタッチした値を取得する
        ///
        /// </summary>
        /// <param name="sliderPos"></param>
        /// <param name="sliderSize"></param>
        /// <param name="stepCount"></param>
        /// <param name="touchPos"></param>
        /// <returns></returns>
        public static int GetSliderValueFromMouseHorizontalPosition(Vector2 sliderPos, Vector2 sliderSize, int stepCount, Vector2 touchPos)
        {
            Vector2 position = GetSliderTouchPosition(sliderPos, sliderSize, touchPos);
            int result = 0;
            // Truncated proportion of the clamped X; a touch on the right edge gives stepCount
            // itself, so the range is 0..stepCount. Width 200, stepCount 10 and offset 150 give 7,
            // and a non-positive width returns 0.
            if (sliderSize.x > 0)
                result = (int)((position.x * stepCount) / sliderSize.x);
            return result;
        }
        /// <summary>
        /// 縦方向のスライダーのタッチした値を取得する
        ///
        /// </summary>
        /// <param name="sliderPos"></param>
        /// <param name="sliderSize"></param>
        /// <param name="stepCount"></param>
        /// <param name="touchPos"></param>
        /// <returns></returns>
        public static int GetSliderValueFromMouseVerticalPosition(Vector2 sliderPos, Vector2 sliderSize, int stepCount, Vector2 touchPos)
        {
            Vector2 position = GetSliderTouchPosition(sliderPos, sliderSize, touchPos);
            int result = 0;
            // Uses the flipped Y, so the bottom edge gives 0 and the top edge gives stepCount; a
            // non-positive height returns 0.
            if (sliderSize.y > 0)
                result = (int)((position.y * stepCount) / sliderSize.y);
            return result;
        }
        /// <summary>
        /// スライダーの上にタッチ位置があるかどうか
        /// </summary>
        /// <param name="sliderPos"></param>
        /// <param name="sliderSize"></param>
        /// <param name="touchPos"></param>
        /// <returns></returns>
        public static bool IsMouseOnSlider(Vector2 sliderPos, Vector2 sliderSize, Vector2 touchPos)
        {
            var position = touchPos - sliderPos;
            // Edges count as being on the slider.
            if ((position.x < 0) || (position.x > sliderSize.x) || (position.y < 0) || (position.y > sliderSize.y))
                return false;
            return true;
        }
    }

    public abstract class SlicingTouchCollieder : TouchCollieders
    {
        /// <summary>
        /// Both implementations here clear the list first, so each call replaces the previous
        /// slicing.
        /// </summary>
        public abstract void CreateColliders(Vector2 position, Vector2 size, int sliceCount);
    }

    public class TouchCollidersForRow:SlicingTouchCollieder
    {
        public TouchCollidersForRow()
            : base()
        {
        }

        public override void CreateColliders(Vector2 position, Vector2 size, int row)
        {
            Clear();
            // Equal-height strips at increasing y, where the first strip gets result row - 1 and
            // the last gets 0. Example: size.y 90 and row 3 give strips at +0, +30 and +60 with
            // results 2, 1 and 0. A row of 0 or less adds nothing.
            float rowHeight = size.y / row;
            Vector2 rowCollideSize = new Vector2(size.x, rowHeight);
            for (int i = 0; i < row; i++)
            {
                // Shared borders belong to both strips, and IsTouchingAny then returns the strip
                // added earlier, which is the one with the larger result.
                var collider = new TouchRectCollider(position, rowCollideSize, row - i - 1);
                AddCollider(collider);
                position.y += rowHeight;
            }
        }
    }

    public class TouchCollidersForColumn : SlicingTouchCollieder
    {
        public TouchCollidersForColumn()
            : base()
        {
        }

        public override void CreateColliders(Vector2 position, Vector2 size, int column)
        {
            Clear();
            // columnHeight holds the width of one strip; results run 0..column-1 with increasing
            // x, and on a shared border the lower result wins.
            float columnHeight = size.x / column;
            Vector2 columnCollideSize = new Vector2(columnHeight, size.y);
            for (int i = 0; i < column; i++)
            {
                var collider = new TouchRectCollider(position, columnCollideSize, i);
                AddCollider(collider);
                position.x += columnHeight;
            }
        }
    }

    public abstract class TouchCollider
    {
        /// <summary>
        /// Returns the collider's result when hit, otherwise RESULT_OUT_OF_RANGE.
        /// </summary>
        public abstract int IsTouching(Vector2 touchPos);

        /// <summary>
        /// タッチ部分の中央を取る
        /// </summary>
        /// <param name="touchPos"></param>
        /// <param name="centerLength">中央を取る場合に余裕を持ったりする場合</param>
        /// <returns></returns>
        public abstract int IsTouchingCenter(Vector2 touchPos, float centerLength);
        /// <summary>
        /// Returns the result together with the edge or corner touched, or RESULT_OUT_OF_RANGE with
        /// EdgePosition.None.
        /// </summary>
        public abstract System.Tuple<int, EdgePosition> IsTouchingEdge(Vector2 touchPos, float edgeLength);
        public abstract bool IsOutOfRange(Vector2 touchPos);
        public abstract int CollideRectangele(Rectangle rectangle);
        public abstract bool IsOutOfRange(Rectangle rectangle);
        /// <summary>
        /// Returns the result only when the given rectangle encloses the whole collider.
        /// </summary>
        public abstract int CoverRectangle(Rectangle rectangle);
        public abstract void Draw(Color color);
        /// <summary>
        /// Distinct from the default result -1, which colliders built without a result return.
        /// </summary>
        public const int RESULT_OUT_OF_RANGE = -2;

        public enum EdgePosition
        {
            None = -1,
            Left,
            Right,
            Top,
            Bottom,
            LeftTop,
            LeftBottom,
            RightTop,
            RightBottom
        };
        protected static readonly int Alpha = 100;
        /// <summary>
        /// Used to premultiply debug draw colors by Alpha / 255, about 0.39.
        /// </summary>
        protected static readonly float FloatAlpha = Alpha / 255f;
        /// <summary>
        /// Value handed back on a hit; -1 unless a constructor sets it.
        /// </summary>
        protected int result = -1;

        protected TouchCollider()
        {
        }

        protected TouchCollider(int result)
        {
            this.result = result;
        }
    }

    /// <summary>
    /// 範囲内のタッチ地点を記憶するコライダー
    /// </summary>
    public class TouchRectCollider : TouchCollider
    {
        private Vector2 position;
        private Vector2 length;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public Vector2 Length
        {
            get { return length; }
            set { length = value; }
        }
        /// <summary>
        /// Converts to an XNA rectangle, truncating each float to int; the setter copies the
        /// integer fields back.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle Rectangle
        {
            get
            {
                return new Microsoft.Xna.Framework.Rectangle((int)Position.x, (int)Position.y, (int)Length.x, (int)Length.y);
            }
            set
            {
                position.x = value.X;
                position.y = value.Y;
                length.x = value.Width;
                length.y = value.Height;
            }
        }

        private TouchRectCollider()
            : base()
        {
        }

        /// <summary>
        /// Constructors without a result keep the default -1.
        /// </summary>
        public TouchRectCollider(Vector2 position, Vector2 length)
        {
            Position = position;
            Length = length;
        }

        public TouchRectCollider(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 length)
        {
            Position = new Vector2(position.X, position.Y);
            Length = new Vector2(length.X, length.Y);
        }

        public TouchRectCollider(Vector2 position, Vector2 length, int result)
            : base(result)
        {
            Position = position;
            Length = length;
        }

        public TouchRectCollider(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 length, int result)
            : base(result)
        {
            Position = new Vector2(position.X, position.Y);
            Length = new Vector2(length.X, length.Y);
        }

        public override int IsTouching(Vector2 touchPos)
        {
            if (IsOutOfRange(touchPos))
                return RESULT_OUT_OF_RANGE;
            return result;
        }

        /// <summary>
        /// A hit needs the touch inside the box and inside a square reaching centerLength from the
        /// center on each axis: a 100 x 50 box at the origin with centerLength 10 accepts x 40..60
        /// and y 15..35.
        /// </summary>
        public override int IsTouchingCenter(Vector2 touchPos, float centerLength)
        {
            if (IsOutOfRange(touchPos))
                return RESULT_OUT_OF_RANGE;
            float centerX = Position.x + (length.x * 0.5f);
            float centerY = Position.y + (length.y * 0.5f);
            if (touchPos.x >= centerX - centerLength && touchPos.x <= centerX + centerLength
                && touchPos.y >= centerY - centerLength && touchPos.y <= centerY + centerLength)
                return result;
            return RESULT_OUT_OF_RANGE;
        }

        public override System.Tuple<int, EdgePosition> IsTouchingEdge(Vector2 touchPos, float edgeLength)
        {
            // Each band spans edgeLength on both sides of a side, so touches just outside the box
            // count. Left is tested before right, and corners before plain sides. Example: box (0,
            // 0, 100, 50), edgeLength 5 and touch (3, 48) fall in the left band with y in 45..55,
            // so the answer is LeftBottom.
            if (touchPos.x >= Position.x - edgeLength && touchPos.x <= Position.x + edgeLength)//左辺の側にある
            {
                if (touchPos.y >= Position.y - edgeLength && touchPos.y <= Position.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.LeftTop);
                else if (touchPos.y >= Position.y + Length.y - edgeLength && touchPos.y <= Position.y + Length.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.LeftBottom);
                else if (touchPos.y >= Position.y - edgeLength && touchPos.y <= Position.y + Length.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.Left);
            }
            if (touchPos.x >= Position.x + Length.x - edgeLength && touchPos.x <= Position.x + Length.x + edgeLength)//右辺の側にある
            {
                if (touchPos.y >= Position.y - edgeLength && touchPos.y <= Position.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.RightTop);
                else if (touchPos.y >= Position.y + Length.y - edgeLength && touchPos.y <= Position.y + Length.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.RightBottom);
                else if (touchPos.y >= Position.y - edgeLength && touchPos.y <= Position.y + Length.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.Right);
            }
            // Top and bottom are only reached when the touch is in neither side band.
            if (touchPos.x >= Position.x - edgeLength && touchPos.x <= Position.x + Length.x + edgeLength)
            {
                if (touchPos.y >= Position.y - edgeLength && touchPos.y <= Position.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.Top);
                else if (touchPos.y >= Position.y + Length.y - edgeLength && touchPos.y <= Position.y + Length.y + edgeLength)
                    return new System.Tuple<int, EdgePosition>(result, EdgePosition.Bottom);
            }
            return new System.Tuple<int, EdgePosition>(RESULT_OUT_OF_RANGE, EdgePosition.None);
        }

        /// <summary>
        /// 範囲外かどうか
        /// </summary>
        /// <param name="touchPos"></param>
        /// <returns></returns>
        public override bool IsOutOfRange(Vector2 touchPos)
        {
            // Edges are inclusive: a touch on the border is in range.
            if (touchPos.x < Position.x)
                return true;
            if (touchPos.x > Position.x + Length.x)
                return true;
            if (touchPos.y < Position.y)
                return true;
            if (touchPos.y > Position.y + Length.y)
                return true;
            return false;
        }

        public override int CollideRectangele(Rectangle rectangle)
        {
            if (IsOutOfRange(rectangle))
                return RESULT_OUT_OF_RANGE;
            return result;
        }

        public override bool IsOutOfRange(Rectangle rectangle)
        {
            float minX = rectangle.x;
            float maxX = rectangle.x + rectangle.width;
            // Negative sizes are normalized so the rectangle can be given from either corner.
            if (rectangle.width < 0)
            {
                minX = rectangle.x + rectangle.width;
                maxX = rectangle.x;
            }
            float minY = rectangle.y;
            float maxY = rectangle.y + rectangle.height;
            if (rectangle.height < 0)
            {
                minY = rectangle.y + rectangle.height;
                maxY = rectangle.y;
            }
            // Separating-axis check; rectangles that only touch at an edge still count as
            // overlapping.
            if (minX > Position.x + Length.x)
                return true;
            if (maxX < Position.x)
                return true;
            if (minY > Position.y + Length.y)
                return true;
            if (maxY < Position.y)
                return true;
            return false;
        }

        public override int CoverRectangle(Rectangle rectangle)
        {
            float minX = rectangle.x;
            float maxX = rectangle.x + rectangle.width;
            if (rectangle.width < 0)
            {
                minX = rectangle.x + rectangle.width;
                maxX = rectangle.x;
            }
            float minY = rectangle.y;
            float maxY = rectangle.y + rectangle.height;
            if (rectangle.height < 0)
            {
                minY = rectangle.y + rectangle.height;
                maxY = rectangle.y;
            }
            // The given rectangle must enclose the collider on both axes; a partial overlap
            // returns RESULT_OUT_OF_RANGE.
            if (minX <= Position.x && maxX >= Position.x + Length.x
                && minY <= Position.y && maxY >= Position.y + Length.y)
                return result;
            return RESULT_OUT_OF_RANGE;
        }

        public override void Draw(Color color)
        {
            // The current sprite offset and viewport size are saved so the viewport can be
            // restored after drawing full-screen.
            float x = Graphics.sInstance.mSpriteOffset.X;
            float y = Graphics.sInstance.mSpriteOffset.Y;
            int vpWidth = Graphics.ViewportWidth;
            int vpHeight = Graphics.ViewportHeight;

            // Premultiplied by alpha, so a channel of 255 becomes about 100.
            color = new Color(
                (byte)(color.R * FloatAlpha),
                (byte)(color.G * FloatAlpha),
                (byte)(color.B * FloatAlpha),
                Alpha);
            //これだと大きい方には描画されない
            Graphics.SetViewport(0, 0, Graphics.ScreenWidth, Graphics.ScreenHeight);
            Graphics.DrawFillRect((int)Position.x, (int)Position.y, (int)Length.x, (int)Length.y, color.R, color.G, color.B, color.A, false, 1);
            // Restores a viewport at the saved sprite offset with the saved size.
            Graphics.SetViewport((int)x, (int)y, vpWidth, vpHeight);
        }

        public void SetPositinAndLength(Vector2 position, Vector2 length)
        {
            Position = position;
            Length = length;
        }

        public void SetPositinAndLength(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 length)
        {
            Position = new Vector2(position.X, position.Y);
            Length = new Vector2(length.X, length.Y);
        }

        /// <summary>
        /// サイズを増やす
        /// </summary>
        /// <param name="size">増減量</param>
        public void Expand(Microsoft.Xna.Framework.Vector2 size)
        {
            // Grows around the center: size (10, 6) shifts Position by (-5, -3) and adds (10, 6)
            // to Length, while negative sizes shrink it.
            Position -= new Vector2(size.X, size.Y) * 0.5f;
            Length += new Vector2(size.X, size.Y);
        }
    }
}
