/*
 * Draws a solid filled rectangle for a menu element, using the color and blinker state kept by
 * WindowBaseRenderer. Its screen position is its own offset plus its parent chain, and its size is
 * the scaled size. The fill color is premultiplied by alpha unless add-color mode is on, and is
 * then faded by the render alpha.
 */
using Microsoft.Xna.Framework;
using Mellero.Common;
using Rom = Mellero.Common.Rom;

namespace Mellero.Engine
{
    class RectRenderer : WindowBaseRenderer
    {
        bool useAddColor;

        internal RectRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, bool useAddColor, Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail) :
            base(gameMain, catalog, System.Guid.Empty, parent, insertIndex, renderProperty, menuItem, isPreview, isThumbnail)
        {
            this.useAddColor = useAddColor;
        }

        /// <summary>
        /// Offsets add up along the parent chain: own position (10,5), parent render position
        /// (100,50) and parent offset (4,0) give (114,55).
        /// </summary>
        public override Vector2 GetRenderPosition()
        {
            Vector2 position = new Vector2(this.Position.X, this.Position.Y);

            if (this.Parent != null)
            {
                position += this.Parent.GetRenderPosition();
            }

            position += this.GetParentRenderPositionOffset();

            return position;
        }

        public override void Release()
        {
            base.Release();
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        protected override void UpdateCallback()
        {
            base.UpdateCallback();
        }

        protected override bool DrawCallback()
        {
            var renderPosition = this.GetRenderPosition();
            var size = this.GetScaledSize();
            var rate = this.color.A / 255.0f;
            // Scales RGB by alpha: (200,100,50,128) uses rate 128/255≈0.502, and the byte casts
            // truncate it to (100,50,25,128); add-color mode skips this and keeps the raw
            // channels.
            var d_color = new Color((byte)(this.color.R * rate), (byte)(this.color.G * rate), (byte)(this.color.B * rate), this.color.A);
            if (this.useAddColor)
            {
                d_color = this.color;
            }

            // Multiplying a Color by a float scales all four channels, so the render alpha fades
            // both the color and its alpha.
            d_color *= this.GetRenderAlpha();

            Graphics.DrawFillRect((int)renderPosition.X, (int)renderPosition.Y, (int)size.X, (int)size.Y,
                d_color.R, d_color.G, d_color.B, d_color.A, true, 1);

            return false;
        }

        protected override void ResetLayoutProperties()
        {
            // Reloads the color from the menu item, which also rebuilds the blinker and turns
            // UseBlinker off.
            this.ResetWindowPropery(this.MenuItem.GetWindowColor());
        }
    }
}
