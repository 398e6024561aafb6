/*
 * Shared base for window-like render objects: it keeps the draw color and a Blinker that
 * alternates between that color and a half-intensity copy. The first color comes from the render
 * property, and ResetWindowPropery replaces it whenever a subclass resets its layout. Its clip
 * rectangles are its own rendered bounds, and it always clips its children to them. The blinker
 * advances only once the sprite animation has reached its end state.
 */
using Microsoft.Xna.Framework;
using Mellero.Common;
using Rom = Mellero.Common.Rom;

namespace Mellero.Engine
{
    public abstract class WindowBaseRenderer : SpriteRenderObject
    {
        protected Color color;
        protected Blinker blinker;

        internal bool UseBlinker { get; set; }

        internal WindowBaseRenderer(GameMain gameMain, Catalog catalog, System.Guid guid, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail) :
            base(gameMain, catalog, guid, parent, insertIndex, renderProperty, menuItem, isPreview, isThumbnail)
        {
            this.ResetWindowPropery(renderProperty.Color);
        }

        public override void Release()
        {
            this.blinker = null;
            base.Release();
        }

        public override Rectangle GetClipRectangle(Rectangle? currentClipRectAngle)
        {
            var position = this.GetRenderPosition();
            var size = this.GetScaledSize();

            // Uses the truncated render position and scaled size, so children are clipped to
            // exactly the area this object occupies on screen.
            return new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);
        }

        public override bool GetClipRectangleSolo(out Rectangle val)
        {
            var position = this.GetRenderPosition();
            var size = this.GetScaledSize();

            val = new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);

            return true;
        }


        public override Rectangle GetChildClipRectangle()
        {
            var position = this.GetRenderPosition();
            var size = this.GetScaledSize();

            return new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);
        }

        public override bool IsClipChildren()
        {
            return true;
        }

        internal void ResetSpriteAnimation(System.Guid animationSpriteId, System.Guid decisionAnimationMotionId)
        {
            this.ResetDecisionAnimation(animationSpriteId, decisionAnimationMotionId);
        }

        protected override void UpdateCallback()
        {
            // Blinking stays frozen while the sprite animation is running; the blinker advances on
            // each update only once the animation state is End.
            if (this.animationState == SpriteRenderObject.AnimationState.End)
            {
                this.blinker.update();
            }

            base.UpdateCallback();
        }

        protected void ResetWindowPropery(Color color)
        {
            this.color = color;
            // The second blinker color halves every channel, alpha included: (200,100,50,128)
            // becomes (100,50,25,64). The 30 is passed to Blinker unchanged.
            this.blinker = new Blinker(color, new Color((byte)((float)color.R * 0.5f), (byte)((float)color.G * 0.5f), (byte)((float)color.B * 0.5f), (byte)((float)color.A * 0.5f)), 30);
            // Every reset turns blinking off, so callers must set UseBlinker again after each
            // call.
            this.UseBlinker = false;
        }
    }

}
