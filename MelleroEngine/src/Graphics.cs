/*
 * Every static member works through sInstance, the object the constructor stores, so a Graphics
 * must be constructed before any other call here. All image overloads funnel into one private
 * DrawImage, which, like the rectangle and text calls, adds the sprite offset and draws with
 * whichever sprite batch is current. replaceSpriteBatch swaps that batch, so drawing can go to
 * another target. LoadImage and UnloadImage keep a reference count on each texture, and DrawString
 * records each visible string for TakeDrawnText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Texture = Mellero.Common.Resource.Texture;

namespace Mellero.Engine
{
    /// <summary>
    /// Drawing calls over the renderer's active sprite batch. Positions are screen pixels and are
    /// shifted by the sprite offset, the origin SetViewport gives. Every string drawn visibly is
    /// also kept, in draw order, until TakeDrawnText hands the list over (the text screen).
    /// </summary>
    public class Graphics
    {
        public static class Layout
        {
            public static class LayoutParts
            {
            }
        }

        /// <summary>
        /// Set by the constructor; a static call made before any Graphics exists dereferences null
        /// and throws.
        /// </summary>
        public static Graphics sInstance;

        /// <summary>
        /// Screen size is fixed at construction, while the viewport size changes with each
        /// SetViewport call.
        /// </summary>
        public static int ScreenWidth { get; private set; }
        public static int ScreenHeight { get; private set; }
        public static int ViewportWidth { get; private set; }
        public static int ViewportHeight { get; private set; }

        public SharpBrimeTix.Font mLayoutFont;
        /// <summary>
        /// Added to every draw position; the constructor starts it at (0, 0) through SetViewport.
        /// </summary>
        public Vector2 mSpriteOffset;
        // The size every text is drawn at, set by CMD_SETTING_FONT_SCALE.
        public float mFontScale = 1;
        // Fonts by the index callers give (DrawString(0, ...), TextDrawer(0)); 0 is the system font.
        internal List<SharpBrimeTix.Font> mFonts = new List<SharpBrimeTix.Font>();
        /// <summary>
        /// The batch all drawing goes to; replaceSpriteBatch overwrites it without keeping the old
        /// one, so a caller that wants to draw to the screen again must pass back the batch it got
        /// from getSpriteBatch.
        /// </summary>
        SharpBrimeTix.SpriteBatch mSpriteBatch = new SharpBrimeTix.SpriteBatch();
        /// <summary>
        /// Caches one font object per font item guid, so repeated LoadFont calls return the same
        /// object.
        /// </summary>
        Dictionary<Guid, SharpBrimeTix.Font> mLoadedFonts = new Dictionary<Guid, SharpBrimeTix.Font>();
        List<string> mDrawnText = new List<string>();

        public Graphics(int screenWidth, int screenHeight)
        {
            // This must come first, because SetViewport on the next lines writes through
            // sInstance.
            sInstance = this;
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            SetViewport(0, 0, screenWidth, screenHeight);
            // Index 0 is the system font, and the layout font starts as that same object.
            mFonts.Add(new SharpBrimeTix.Font());
            mLayoutFont = mFonts[0];
        }

        public static List<string> TakeDrawnText()
        {
            var text = sInstance.mDrawnText;
            // A fresh list replaces the old one, so the caller owns the returned list and later
            // draws collect into the new one.
            sInstance.mDrawnText = new List<string>();
            return text;
        }

        public static SharpBrimeTix.SpriteBatch getSpriteBatch()
        {
            return sInstance.mSpriteBatch;
        }

        public static void replaceSpriteBatch(SharpBrimeTix.SpriteBatch spriteBatch)
        {
            sInstance.mSpriteBatch = spriteBatch;
        }

        public static void SetViewport(int x, int y, int width, int height)
        {
            // For example, SetViewport(100, 50, w, h) followed by DrawFillRect(10, 10, ...) draws
            // at (110, 60).
            sInstance.mSpriteOffset = new Vector2(x, y);
            ViewportWidth = width;
            ViewportHeight = height;
        }

        public static Vector2 GetSpriteOffset()
        {
            return sInstance.mSpriteOffset;
        }

        /// <summary>
        /// The first load makes the renderer's texture, sized from the image file when it exists;
        /// an attached texture is used as it is. Each LoadImage is undone by one UnloadImage.
        /// </summary>
        public static void LoadImage(Texture tex)
        {
            if (tex.getTexture() == null)
            {
                var native = new SharpBrimeTix.Texture();
                // A missing file leaves the size empty, so the texture is created at 0 by 0.
                var size = System.Drawing.Size.Empty;
                if (File.Exists(tex.path))
                {
                    using (var stream = File.OpenRead(tex.path))
                    using (var image = System.Drawing.Image.FromStream(stream, false, false))
                    {
                        size = image.Size;
                    }
                }
                native.create(size.Width, size.Height);
                tex.attachTexture(native);
            }
            // Each call adds one reference, whether the texture was just created or already
            // attached.
            tex.getTexture().addRef();
        }

        public static void UnloadImage(Texture tex)
        {
            // With no texture the null-conditional gives null, the comparison is false and nothing
            // happens; when the count reaches zero the texture is detached, so the next LoadImage
            // creates a new one.
            if (tex.getTexture()?.removeRef() == 0)
            {
                tex.attachTexture(null);
            }
        }

        public static void UnloadParticle(SharpBrimeTix.ParticleInstance particle)
        {
            particle.Dispose();
        }

        public static int GetImageWidth(Texture tex)
        {
            return tex.getTexture()?.getWidth() ?? 0;
        }

        public static int GetImageHeight(Texture tex)
        {
            return tex.getTexture()?.getHeight() ?? 0;
        }

        // The size of one cell of an image cut into hsliceParam x vsliceParam cells.
        public static int GetDivWidth(Texture tex)
        {
            // This is integer division: a 100-pixel width with hsliceParam 3 gives 33. A slice
            // count of zero throws DivideByZeroException.
            return GetImageWidth(tex) / tex.hsliceParam;
        }

        public static int GetDivHeight(Texture tex)
        {
            return GetImageHeight(tex) / tex.vsliceParam;
        }

        public static void DrawImage(Texture tex, Rectangle dest, Rectangle src)
        {
            DrawImage(tex, dest, src, false, 0, Color.White);
        }

        public static void DrawImage(Texture tex, Rectangle dest, Rectangle src, bool clip, Color color)
        {
            DrawImage(tex, dest, src, clip, 0, color);
        }

        public static void DrawImage(Texture tex, System.Drawing.RectangleF dest, System.Drawing.RectangleF src, bool clip)
        {
            // The float source rectangle is truncated by the int casts, so an X of 1.7 becomes 1.
            DrawImage(tex.getTexture(), dest.X, dest.Y, dest.Width, dest.Height, new Rectangle((int)src.X, (int)src.Y, (int)src.Width, (int)src.Height), Color.White, 0, 0, null, clip);
        }

        public static void DrawImage(Texture tex, Rectangle dest, Rectangle src, bool clip, float angle, Color color, int layer = 0)
        {
            DrawImage(tex, dest, src, color, angle, layer, null, clip);
        }

        public static void DrawImage(Texture tex, Rectangle dest, Rectangle src, Color color, float angle, int layer, SharpBrimeTix.Shader shader, bool clip)
        {
            DrawImage(tex.getTexture(), dest.X, dest.Y, dest.Width, dest.Height, src, color, angle, layer, shader, clip);
        }

        public static void DrawImage(SharpBrimeTix.Texture tex, int x, int y, int layer)
        {
            DrawImage(tex, x, y, tex.getWidth(), tex.getHeight(), new Rectangle(0, 0, tex.getWidth(), tex.getHeight()), Color.White, 0, layer, null, false);
        }

        static void DrawImage(SharpBrimeTix.Texture tex, float x, float y, float width, float height, Rectangle src, Color color, float angle, int layer, SharpBrimeTix.Shader shader, bool clip)
        {
            // An image that is not loaded draws nothing.
            if (tex == null)
            {
                return;
            }
            // All the image overloads end here, so the offset is applied only once per draw.
            var offset = sInstance.mSpriteOffset;
            sInstance.mSpriteBatch.drawSprite(tex, x + offset.X, y + offset.Y, width, height, src.X, src.Y, src.Width, src.Height, ToColor(color), angle, layer, shader, clip);
        }

        /// <summary>
        /// Draws cell (cellX, cellY) of an image cut into cells (see GetDivWidth) at the given size.
        /// </summary>
        public static void DrawChipImageSpecifiedSize(Texture tex, int x, int y, int cellX, int cellY, int width, int height, int r, int g, int b, int a, bool clip = false, int layer = 0)
        {
            DrawChipImageSpecifiedSize(tex, x, y, cellX, cellY, width, height, 0, r, g, b, a, clip, layer);
        }

        public static void DrawChipImageSpecifiedSize(Texture tex, int x, int y, int cellX, int cellY, int width, int height, float angle, int r, int g, int b, int a, bool clip = false, int layer = 0)
        {
            int cellWidth = GetDivWidth(tex);
            int cellHeight = GetDivHeight(tex);
            // The source is one whole cell stretched to width by height: with 32-pixel cells, cell
            // (2, 1) reads (64, 32, 32, 32).
            DrawImage(tex.getTexture(), x, y, width, height, new Rectangle(cellX * cellWidth, cellY * cellHeight, cellWidth, cellHeight), new Color(r, g, b, a), angle, layer, null, clip);
        }

        public static void DrawFillRect(int x, int y, int width, int height, int r, int g, int b, int a, bool clip = false, int layer = 0)
        {
            var offset = sInstance.mSpriteOffset;
            sInstance.mSpriteBatch.drawRect(x + offset.X, y + offset.Y, width, height, ToColor(new Color(r, g, b, a)), layer, clip);
        }

        /// <summary>
        /// The outline is drawn inside the rectangle, lineWidth pixels thick.
        /// </summary>
        public static void DrawLineRect(int x, int y, int width, int height, int r, int g, int b, int a, int lineWidth = 1)
        {
            // The four strips are top, bottom, left and right, and they overlap at the corners.
            // For a 10-pixel-high rectangle with lineWidth 2, the bottom strip starts at y + 8.
            DrawFillRect(x, y, width, lineWidth, r, g, b, a);
            DrawFillRect(x, y + height - lineWidth, width, lineWidth, r, g, b, a);
            DrawFillRect(x, y, lineWidth, height, r, g, b, a);
            DrawFillRect(x + width - lineWidth, y, lineWidth, height, r, g, b, a);
        }

        /// <summary>
        /// The font a catalog font item names, made once per item; baseFont when there is no such
        /// item.
        /// </summary>
        public static SharpBrimeTix.Font LoadFont(SharpBrimeTix.Font baseFont, Guid fontGuid)
        {
            // A guid that names nothing, or names an item that is not a font, falls back to
            // baseFont.
            if (!(Catalog.sInstance.getItemFromGuid(fontGuid) is Common.Resource.Font))
            {
                return baseFont;
            }
            if (!sInstance.mLoadedFonts.TryGetValue(fontGuid, out var font))
            {
                font = new SharpBrimeTix.Font();
                sInstance.mLoadedFonts[fontGuid] = font;
            }
            return font;
        }

        public static Vector2 MeasureString(SharpBrimeTix.Font font, string text)
        {
            var size = font.measureString(text);
            return new Vector2(size.x, size.y);
        }

        public static Vector2 MeasureString(int fontIndex, string text)
        {
            // fontIndex must be a valid index into mFonts, and 0 always exists.
            return MeasureString(sInstance.mFonts[fontIndex], text);
        }

        public static void DrawString(int fontIndex, string text, Vector2 position, Color color, float scale)
        {
            DrawString(sInstance.mFonts[fontIndex], text, position, color, scale);
        }

        public static void DrawString(SharpBrimeTix.Font font, string text, Vector2 position, Color color, float scale)
        {
            DrawString(font, text, position, color, scale, 0, false, false, false, false);
        }

        /// <summary>
        /// Text that can be seen (not empty, not fully transparent) joins the text screen.
        /// </summary>
        internal static void DrawString(SharpBrimeTix.Font font, string text, Vector2 position, Color color, float scale, float angle, bool bold, bool italic, bool outline, bool clip)
        {
            if (string.IsNullOrEmpty(text) || color.A == 0)
            {
                return;
            }
            var offset = sInstance.mSpriteOffset;
            // The caller's scale is multiplied by the global font scale, so scale 2 with
            // mFontScale 1.5 draws at 3.
            sInstance.mSpriteBatch.drawText(font, text, position.X + offset.X, position.Y + offset.Y, scale * sInstance.mFontScale, ToColor(color), angle, bold, italic, outline, clip);
            // The string is recorded only after it passes the visibility check, so skipped text
            // never reaches TakeDrawnText.
            sInstance.mDrawnText.Add(text);
        }

        static SharpBrimeTix.Color ToColor(Color color)
        {
            // Byte channels map to the 0 to 1 range, so 255 becomes 1.0 and 128 becomes about
            // 0.502.
            return new SharpBrimeTix.Color { r = color.R / 255f, g = color.G / 255f, b = color.B / 255f, a = color.A / 255f };
        }
    }
}
