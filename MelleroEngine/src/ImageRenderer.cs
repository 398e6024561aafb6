/*
 * Draws a menu image with the sprite drawer that matches the current animation state, and can ease
 * its on-screen position from a start point toward its layout position. Every query and draw
 * method picks the drawer the same way: appear, draw or disappear, and for the not-focusing state
 * that drawer or else the draw drawer. With no drawer, the methods use a 64×64 box, the bare
 * render position or the base drawing. Both constructors and ResetLayoutProperties call
 * ResetProperty, which parks StartEasingPosition at OUT_OF_SCREEN so easing stays off until a
 * caller assigns a real start.
 */
using System;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Common.Resource;
using Mellero.Engine.Easing;

namespace Mellero.Engine
{
    internal class ImageRenderer : SpriteRenderObject
    {
        /// <summary>
        /// Backing field; OUT_OF_SCREEN on both axes is the sentinel for "no easing start".
        /// </summary>
        private Vector2 startEasingPosition;
        /// <summary>
        /// Assigning a start restarts the ease by zeroing elapsedTime; the getter is private, so
        /// only this class reads it.
        /// </summary>
        internal Vector2 StartEasingPosition
        {
            private get
            {
                return startEasingPosition;
            }
            set
            {
                startEasingPosition = value;
                elapsedTime = 0;
            }
        }

        /// <summary>
        /// DrawAll eases only when both X and Y are below this value, and ResetProperty assigns it
        /// to switch easing off.
        /// </summary>
        internal const float OUT_OF_SCREEN = 10000f;

        private float angle;
        private int flip;
        /// <summary>
        /// Only DrawAll passes this to CalcRenderPosition; the size, position and outline queries
        /// always pass false.
        /// </summary>
        internal bool UseScaleOffset { get; set; } = false;
        /// <summary>
        /// Consulted only when there is no MenuItem, whose useClipping setting takes precedence.
        /// </summary>
        internal bool UseClipping { get; set; }

        internal ImageRenderer(GameMain gameMain, Catalog catalog,
            Guid guid, AbstractRenderObject parent, int insertIndex,
            bool drawable, Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, Color color, float alpha,
            MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog,
                  guid, parent, insertIndex,
                  drawable, position, offset, size, scale, alpha,
                  menuItem, isPreview, isThumbnail)
        {
            // Without a menu item, easing settings fall back to the Linear type with a zero easing
            // time.
            if (menuItem != null)
            {
                ResetProperty(color, menuItem.subItemCursorEasingType, menuItem.subItemCursorEasingTime);
            }
            else
            {
                ResetProperty(color, NSprite.InterpolateType.Linear, 0);
            }
        }

        internal ImageRenderer(GameMain gameMain, Catalog catalog,
            Guid guid, AbstractRenderObject parent, int insertIndex,
            MenuSettings.MenuItem menuItem, bool drawable,
            Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, Color color, float alpha,
            Guid animationSpriteId, Guid appearAnimationMotionId, Guid disappearAnimationMotionId, Guid drawAnimationMotionId, Guid drawWhenNotFocsingAnimationMotionId,
            NSprite.InterpolateType subItemsCursorEasingType, float cursorEasingTime,
            MenuSettings.MenuItem.Origin origin, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog,
                  guid, parent, insertIndex, menuItem, drawable,
                  position, offset, size, scale, alpha,
                  animationSpriteId, appearAnimationMotionId, disappearAnimationMotionId, drawAnimationMotionId, drawWhenNotFocsingAnimationMotionId, Guid.Empty,
                  origin, isPreview, isThumbnail)
        {
            ResetProperty(color, subItemsCursorEasingType, cursorEasingTime);
        }

        /// <summary>
        /// Returns the current drawer's image size, queried at origin (0,0) because only Item1, the
        /// size, is used.
        /// </summary>
        public override Vector2 GetScaledSize()
        {
            EffectDrawer d;
            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    d = appearSpriteDrawer;
                    break;
                case AnimationState.DrawPlaying:
                    d = drawSpriteDrawer;
                    break;
                case AnimationState.HidePlaying:
                    d = disappearSpriteDrawer;
                    break;
                // The not-focusing drawer is optional, so the draw drawer stands in when it is
                // null.
                case AnimationState.DrawPlayingWhenNotFocsing:
                    d = drawWhenNotFocsingSpriteDrawer;
                    if (d == null)
                        d = drawSpriteDrawer;
                    break;
                default:
                    d = null;
                    break;
            }
            // With no drawer for the current state, a 64×64 placeholder size is reported.
            if (d == null)
                return new Vector2(64, 64);
            Vector2 imageSize = d.GetImageSizeAndPosition(0, 0).Item1;
            // A preview whose image reports zero size still gets the 64×64 box; outside preview,
            // zero is returned as is.
            if (imageSize == Vector2.Zero && isPreview)
                imageSize = new Vector2(64, 64);

