using System;
using Microsoft.Xna.Framework;
using Texture = Mellero.Common.Resource.Texture;

namespace Mellero.Engine
{
    /// <summary>
    /// Draws a frame from a loaded texture cut into three by three parts: the corners keep their
    /// size, the edges stretch along their side and the centre fills the rest. The padding on each
    /// side is the size of its frame part, a third of the texture. Without a texture it draws
    /// nothing and has no padding.
    /// </summary>
    public class WindowDrawer
    {
        Texture texture;
        // A window is never drawn smaller than its frame; a plain nine-slice is drawn at any size.
        bool isWindow;

        public int paddingLeft, paddingRight, paddingTop, paddingBottom;

        public WindowDrawer(Texture texture, bool isWindow = true)
        {
            this.texture = texture;
            this.isWindow = isWindow;
            if (texture != null)
            {
                paddingLeft = paddingRight = Graphics.GetImageWidth(texture) / 3;
                paddingTop = paddingBottom = Graphics.GetImageHeight(texture) / 3;
            }
        }

        public void Release()
        {
            texture = null;
        }

        public Vector2 GetRenderSize(Vector2 size)
        {
            if (!isWindow)
            {
                return size;
            }
            return new Vector2(Math.Max(size.X, paddingLeft + paddingRight), Math.Max(size.Y, paddingTop + paddingBottom));
        }

        public Rectangle GetRectangle(Vector2 position, Vector2 size)
        {
            var renderSize = GetRenderSize(size);
            return new Rectangle((int)position.X, (int)position.Y, (int)renderSize.X, (int)renderSize.Y);
        }

        /// <summary>
        /// With keepEdgeSize the frame parts keep their size; without it they shrink to fit a size
        /// smaller than the frame, as a slider's fill does near zero.
        /// </summary>
        public void Draw(Vector2 position, Vector2 size, Color color, bool keepEdgeSize = true, bool clip = false)
        {
            if (texture == null)
            {
                return;
            }
            if (keepEdgeSize)
            {
                size = GetRenderSize(size);
            }
            int width = Graphics.GetImageWidth(texture);
            int height = Graphics.GetImageHeight(texture);
            float scaleX = keepEdgeSize ? 1 : Math.Min(1, size.X / (paddingLeft + paddingRight));
            float scaleY = keepEdgeSize ? 1 : Math.Min(1, size.Y / (paddingTop + paddingBottom));
            int[] srcX = { 0, paddingLeft, width - paddingRight, width };
            int[] srcY = { 0, paddingTop, height - paddingBottom, height };
            float[] destX = { position.X, position.X + paddingLeft * scaleX, position.X + size.X - paddingRight * scaleX, position.X + size.X };
            float[] destY = { position.Y, position.Y + paddingTop * scaleY, position.Y + size.Y - paddingBottom * scaleY, position.Y + size.Y };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    var dest = new Rectangle((int)destX[i], (int)destY[j], (int)(destX[i + 1] - destX[i]), (int)(destY[j + 1] - destY[j]));
                    var src = new Rectangle(srcX[i], srcY[j], srcX[i + 1] - srcX[i], srcY[j + 1] - srcY[j]);
                    Graphics.DrawImage(texture, dest, src, clip, 0, color);
                }
            }
        }
    }
}
