/*
 * Displays one menu layout item as a still picture, a sprite-sheet pattern animation or a decoded
 * movie, chosen by the item's layout type. ResetProperty releases whatever media was held and
 * loads only the kind the item selects. UpdateCallback advances pattern frames and movie playback
 * each update, and DrawCallback draws the loaded media letterboxed into the scaled render
 * rectangle through FitRect. A mask pushed in DrawCallback is popped in AfterDrawCallback, with
 * pushedMaskThisFrame linking the two calls. When the panel becomes drawable again after being
 * hidden, or a parentless panel is shown, RestartMedia rewinds the animation and the movie.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;

namespace Mellero.Engine
{
    /// <summary>
    ///  画像、テクスチャアニメーション、動画をメニュー上に表示するオブジェクト.
    /// </summary>
    public class MediaPanel : SpriteRenderObject
    {
        /// <summary>
        /// Holds the loaded image for the Picture layout type; null when nothing loaded, in which
        /// case DrawPicture draws nothing.
        /// </summary>
        Texture pictureTexture = null;
        Texture patternTexture = null;
        int patternFrameWidth = 0;
        int patternFrameHeight = 0;
        int patternFrameCount = 0;
        int patternFrameIndex = 0;
        /// <summary>
        /// Animation length in 60-per-second ticks, computed once in LoadPatternAnimation from the
        /// cell count and patternSpeed.
        /// </summary>
        float patternTotalFrame = 0;
        /// <summary>
        /// Playback position in the same tick units as patternTotalFrame; patternDirection is +1 or
        /// -1 and flips for ReverseLoop bouncing.
        /// </summary>
        float patternCurrentFrame = 0;
        float patternSpeed = 0;
        float patternDirection = 0;
        SliceAnimationSet.Item.AnimationType patternAnimationType;

        MovieDecoder movieDecoder = null;
        int movieVolume = 100;
        /// <summary>
        /// Set only after the first Advance call, so RestartMedia never restarts a decoder that has
        /// not yet played.
        /// </summary>
        bool movieStarted = false;
        /// <summary>
        /// Set while the panel is not drawable; UpdateCallback uses it to rewind media once the
        /// panel can draw again.
        /// </summary>
        bool hiddenBySelf = false;
        /// <summary>
        /// Records whether DrawCallback pushed a mask, so AfterDrawCallback pops exactly what was
        /// pushed.
        /// </summary>
        bool pushedMaskThisFrame = false;

        /// <summary>
        /// Applied to the movie destination rectangle only in preview mode and only after FitRect;
        /// null leaves the rectangle unchanged.
        /// </summary>
        public static Func<Rectangle, Rectangle> PreviewMovieRectConverter { get; set; } = null;

        #region コンストラクタ

        internal MediaPanel(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail) : base(gameMain, catalog, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, Vector2.Zero, menuItem.size, menuItem.scale, 1f, menuItem, isPreview, isThumbnail)
        {
            // Loads the media at construction, so a new panel holds its texture or decoder before
            // its first update.
            ResetProperty();
        }

        #endregion

        #region 基本動作

        public override void SetPositionForPreview(Vector2 position)
        {
            base.SetPositionForPreview(position);
            // Also stores the position as defaultPosition, so the preview placement becomes the
            // panel's default position.
            defaultPosition = position;
        }

        public override bool NeedDrawingOrigin()
        {
            return true;
        }

        /// <summary>
        /// Offsets the render position by a fraction of the scaled size per origin; e.g. a 200x100
        /// panel with Center origin yields the render position plus (100, 50). Unlisted origins
        /// fall through to TopLeft, adding nothing.
        /// </summary>
        public override Vector2 GetOriginPosition()
        {
            var ret = GetRenderPosition();
            var renderSize = GetScaledSize();

            switch (MenuItem.origin)
            {
                default:
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.TopLeft:
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.TopCenter:
                    ret.X += renderSize.X * 0.5f;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.TopRight:
                    ret.X += renderSize.X;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Left:
                    ret.Y += renderSize.Y * 0.5f;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Center:
                    ret.X += renderSize.X * 0.5f;
                    ret.Y += renderSize.Y * 0.5f;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Right:
                    ret.X += renderSize.X;
                    ret.Y += renderSize.Y * 0.5f;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomLeft:
                    ret.Y += renderSize.Y;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomCenter:
                    ret.X += renderSize.X * 0.5f;
                    ret.Y += renderSize.Y;
                    break;
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomRight:
                    ret.X += renderSize.X;
                    ret.Y += renderSize.Y;
                    break;
            }

            return ret;
        }

        public override LayoutObjectType GetRenderObjectType()
        {
            // Any layout type other than Animation and Movie reports PicturePanel.
            switch (MenuItem.layoutType)
            {
                case MenuSettings.MenuItem.LayoutType.Animation:
                    return LayoutObjectType.PatternAnimationPanel;
                case MenuSettings.MenuItem.LayoutType.Movie:
                    return LayoutObjectType.MoviePanel;
                default:
                    return LayoutObjectType.PicturePanel;
            }
        }

        public override bool ContainsRenderContent()
        {
            // Counts as having content when any one media kind is loaded, otherwise defers to the
            // base class.
            return pictureTexture != null
                || patternTexture != null
                || movieDecoder != null
                || base.ContainsRenderContent();
        }

        public override void UpdateTouchCollider(Vector2 addtionalContainerSize)
        {
            // The collider covers the rendered rectangle; addtionalContainerSize is only forwarded
            // to the children.
            touchRectCollider.SetPositinAndLength(GetRenderPosition(), GetScaledSize());

            foreach (var child in Children)
            {
                child.UpdateTouchCollider(addtionalContainerSize);
            }
        }

        public override bool IsClippingSelf()
        {
            return MenuItem?.useClipping ?? false;
        }

        public override void Release()
        {
            ReleaseMedia();
            base.Release();
        }

        public override void Show()
        {
            // Only a parentless panel that is currently hidden rewinds its media, so showing it
            // again starts from the first frame.
            if (!IsVisible && Parent == null)
            {
                RestartMedia();
            }

            base.Show();
        }

        public override void ShowWithNotAnimation()
        {
            if (!IsVisible && Parent == null)
            {
                RestartMedia();
            }

            base.ShowWithNotAnimation();
        }

        public override AbstractRenderObject Copy(AbstractRenderObject parent)
        {
            // Builds the copy from the same MenuItem, so its constructor loads fresh media;
            // playback position is not carried over.
            var ret = new MediaPanel(gameMain, catalog, parent, -1, MenuItem, isPreview, isThumbnail);

            foreach (var child in this.Children)
            {
                child.Copy(ret);
            }

            return ret;
        }
        #endregion

        #region アニメーション関連

        protected override void UpdateCallback()
        {
            base.UpdateCallback();
            // Refreshes the collider every update so touches follow movement and scaling
            // animations.
            touchRectCollider.SetPositinAndLength(GetRenderPosition(), GetScaledSize());

            // With a visibility switch, drawable is re-evaluated every update and changes go
            // through the appear and disappear animations.
            if (MenuItem.visibilitySwitch.HasEntry())
            {
                bool visCond = IsVisibleBySwitchEx();
                ApplyDrawableWithAnimation(visCond);
            }

            if (!drawable)
            {
                hiddenBySelf = true;
            }

            // Media only advance while the panel and its parents can draw, so a hidden movie or
            // animation stays paused.
            if (!IsDrawableWithParents())
            {
                return;
            }

            // First drawable update after being hidden rewinds the media instead of resuming
            // mid-way.
            if (hiddenBySelf)
            {
                RestartMedia();
            }

            UpdatePatternAnimation();
            UpdateMovie();
        }

        protected override bool DrawCallback()
        {
            // Cleared first so that the early returns below leave AfterDrawCallback with nothing
            // to pop.
            pushedMaskThisFrame = false;

            if (!drawable)
            {
                return false;
            }

            if (!IsVisible)
            {
                return false;
            }

            var renderPos = GetRenderPosition();
            var renderSize = GetScaledSize();
            // A zero or negative scaled size draws nothing and pushes no mask.
            if (renderSize.X <= 0 || renderSize.Y <= 0)
            {
                return false;
            }

            // Guid.Empty means no mask; otherwise the mask covers the renderer rectangle for the
            // whole media draw.
            if (MenuItem.maskTexture != Guid.Empty)
            {
                PushMask(GetRendererRectangle(), MenuItem.maskTexture);
                pushedMaskThisFrame = true;
            }

            // Position and size are truncated to whole pixels before fitting.
            var destRect = new Rectangle((int)renderPos.X, (int)renderPos.Y, (int)renderSize.X, (int)renderSize.Y);
            var renderColor = GetMediaRenderColor();
            var useClip = IsClippingSelf();

            switch (MenuItem.layoutType)
            {
                case MenuSettings.MenuItem.LayoutType.Picture:
                    DrawPicture(destRect, renderColor, useClip);
                    break;
                case MenuSettings.MenuItem.LayoutType.Animation:
                    DrawPatternAnimation(destRect, renderColor, useClip);
                    break;
                case MenuSettings.MenuItem.LayoutType.Movie:
                    DrawMovie(destRect, renderColor, useClip);
                    break;
            }

            // Every path returns false after drawing.
            return false;
        }

        protected override void AfterDrawCallback()
        {
            if (pushedMaskThisFrame)
            {
                PopMask();
            }

            // Reset after popping so a flag never survives into the next frame.
            pushedMaskThisFrame = false;
        }

        /// <summary>
        /// Resets in order: base layout, alpha, sprite animation settings, then reloads media, then
        /// the children.
        /// </summary>
        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();

            alpha = defaultAlpha;

            ResetSpriteProperty(MenuItem.origin, MenuItem.animationSpriteId, MenuItem.appearAnimationMotionId, MenuItem.disappearAnimationMotionId, MenuItem.drawAnimationMotionId, Guid.Empty, Guid.Empty);

            ResetProperty();

            ResetChildLayoutProperties();
        }

        private void ResetProperty()
        {
            // Releasing first keeps a reload from leaving earlier textures or decoders loaded.
            ReleaseMedia();

            switch (MenuItem.layoutType)
            {
                case MenuSettings.MenuItem.LayoutType.Picture:
                    LoadPicture();
                    break;
                case MenuSettings.MenuItem.LayoutType.Animation:
                    LoadPatternAnimation();
                    break;
                case MenuSettings.MenuItem.LayoutType.Movie:
                    LoadMovie();
                    break;
            }

            if (MenuItem.visibilitySwitch.HasEntry())
            {
                // At reset the switch sets drawable directly, without the animated transition used
                // in UpdateCallback.
                drawable = IsVisibleBySwitchEx();
            }
        }

        /// <summary>
        /// Each resource is unloaded and nulled, so calling this repeatedly is harmless.
        /// </summary>
        private void ReleaseMedia()
        {
            if (pictureTexture != null)
            {
                Graphics.UnloadImage(pictureTexture);
                pictureTexture = null;
            }

            if (patternTexture != null)
            {
                Graphics.UnloadImage(patternTexture);
                patternTexture = null;
            }

            if (movieDecoder != null)
            {
                movieDecoder.Dispose();
                movieDecoder = null;
            }

            movieStarted = false;
        }

        private void RestartMedia()
        {
            hiddenBySelf = false;

            patternCurrentFrame = 0;
            patternDirection = 1;
            patternFrameIndex = 0;

            // The decoder is restarted only after it has been advanced at least once.
            if (movieDecoder != null && movieStarted)
            {
                movieDecoder.Restart();
            }
        }

        /// <summary>
        /// Premultiplies the window color by its alpha unless additive color is set; e.g.
        /// (200,100,50,128) gives rate about 0.502 and (100,50,25,128). The result is then scaled
        /// by the render alpha across all four channels.
        /// </summary>
        private Microsoft.Xna.Framework.Color GetMediaRenderColor()
        {
            var windowColor = MenuItem.GetWindowColor();
            var colorRate = windowColor.A / 255.0f;
            var renderColor = new Microsoft.Xna.Framework.Color(
                (byte)(windowColor.R * colorRate),
                (byte)(windowColor.G * colorRate),
                (byte)(windowColor.B * colorRate),
                windowColor.A);

            if (MenuItem.useAddWindowColor)
            {
                renderColor = windowColor;
            }

            renderColor *= GetRenderAlpha();
            return renderColor;
        }

        private void LoadPicture()
        {
            // A guid that does not resolve to a Texture leaves pictureTexture null.
            pictureTexture = catalog.getItemFromGuid(MenuItem.window, false) as Texture;
            if (pictureTexture != null)
            {
                Graphics.LoadImage(pictureTexture);
            }
        }

        private void DrawPicture(Rectangle destRect, Microsoft.Xna.Framework.Color renderColor, bool useClip)
        {
            if (pictureTexture == null)
            {
                return;
            }

            // Sliced textures draw the single cell at iconCellX and iconCellY fitted to the cell
            // size; Free and other values draw the whole image fitted to its full size.
            switch ((Texture.Slice)pictureTexture.slice)
            {
                case Texture.Slice.Slice:
                case Texture.Slice.X2Slice:
                    {
                        var fitRect = FitRect(destRect, Graphics.GetDivWidth(pictureTexture), Graphics.GetDivHeight(pictureTexture));
                        Graphics.DrawChipImageSpecifiedSize(pictureTexture,
                            fitRect.X,
                            fitRect.Y,
                            MenuItem.iconCellX,
                            MenuItem.iconCellY,
                            fitRect.Width,
                            fitRect.Height,
                            renderColor.R,
                            renderColor.G,
                            renderColor.B,
                            renderColor.A,
                            useClip);
                    }
                    break;
                case Texture.Slice.Free:
                default:
                    {
                        var sourceRect = new Rectangle(0, 0, Graphics.GetImageWidth(pictureTexture), Graphics.GetImageHeight(pictureTexture));
                        Graphics.DrawImage(pictureTexture, FitRect(destRect, sourceRect.Width, sourceRect.Height), sourceRect, useClip, renderColor);
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads the selected motion's texture and derives the strip layout; any missing piece
        /// leaves patternTexture null so update and draw skip it.
        /// </summary>
        private void LoadPatternAnimation()
        {
            var animationSet = catalog.getItemFromGuid(MenuItem.patternAnimation, false) as SliceAnimationSet;
            if (animationSet == null || animationSet.items.Count == 0)
            {
                return;
            }

            // Clamps the motion index into range; e.g. index 5 with 3 items uses item 2, and a
            // negative index uses item 0.
            int itemIndex = Math.Max(0, Math.Min(MenuItem.patternAnimationMotionIndex, animationSet.items.Count - 1));
            var item = animationSet.items[itemIndex];
            patternTexture = item.texture.getResource(null) as Texture;
            if (patternTexture == null)
            {
                return;
            }

            Graphics.LoadImage(patternTexture);

            patternFrameWidth = patternTexture.GetDivWidth();
            patternFrameHeight = patternTexture.GetDivHeight();
            if (patternFrameWidth > 0)
            {
                patternFrameWidth = Math.Min(patternTexture.Width, patternFrameWidth);
            }

            if (patternFrameHeight > 0)
            {
                patternFrameHeight = Math.Min(patternTexture.Height, patternFrameHeight);
            }

            // Without usable cell sizes the whole texture is treated as a single frame.
            if (patternFrameWidth <= 0 || patternFrameHeight <= 0)
            {
                patternFrameWidth = Math.Max(patternTexture.Width, 0);
                patternFrameHeight = Math.Max(patternTexture.Height, 0);
                patternFrameCount = 1;
            }
            else
            {
                // Frames run only horizontally; e.g. a 512-wide texture with 128-wide cells gives
                // 4 frames.
                patternFrameCount = Math.Max(1, patternTexture.Width / patternFrameWidth);
            }

            patternAnimationType = item.animationType;
            // Speed is kept at least 1 so the frame-index division in UpdatePatternAnimation never
            // divides by zero.
            patternSpeed = Math.Max(1, item.speed);
            // The formula treats speed as milliseconds per cell at 60 ticks per second; e.g. speed
            // 100 with 4 cells gives 24 ticks.
            patternTotalFrame = 60f * patternSpeed * patternFrameCount / 1000f;
            patternCurrentFrame = 0;
            patternDirection = 1;
            patternFrameIndex = 0;
        }

        private void UpdatePatternAnimation()
        {
            if (patternTexture == null)
            {
                return;
            }

            var elapsedParam = GameMain.getRelativeParam60FPS();
            patternCurrentFrame += elapsedParam * patternDirection;

            // At the end RepeatLoop wraps by subtracting the length, ReverseLoop steps back and
            // reverses direction, and other types hold at the last tick.
            if (patternTotalFrame <= patternCurrentFrame)
            {
                if (patternAnimationType == SliceAnimationSet.Item.AnimationType.RepeatLoop)
                {
                    patternCurrentFrame -= patternTotalFrame;
                }
                else if (patternAnimationType == SliceAnimationSet.Item.AnimationType.ReverseLoop)
                {
                    patternCurrentFrame -= elapsedParam;
                    patternDirection *= -1;
                }
                else
                {
                    patternCurrentFrame = patternTotalFrame - 1;
                }
            }

            // Reaching below zero while running backward clamps to the start and turns forward
            // again, completing the ReverseLoop bounce.
            if (patternCurrentFrame < 0)
            {
                patternCurrentFrame = 0;
                patternDirection *= -1;
            }

            // Converts ticks back to a cell index; e.g. speed 100 and 12 ticks give 12000 / 100 /
            // 60 = 2, clamped into 0 to frameCount - 1.
            patternFrameIndex = Math.Max(0, Math.Min((int)(1000f * patternCurrentFrame / patternSpeed / 60), patternFrameCount - 1));
        }

        private void DrawPatternAnimation(Rectangle destRect, Microsoft.Xna.Framework.Color renderColor, bool useClip)
        {
            if (patternTexture == null || patternFrameWidth <= 0 || patternFrameHeight <= 0)
            {
                return;
            }

            // Selects the cell at patternFrameIndex from the top row of the strip.
            var sourceRect = new Rectangle(patternFrameIndex * patternFrameWidth, 0, patternFrameWidth, patternFrameHeight);
            Graphics.DrawImage(patternTexture, FitRect(destRect, patternFrameWidth, patternFrameHeight), sourceRect, useClip, renderColor);
        }

        private void LoadMovie()
        {
            // Thumbnails never load a movie, so they show no movie content.
            if (isThumbnail)
            {
                return;
            }

            var movieResource = catalog.getItemFromGuid(MenuItem.movie, false) as Movie;
            if (movieResource == null)
            {
                return;
            }

            var file = Util.getFileStream(movieResource.path);
            if (file == null)
            {
                return;
            }

            // An empty file is disposed rather than handed to the decoder.
            if (file.Length == 0)
            {
                file.Dispose();
                return;
            }

            movieDecoder = new MovieDecoder(file, null);
            // Stored as a percentage and applied against the master sound-effect volume in
            // UpdateMovie.
            movieVolume = movieResource.volume;
        }

        private void UpdateMovie()
        {
            if (movieDecoder == null)
            {
                return;
            }

            // Preview and thumbnail play muted; otherwise e.g. master 0.8 and movieVolume 50 give
            // 0.4.
            var volume = isPreview || isThumbnail ? 0f : Audio.getMasterSeVolume() * movieVolume / 100f;
            if (movieDecoder.IsReady && movieDecoder.IsEndPlaying)
            {
                // A finished non-looping movie stops advancing and keeps whatever frame it last
                // decoded.
                if (!MenuItem.movieLoop)
                {
                    return;
                }

                // A looping movie with zero width is not restarted, so it stops advancing.
                if (movieDecoder.movieWidth == 0)
                {
                    return;
                }

                movieDecoder.Restart();
            }

            movieDecoder.Advance(GameMain.getElapsedTime(), volume);
            movieStarted = true;
        }

        private void DrawMovie(Rectangle destRect, Microsoft.Xna.Framework.Color renderColor, bool useClip)
        {
            // Nothing is drawn until the decoder is ready and reports a nonzero width.
            if (movieDecoder == null || !movieDecoder.IsReady || movieDecoder.movieWidth == 0)
            {
                return;
            }

            var movieTexture = movieDecoder.tex.getTexture();
            if (movieTexture == null)
            {
                return;
            }

            // The whole decoder texture is the source, while fitting uses the movie's own width
            // and height.
            var sourceRect = new Rectangle(0, 0, movieTexture.getWidth(), movieTexture.getHeight());
            destRect = FitRect(destRect, movieDecoder.movieWidth, movieDecoder.movieHeight);
            var previewConverter = PreviewMovieRectConverter;
            if (isPreview && previewConverter != null)
            {
                destRect = previewConverter(destRect);
            }

            Graphics.DrawImage(movieDecoder.tex, destRect, sourceRect, renderColor, 0f, 1, movieDecoder.shd, useClip);
        }

        /// <summary>
        /// Scales the source to fit inside destRect keeping aspect ratio and centers it; e.g. a
        /// 300x200 target and 100x100 source give scale 2 and a 200x200 rectangle at X + 50, Y + 0.
        /// A nonpositive source size returns destRect unchanged.
        /// </summary>
        public static Rectangle FitRect(Rectangle destRect, int sourceWidth, int sourceHeight)
        {
            if (sourceWidth <= 0 || sourceHeight <= 0)
            {
                return destRect;
            }

            var scale = Math.Min(destRect.Width / (float)sourceWidth, destRect.Height / (float)sourceHeight);
            var width = (int)Math.Round(sourceWidth * scale);
            var height = (int)Math.Round(sourceHeight * scale);
            return new Rectangle(
                destRect.X + (destRect.Width - width) / 2,
                destRect.Y + (destRect.Height - height) / 2,
                width,
                height);
        }

        /// <summary>
        /// Visible when no switch is set; with a switch that is on, follows the owner's root
        /// visibility, treated as visible when there is no owner; otherwise hidden.
        /// </summary>
        private bool IsVisibleBySwitchEx()
        {
            if (!MenuItem.visibilitySwitch.HasEntry())
            {
                return true;
            }
            else if (IsVisibleBySwitch)
            {
                return owner?.rootVisibility ?? true;
            }

            return false;
        }

        #endregion
    }
}
