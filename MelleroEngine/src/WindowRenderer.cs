/*
 * Draws a menu window frame from a catalog texture and supplies the window's clip area, padding
 * and content size to the layout. SetTexture swaps the texture, unloading the old image and
 * loading the new one, and wraps it in a WindowDrawer that does the frame drawing and rectangle
 * math. Clip rectangles start from the base bounds and are passed through that drawer. Drawing
 * picks a premultiplied, raw or blinking color, then draws either one icon cell of a sliced
 * texture or the whole frame.
 */
using System;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Rom = Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class WindowRenderer : WindowBaseRenderer
    {
        /// <summary>
        /// Rebuilt on every SetTexture call, even when no texture was found.
        /// </summary>
        WindowDrawer window;
        Common.Resource.Texture windowTexture;
        bool useAddColor;

        internal System.Guid WindowGuid { get; private set; }

        protected override bool IsDrawable
        {
            // A blinking window is held back only while its animation is still running and the
            // base also reports it as not drawable.
            get { return base.IsDrawable || (UseBlinker == false || animationState == SpriteRenderObject.AnimationState.End); }
        }

        internal WindowRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, bool useAddColor, System.Guid windowGuid, Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail) :
            base(gameMain, catalog, System.Guid.Empty, parent, insertIndex, renderProperty, menuItem, isPreview, isThumbnail)
        {
            // Runs after base construction, so the color set by the base is kept, while the
            // texture and add-color mode come from the arguments.
            this.SetTexture(windowGuid, useAddColor);
        }

        internal WindowRenderer(GameMain gameMain, Catalog catalog,  AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, bool useAddColor, bool isPreview, bool isThumbnail) :
            this(gameMain, catalog, parent, insertIndex, renderProperty, useAddColor, System.Guid.Empty, null, isPreview, isThumbnail)
        {
        }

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

        public override Vector2 GetRenderPositionWithoutParent()
        {
            return new Vector2(this.Position.X, this.Position.Y);
        }

        public override bool ContainsRenderContent()
        {
            // A loaded texture counts as content by itself; otherwise the search recurses through
            // the children and stops at the first one that has content.
            if (null != this.windowTexture)
            {
                return true;
            }

            foreach (var child in this.Children)
            {
                if (true == child.ContainsRenderContent())
                {
                    return true;
                }
            }

            return false;
        }

        public override void Release()
        {
            if (null != this.windowTexture)
            {
                // Unloaded here because SetTexture loaded it; the drawer and the base are released
                // afterwards.
                Graphics.UnloadImage(this.windowTexture);
                this.windowTexture = null;
            }

            this.window?.Release();
            base.Release();
        }

        public override void Show()
        {
            base.Show();
        }

        public override Rectangle GetClipRectangle(Rectangle? currentClipRectAngle)
        {
            var clipRect = base.GetClipRectangle(currentClipRectAngle);

            if (this.window != null)
            {
                // The drawer maps the outer bounds to its own rectangle, so children are clipped
                // to what it returns instead of the raw bounds.
                clipRect = this.window.GetRectangle(new Vector2(clipRect.X, clipRect.Y), new Vector2(clipRect.Width, clipRect.Height));
            }

            return clipRect;
        }

        public override bool GetClipRectangleSolo(out Rectangle val)
        {
            // Passes null as the current clip, so the result ignores any enclosing clip, and the
            // method always reports success.
            val = base.GetClipRectangle(null);

            if (this.window != null)
            {
                val = this.window.GetRectangle(new Vector2(val.X, val.Y), new Vector2(val.Width, val.Height));
            }

            return true;
        }

        public override Rectangle GetChildClipRectangle()
        {
            var clipRect = base.GetChildClipRectangle();

            if (this.window != null)
            {
                clipRect = this.window.GetRectangle(new Vector2(clipRect.X, clipRect.Y), new Vector2(clipRect.Width, clipRect.Height));
            }

            return clipRect;
        }

        public override Vector2 GetWindowPadding()
        {
            Vector2 padding = Vector2.Zero;

            if (this.window == null)
            {
                return padding;
            }

            // Opposite edges are summed: left 8, right 8, top 6 and bottom 10 at render scale 2
            // give (32,32).
            padding.X = this.window.paddingLeft;
            padding.X += this.window.paddingRight;
            padding.Y = this.window.paddingTop;
            padding.Y += this.window.paddingBottom;

            var renderScale = this.GetRenderScale();
            padding *= renderScale;
            return padding;
        }

        public override Vector2 GetWindowRenderSize(Vector2 size)
        {
            Vector2 renderSize = Vector2.Zero;

            // With no drawer there is no frame, so the result is zero instead of the requested
            // size.
            if (this.window == null)
            {
                return renderSize;
            }

            // The drawer's size is scaled by the render scale, in the same way as the padding.
            renderSize = this.window.GetRenderSize(size);
            var renderScale = this.GetRenderScale();
            renderSize *= renderScale;
            return renderSize;
        }

        protected override bool DrawCallback()
        {
            var renderPosition = this.GetRenderPosition();
            var size = this.GetScaledSize();
            var rate = this.color.A / 255.0f;
            var d_color = new Color((byte)(this.color.R * rate), (byte)(this.color.G * rate), (byte)(this.color.B * rate), this.color.A);
            if (this.useAddColor)
            {
                d_color = this.color;
            }
            d_color *= this.GetRenderAlpha();

            // Blinking replaces the computed color entirely, so premultiplying and add-color mode
            // are ignored while UseBlinker is on; the render alpha is applied to the blinker color
            // instead.
            if (UseBlinker)
            {
                d_color = this.blinker.getColor() * this.GetRenderAlpha();
            }

            // Nothing is drawn without a texture, and the method still returns false.
            if (this.windowTexture != null)
            {
                // Only the two L12 slice layouts with an icon cell set draw a single cell at
                // iconCellX and iconCellY, stretched to the full scaled size; every other case
                // draws the frame through the drawer.
                if ( (Common.Resource.Texture.Slice.L12_1_vertically == (Common.Resource.Texture.Slice)this.windowTexture.slice ||
                        Common.Resource.Texture.Slice.L12_2_horizontally == (Common.Resource.Texture.Slice)this.windowTexture.slice) &&
                    isIconCellActive)
                {
                    Graphics.DrawChipImageSpecifiedSize(this.windowTexture, (int)renderPosition.X, (int)renderPosition.Y, this.iconCellX, this.iconCellY, (int)size.X, (int)size.Y,
                        d_color.R, d_color.G, d_color.B, d_color.A, true, 1);
                }
                else
                {
                    this.window?.Draw(renderPosition, size, d_color);
                }
            }


            return false;
        }

        protected override void ResetLayoutProperties()
        {
            this.ResetWindowPropery(this.MenuItem.GetWindowColor());
            // Color and blinker are reset first, then the texture, because ResetWindowPropery
            // leaves the texture alone.
            this.SetTexture(this.MenuItem.window, this.MenuItem.useAddWindowColor);
        }

        public void SetTexture(System.Guid windowGuid, bool useAddColor)
        {
            // Cleared first so that WindowGuid stays empty when the lookup does not yield a
            // texture.
            this.WindowGuid =System.Guid.Empty;

            if (this.windowTexture != null)
            {
                Graphics.UnloadImage(this.windowTexture);
                this.windowTexture = null;
            }

            // A guid that is not found, or that names an item that is not a texture, gives null
            // through the as cast.
            this.windowTexture = this.catalog.getItemFromGuid(windowGuid) as Common.Resource.Texture;

            if (this.windowTexture != null)
            {
                Graphics.LoadImage(this.windowTexture);
                this.WindowGuid = windowGuid;
            }

            // The drawer is built even for a null texture, and draw and rectangle calls go through
            // it either way.
            this.window = new WindowDrawer(this.windowTexture);
            this.useAddColor = useAddColor;
        }

        bool isIconCellActive;
        int iconCellX;
        int iconCellY;

        internal void SetIconCellPosition(int x, int y)
        {
            this.iconCellX = x;
            this.iconCellY = y;
            // No shown code clears this flag, so once it is set the icon-cell path stays available
            // for later draws.
            this.isIconCellActive = true;
        }
    }
}