            return imageSize;
        }

        public override Microsoft.Xna.Framework.Vector2 GetRenderPosition()
        {
            // Uses defaultPosition, which ReCalculatePostion copies from Position.
            return CalcRenderPosition(defaultPosition, false);
        }

        public override void SetAngle(float angle)
        {
            // The angle is truncated toward zero before storing, e.g. 12.7 becomes 12 and -3.9
            // becomes -3.
            this.angle = (int)angle;
        }

        public override void SetFlip(int flip)
        {
            this.flip = flip;
        }

        public override void ReCalculatePostion()
        {
            // Copied before the base recalculation runs, so defaultPosition holds Position as it
            // is when this method is called.
            defaultPosition = Position;
            base.ReCalculatePostion();
        }

        public override bool ContainsRenderContent()
        {
            // An active effect drawer counts as content; otherwise the search recurses and stops
            // at the first child that has content.
            if (useEffectDrawer)
                return true;
            foreach (var c in Children)
            {
                if (c.ContainsRenderContent())
                    return true;
            }
            return false;
        }

        public override bool IsClippingSelf()
        {
            if (MenuItem != null)
                return MenuItem.useClipping;
            return UseClipping;
        }

        public override void DrawLineRect(Color color)
        {
            EffectDrawer d;
            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    d = appearSpriteDrawer;
                    break;
                case AnimationState.DrawPlaying:
                    d = drawSpriteDrawer;
                    break;
                case AnimationState.HidePlaying:
                    d = disappearSpriteDrawer;
                    break;
                case AnimationState.DrawPlayingWhenNotFocsing:
                    d = drawWhenNotFocsingSpriteDrawer;
                    if (d == null)
                        d = drawSpriteDrawer;
                    break;
                default:
                    d = null;
                    break;
            }
            var pos = CalcRenderPosition(defaultPosition, false);
            var c = color;
            // Premultiplies RGB by alpha, e.g. (255,128,0,128) gives pa≈0.502 and becomes
            // (128,64,0,128).
            float pa = c.A / 255f;
            c = new Color((byte)(c.R * pa), (byte)(c.G * pa), (byte)(c.B * pa), c.A);
            if (d == null)
            {
                // No drawer: a one-pixel 64×64 outline is drawn at the render position.
                Graphics.DrawLineRect((int)pos.X, (int)pos.Y, 64, 64, c.R, c.G, c.B, c.A, 1);
            }
            else
            {
                // The drawer turns the render position into the image's drawn position (Item2) and
                // size (Item1), so the outline matches the drawn image.
                var posAndSize = d.GetImageSizeAndPosition((int)pos.X, (int)pos.Y);
                var size = posAndSize.Item1;
                var position = posAndSize.Item2;
                Graphics.DrawLineRect((int)position.X, (int)position.Y, (int)size.X, (int)size.Y, c.R, c.G, c.B, c.A, 1);
            }
        }

        /// <summary>
        /// Returns where the image is drawn, or the plain render position when the state has no
        /// drawer.
        /// </summary>
        internal Vector2 GetImagePosition()
        {
            EffectDrawer d;
            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    d = appearSpriteDrawer;
                    break;
                case AnimationState.DrawPlaying:
                    d = drawSpriteDrawer;
                    break;
                case AnimationState.HidePlaying:
                    d = disappearSpriteDrawer;
                    break;
                case AnimationState.DrawPlayingWhenNotFocsing:
                    d = drawWhenNotFocsingSpriteDrawer;
                    if (d == null)
                        d = drawSpriteDrawer;
                    break;
                default:
                    d = null;
                    break;
            }
            var pos = CalcRenderPosition(defaultPosition, false);
            if (d == null)
                return pos;
            return d.GetImageSizeAndPosition((int)pos.X, (int)pos.Y).Item2;
        }

        /// <summary>
        /// Same computation as GetScaledSize, including the 64×64 fallbacks.
        /// </summary>
        internal Vector2 GetImageSize()
        {
            EffectDrawer d;
            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    d = appearSpriteDrawer;
                    break;
                case AnimationState.DrawPlaying:
                    d = drawSpriteDrawer;
                    break;
                case AnimationState.HidePlaying:
                    d = disappearSpriteDrawer;
                    break;
                case AnimationState.DrawPlayingWhenNotFocsing:
                    d = drawWhenNotFocsingSpriteDrawer;
                    if (d == null)
                        d = drawSpriteDrawer;
                    break;
                default:
                    d = null;
                    break;
            }
            if (d == null)
                return new Vector2(64, 64);
            Vector2 imageSize = d.GetImageSizeAndPosition(0, 0).Item1;
            if (imageSize == Vector2.Zero && isPreview)
                imageSize = new Vector2(64, 64);

            return imageSize;
        }

        internal void PlayDrwaAnimation()
        {
            animationState = AnimationState.DrawPlaying;
        }

        /// <summary>
        /// isEndNotFocsingMotion is cleared each time this state is entered.
        /// </summary>
        internal void PlayDrawNotFocosingAnimation()
        {
            animationState = AnimationState.DrawPlayingWhenNotFocsing;
            isEndNotFocsingMotion = false;
        }

        internal void SetOffset(Vector2 offset)
        {
            this.offset = offset;
        }

        /// <summary>
        /// Easing state: elapsedTime counts up from the last StartEasingPosition assignment, and
        /// easingTime is its cap.
        /// </summary>
        private float elapsedTime;
        private float easingTime;
        private Color color;
        private IEasing easing;

        protected override bool DrawCallback()
        {
            return false;
        }

        /// <summary>
        /// Each frame either delegates to the base drawing or draws through the state's drawer,
        /// easing the position when a start is set.
        /// </summary>
        protected override void DrawAll()
        {
            if (!IsVisible)
                return;
            EffectDrawer d;
            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    d = appearSpriteDrawer;
                    break;
                case AnimationState.DrawPlaying:
                    d = drawSpriteDrawer;
                    break;
                case AnimationState.HidePlaying:
                    d = disappearSpriteDrawer;
                    break;
                case AnimationState.DrawPlayingWhenNotFocsing:
                    d = drawWhenNotFocsingSpriteDrawer;
                    if (d == null)
                        d = drawSpriteDrawer;
                    break;
                default:
                    d = null;
                    break;
            }
            // No drawer for the current state, so the base class does the drawing.
            if (d == null)
            {
                base.DrawAll();
                return;
            }
            // Unlike the query methods, this passes UseScaleOffset, so the drawn position can
            // differ from GetImagePosition when it is true.
            Vector2 pos = CalcRenderPosition(defaultPosition, UseScaleOffset);

            // Easing needs both a real start position and an easing object; ResetProperty leaves
            // easing null for interpolate types 0 and -1.
            if (StartEasingPosition.X < OUT_OF_SCREEN && StartEasingPosition.Y < OUT_OF_SCREEN && easing != null)
            {
                elapsedTime += GameMain.getElapsedTime();
                // Clamped so the ease holds at its end, e.g. with easingTime 0.3 an accumulated
                // 0.35 becomes 0.3 and every later frame keeps the final position.
                if (elapsedTime > easingTime)
                {
                    elapsedTime = easingTime;
                }
                // 共通の easing 計算関数を使用
                pos = EasingFunction.GetEasingResult(easing, elapsedTime, easingTime, StartEasingPosition, pos);
            }

            // The layout and clip flags are set on the shared drawer before every draw, since the
            // drawer can change with the animation state.
            d.isInLayout = true;
            d.isRectangleClip = IsClippingSelf();
            d.draw(pos, (Action)null, 0, color);

            // The current mask is applied after the image is drawn.
            ApplyCurrentMask();
        }

        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();
            // Requires a non-null MenuItem; the sprite is reloaded from its settings, with
            // Guid.Empty for the two remaining motion ids.
            ResetSpriteProperty(MenuItem.origin, MenuItem.animationSpriteId, MenuItem.appearAnimationMotionId, MenuItem.disappearAnimationMotionId, MenuItem.drawAnimationMotionId, Guid.Empty, Guid.Empty);
            var color = MenuItem.GetTextColor();
            // The color comes from the item's text color, and easing settings are taken again from
            // the item.
            ResetProperty(color, MenuItem.subItemCursorEasingType, MenuItem.subItemCursorEasingTime);
        }

        /// <summary>
        /// Resets angle, flip, color and easing, and turns easing off by parking the start position
        /// off screen.
        /// </summary>
        private void ResetProperty(Color color, NSprite.InterpolateType cursorInterpolate, float subItemCursorEasingTime)
        {
            angle = 0;
            flip = 0;

            this.color = color;
            // Goes through the property, so elapsedTime is zeroed as well.
            StartEasingPosition = new Vector2(OUT_OF_SCREEN, OUT_OF_SCREEN);
            // Interpolate types 0 and -1 mean no easing; any other type is wrapped in an
            // NSpriteInterpolate.
            if (cursorInterpolate == 0 || cursorInterpolate == (NSprite.InterpolateType)(-1))
                easing = null;
            else
                easing = new NSpriteInterpolate(cursorInterpolate);
            easingTime = subItemCursorEasingTime;
        }
    }
}
