/*
 * Computes where a telop text is drawn inside its frame and scrolls it. The constructors and
 * SetTelopParameter measure the whole text and its first and last characters with
 * TextDrawer.MeasureString, scaled by telopTextScale, and then place the start position by
 * alignment. Update or UpdateTelopText is called each frame to wait out waitTime and then move the
 * text, wrapping it to the opposite side once it has fully left the frame. The head and tail
 * character widths act as gaps, so the wrapped text re-enters just outside the frame.
 */
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    public class TelopPosition
    {
        // 現在位置
        private Vector2 position;
        /// <summary>
        /// Top-left of the text in frame coordinates, including the alignment offset; only this
        /// class writes it.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            private set { position = value; }
        }

        // 移動速度
        private Vector2 velocity;

        // 開始時の待ち時間
        private float waitTime;

        // テロップ表示枠サイズ
        private Vector2 telopFrameSize;

        // テロップテキストのサイズ
        private Vector2 telopTextSize;

        // テロップ文字のスケール
        private float telopTextScale;

        // 先頭文字のサイズ
        private Vector2 headCharacterSize;

        // 末尾文字のサイズ
        private Vector2 tailCharacterSize;

        /// <summary>
        /// Read by GetPositionConsiderHorizontalAlignment; the float constructor sets it to Left
        /// only when the text was measured.
        /// </summary>
        private TextDrawer.HorizontalAlignment horizontalAlignment;
        /// <summary>
        /// Read, but not set, by the Vector2 SetTelopParameter overload.
        /// </summary>
        private TextDrawer.VerticalAlignment verticalAlignment;

        private TelopPosition() { }

        public TelopPosition(float velocity, float waitTime, float telopFrameWidth, string telopText, float telopTextScale, TextDrawer textDrawer)
        {
            Position = new Vector2(0, 0);
            this.velocity = new Vector2(velocity, 0);
            this.waitTime = waitTime;
            this.telopFrameSize = new Vector2(telopFrameWidth, 0);
            this.telopTextScale = telopTextScale;
            telopTextSize = new Vector2(0, 0);
            headCharacterSize = new Vector2(0, 0);
            tailCharacterSize = new Vector2(0, 0);

            // Without a TextDrawer every size stays zero, so with a non-negative frame width
            // Update never moves the text.
            if (textDrawer != null)
            {
                if (telopText == string.Empty)
                {
                    telopTextSize = new Vector2(0, 0);
                    headCharacterSize = new Vector2(0, 0);
                    tailCharacterSize = new Vector2(0, 0);
                }
                else
                {
                    this.telopTextSize = textDrawer.MeasureString(telopText) * this.telopTextScale;
                    this.headCharacterSize = textDrawer.MeasureString(telopText[0].ToString()) * this.telopTextScale;
                    this.tailCharacterSize = textDrawer.MeasureString(telopText[telopText.Length - 1].ToString()) * this.telopTextScale;
                    this.horizontalAlignment = TextDrawer.HorizontalAlignment.Left;
                    this.verticalAlignment = TextDrawer.VerticalAlignment.Top;
                }
            }
        }

        /// <summary>
        /// Chains with velocity 0 and only the frame width, then overwrites velocity and the full
        /// frame size so the height is available for vertical alignment.
        /// </summary>
        public TelopPosition(Vector2 velocity, float waitTime, Vector2 telopFrameSize, string telopText, float telopTextScale, TextDrawer textDrawer, TextDrawer.HorizontalAlignment horizontalAlignment, TextDrawer.VerticalAlignment verticalAlignment)
            : this(0, waitTime, telopFrameSize.X, telopText, telopTextScale, textDrawer)
        {
            this.velocity = velocity;
            this.telopFrameSize = telopFrameSize;

            this.horizontalAlignment = horizontalAlignment;
            this.verticalAlignment = verticalAlignment;
            // The horizontal cases replace Position with Y 0, so vertical alignment must run
            // afterwards to set Y.
            switch (horizontalAlignment)
            {
                case TextDrawer.HorizontalAlignment.Left:

                    break;
                case TextDrawer.HorizontalAlignment.Right:
                    Position = new Vector2(telopFrameSize.X - telopTextSize.X, 0);
                    break;
                case TextDrawer.HorizontalAlignment.Center:
                    // Example: frame (200, 40) and text (120, 20), centered both ways, give X 100
                    // - 60 = 40 and Y 20 - 10 = 10.
                    Position = new Vector2(telopFrameSize.X / 2 - telopTextSize.X / 2, 0);
                    break;
            }
            switch (verticalAlignment)
            {
                case TextDrawer.VerticalAlignment.Top:
                    break;
                case TextDrawer.VerticalAlignment.Bottom:
                    position.Y = telopFrameSize.Y - telopTextSize.Y;
                    break;
                case TextDrawer.VerticalAlignment.Center:
                    position.Y = telopFrameSize.Y / 2 - telopTextSize.Y / 2;
                    break;
            }
        }


        /// <summary>
        /// 基準位置を考慮した位置を返す
        /// </summary>
        /// <returns></returns>
        public Vector2 GetPositionConsiderHorizontalAlignment()
        {
            // Removes the alignment offset so the result is measured from the left-aligned start:
            // frame 200, text 120, Right and Position.X 80 give 0.
            var tmpPos = Position;
            switch (this.horizontalAlignment)
            {
                case TextDrawer.HorizontalAlignment.Left:

                    break;
                case TextDrawer.HorizontalAlignment.Right:
                    tmpPos -= new Vector2(telopFrameSize.X - telopTextSize.X, 0);
                    break;
                case TextDrawer.HorizontalAlignment.Center:
                    tmpPos -= new Vector2(telopFrameSize.X / 2 - telopTextSize.X / 2, 0);
                    break;
            }
            return tmpPos;
        }

        /// <summary>
        /// 設定値の更新
        /// </summary>
        /// <param name="velocity"></param>
        /// <param name="waitTime"></param>
        /// <param name="telopFrameWidth"></param>
        /// <param name="telopText"></param>
        /// <param name="telopTextScale"></param>
        /// <param name="textDrawer"></param>
        public void SetTelopParameter(float velocity, float waitTime, float telopFrameWidth, string telopText, float telopTextScale, TextDrawer textDrawer)
        {
            // Resets the position to the origin and leaves both alignment fields as they were.
            Position = new Vector2(0, 0);
            this.velocity = new Vector2(velocity, 0);
            this.waitTime = waitTime;
            this.telopFrameSize = new Vector2(telopFrameWidth, 0);
            this.telopTextScale = telopTextScale;
            telopTextSize = new Vector2(0, 0);
            headCharacterSize = new Vector2(0, 0);
            tailCharacterSize = new Vector2(0, 0);

            if (textDrawer != null)
            {
                if (telopText == string.Empty)
                {
                    telopTextSize = new Vector2(0, 0);
                    headCharacterSize = new Vector2(0, 0);
                    tailCharacterSize = new Vector2(0, 0);
                }
                else
                {
                    this.telopTextSize = textDrawer.MeasureString(telopText) * this.telopTextScale;
                    this.headCharacterSize = textDrawer.MeasureString(telopText[0].ToString()) * this.telopTextScale;
                    this.tailCharacterSize = textDrawer.MeasureString(telopText[telopText.Length - 1].ToString()) * this.telopTextScale;
                }
            }
        }

        public void SetTelopParameter(Vector2 velocity, float waitTime, Vector2 telopFrameSize, string telopText, float telopTextScale, TextDrawer textDrawer, TextDrawer.HorizontalAlignment horizontalAlignment)
        {
            // Measures the text through the float overload, then replaces velocity and frame size
            // with the full vectors.
            SetTelopParameter(velocity.X, waitTime, telopFrameSize.X, telopText, telopTextScale, textDrawer);
            this.velocity = velocity;
            this.telopFrameSize = telopFrameSize;

            this.horizontalAlignment = horizontalAlignment;
            position = Vector2.Zero;
            switch (horizontalAlignment)
            {
                case TextDrawer.HorizontalAlignment.Left:

                    break;
                case TextDrawer.HorizontalAlignment.Right:
                    position.X = telopFrameSize.X - telopTextSize.X;
                    break;
                case TextDrawer.HorizontalAlignment.Center:
                    position.X = telopFrameSize.X / 2 - telopTextSize.X / 2;
                    break;
            }

            // This overload takes no vertical alignment, so it uses the value already stored in
            // verticalAlignment.
            switch (verticalAlignment)
            {
                case TextDrawer.VerticalAlignment.Top:
                    break;
                case TextDrawer.VerticalAlignment.Bottom:
                    position.Y = telopFrameSize.Y - telopTextSize.Y;
                    break;
                case TextDrawer.VerticalAlignment.Center:
                    position.Y = telopFrameSize.Y / 2 - telopTextSize.Y / 2;
                    break;
            }
        }

        public void Update(float elapsedTime)
        {
            // テロップがクライアント領域に収まる場合は何もしない
            if (telopFrameSize.X >= telopTextSize.X)
            {
                // Returning before the wait branch means a text that fits never uses up its wait
                // time.
                return;
            }

            // 待ち時間があったら待つ
            if (waitTime > 0)
            {
                waitTime -= elapsedTime;
                return;
            }
            // Only the sign is used, to pick the wrap direction; the step itself uses the unscaled
            // velocity.X.
            float telopTextVelocity = velocity.X * telopTextScale;

            // 位置+(速度×経過時間)
            Position = Position + new Vector2(velocity.X * elapsedTime
                                              , 0);

            if (telopTextVelocity < 0)
            {
                // Example moving left with text width 300, tail 10, head 12 and frame 200: once X
                // drops below -320, the text jumps to 212, just right of the frame.
                if (Position.X < -telopTextSize.X - tailCharacterSize.X * 2)
                {
                    Position = new Vector2(telopFrameSize.X + headCharacterSize.X, 0);
                }
            }
            else
            {
                if (Position.X > telopFrameSize.X + headCharacterSize.X)
                {
                    // Moving right, the text leaves past the right edge and restarts left of the
                    // frame, offset by its width plus two tail widths.
                    Position = new Vector2(-telopTextSize.X - tailCharacterSize.X * 2, 0);
                }
            }
        }

        /// <summary>
        /// Scrolls even when the text fits the frame, and also moves Y by velocity.Y, which is
        /// never wrapped.
        /// </summary>
        public void UpdateTelopText(float elapsedTime)
        {
            // 待ち時間があったら待つ
            if (waitTime > 0)
            {
                waitTime -= elapsedTime;
                return;
            }

            float telopTextVelocity = velocity.X * telopTextScale;

            // 位置+(速度×経過時間)
            Position += new Vector2(velocity.X * elapsedTime
                                              , 0);

            if (telopTextVelocity < 0)
            {
                if (Position.X < -telopTextSize.X - tailCharacterSize.X * 2)
                {
                    // Only X is written, so the accumulated Y offset survives the wrap.
                    position.X = telopFrameSize.X + headCharacterSize.X;
                }
            }
            else
            {
                if (Position.X > telopFrameSize.X + headCharacterSize.X)
                {
                    position.X = -telopTextSize.X - tailCharacterSize.X * 2;
                }
            }

            // 位置+(速度×経過時間)
            Position += new Vector2(0
                                              , velocity.Y * elapsedTime);
        }
    }
}
