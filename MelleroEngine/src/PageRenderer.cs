/*
 * Draws page markers for a MenuContainer and turns touches on them into page changes.
 * UpdatePagePropery supplies the page count and current page. Both callbacks then compute the
 * total marker width as the on image plus one off image per further page. When that width fits in
 * the container, one marker per page is drawn centred, and touching a marker selects its page.
 * When it does not fit, "current/total" text is drawn instead and the touch area is split into
 * previous and next halves. Both callbacks skip their work unless both textures were found.
 */
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// ページ表示クラス
    /// </summary>
    class PageRenderer : AbstractRenderObject
    {
        /// <summary>
        /// Used only to reach the select sound effect.
        /// </summary>
        private GameMain gameMain;
        /// <summary> ページを表示するParentMenuContainer </summary>
        private MenuContainer parentMenuContainer;
        /// <summary>
        /// Marker for the current page; falls back to the common PageForward texture.
        /// </summary>
        private Mellero.Common.Resource.Texture pageImageOn;
        /// <summary>
        /// Marker for every other page; falls back to the common PageBack texture.
        /// </summary>
        private Mellero.Common.Resource.Texture pageImageOff;
        /// <summary>
        /// Returned by IsClippingSelf, which is passed on to each DrawImage call.
        /// </summary>
        internal bool UseClipping { get; set; } = false;
        private TextDrawer textDrawer;
        private SharpBrimeTix.Font font;
        private float textScale;
        private int angle;
        private Microsoft.Xna.Framework.Color color;
        private MenuSettings.MenuItem.Origin origin;
        /// <summary>
        /// Set only through UpdatePagePropery. currentPage is zero-based, since the text shows it
        /// plus one.
        /// </summary>
        private int pageSize = 0;
        private int currentPage = 0;
        /// <summary>
        /// Rebuilt on every update with either one collider per page or two.
        /// </summary>
        private TouchCollidersForColumn pageCollider;

        /// <summary>
        /// Base gets Guid.Empty rather than the menu item's guid, and takes its render settings
        /// from renderProperty.
        /// </summary>
        internal PageRenderer(
            GameMain gameMain,
            Mellero.Common.Catalog catalog,
            AbstractRenderObject parent,
            int insertIndex,
            MenuSettings.MenuItem menuItem,
            RenderProperty renderProperty,
            MenuContainer parentMenuContainer,
            System.Guid onImage,
            System.Guid offImage,
            float angle,
            MenuSettings.MenuItem.Origin origin,
            bool isPreview,
            bool isThumbnail) : base(menuItem, System.Guid.Empty, parent, insertIndex, renderProperty, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.parentMenuContainer = parentMenuContainer;
            // A missing or non-texture item falls back to the common texture. If that is absent
            // too, the field stays null and both callbacks return early.
            pageImageOn = catalog.getItemFromGuid(onImage) as Mellero.Common.Resource.Texture;
            if(pageImageOn == null)
            {
                pageImageOn = catalog.getItemFromGuid(Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.PageForward)) as Mellero.Common.Resource.Texture;
            }
            if (pageImageOn != null)
            {
                Graphics.LoadImage(pageImageOn);
                // The reference is held only while the height is read. The panel keeps its width
                // and takes twice the on image's height; a 16-pixel-high image gives Size.Y 32.
                pageImageOn.getTexture().addRef();
                Size = new Microsoft.Xna.Framework.Vector2(Size.X, Graphics.GetImageHeight(pageImageOn) * 2);
                pageImageOn.getTexture().removeRef();
            }
            pageImageOff = catalog.getItemFromGuid(offImage) as Mellero.Common.Resource.Texture;
            if(pageImageOff == null)
            {
                pageImageOff = catalog.getItemFromGuid(Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.PageBack)) as Mellero.Common.Resource.Texture;
            }
            if (pageImageOff != null)
            {
                Graphics.LoadImage(pageImageOff);
            }

            this.textDrawer = new TextDrawer();
            this.font = Graphics.sInstance.mLayoutFont;
            // Only the X component of the render scale sizes the text.
            this.textScale = renderProperty.Scale.X;
            // The angle is truncated to a whole number, so 45.7 becomes 45.
            this.angle = (int)angle;
            this.color = renderProperty.Color;
            this.origin = origin;
            this.pageCollider = new TouchCollidersForColumn();
            this.isPreview = isPreview;
        }

        public override void Release()
        {
            // Each loaded image is unloaded and dropped before base releases the rest.
            if (pageImageOn != null)
            {
                Graphics.UnloadImage(pageImageOn);
                pageImageOn = null;
            }

            if (pageImageOff != null)
            {
                Graphics.UnloadImage(pageImageOff);
                pageImageOff = null;
            }
            base.Release();
        }

        internal void UpdatePagePropery(int pageSize, int currentPage)
        {
            this.pageSize = pageSize;
            this.currentPage = currentPage;
        }

        public override bool IsClippingSelf()
        {
            return this.UseClipping;
        }

        protected override void UpdateCallback()
        {
            if (pageImageOn == null || pageImageOff == null)
            {
                return;
            }

            Microsoft.Xna.Framework.Vector2 pos = GetRenderPosition();
            Microsoft.Xna.Framework.Vector2 scale = GetRenderScale();
            Microsoft.Xna.Framework.Vector2 containerSize = GetScaledSize();

            // Example: with an on image 20 wide, an off image 16 wide, 5 pages and scale 1, the
            // width is 20 + 4 * 16 = 84.
            int width = (int)((Graphics.GetImageWidth(pageImageOn) + (float)(pageSize - 1) * Graphics.GetImageWidth(pageImageOff)) * scale.X);
            // With the 84 above, a container narrower than 84 switches to text mode.
            bool isTextMode = containerSize.X < width;
            int colliderSize = pageSize;
            if (isTextMode)
            {
                // Two colliders split the area; index 0 goes to the previous page, and the other
                // index goes to the next.
                colliderSize = 2;
            }
            else
            {
                // Centres the markers. A 200-wide container with width 84 shifts them by (200 -
                // 84) * 0.5 = 58, and the collider area shrinks to the marker row.
                pos.X += (containerSize.X - width) * 0.5f;
                containerSize = new Microsoft.Xna.Framework.Vector2(width, Graphics.GetImageHeight(pageImageOn));
            }

            pageCollider.CreateColliders(new SharpZalvabexMath.Vector2(pos.X, pos.Y), new SharpZalvabexMath.Vector2(containerSize.X, containerSize.Y), colliderSize);
            if (isTextMode)
            {
                // In text mode a page turns on IsDown, whereas the marker row below reacts to
                // IsHold.
                if (Mellero.Engine.Touch.IsDown())
                {
                    int collidedID = pageCollider.IsTouchingAny(Mellero.Engine.Touch.GetTouchPosition(0));
                    if(collidedID != TouchCollider.RESULT_OUT_OF_RANGE)
                    {
                        if (collidedID == 0 )
                        {
                            if (parentMenuContainer.GoPreviousPageSubContainer() == MenuContainer.MoveResult.PAGE_MOVED)
                            {
                                // The select sound plays only when the container reports that the
                                // page actually moved.
                                Audio.PlaySound(gameMain.se.select, 0, 1, 1, Audio.SoundType.Normal);
                            }
                        }
                        else
                        {
                            if (parentMenuContainer.GoNextPageSubContainer() == MenuContainer.MoveResult.PAGE_MOVED)
                            {
                                Audio.PlaySound(gameMain.se.select, 0, 1, 1, Audio.SoundType.Normal);
                            }
                        }
                    }
                }
            }
            else if (Mellero.Engine.Touch.IsHold())
            {
                int collidedID = pageCollider.IsTouchingAny(Mellero.Engine.Touch.GetTouchPosition(0));
                if (collidedID != TouchCollider.RESULT_OUT_OF_RANGE)
                {
                    // The collider index equals the page index, so touching the third marker asks
                    // for page 2.
                    if (parentMenuContainer.GoSelectPageSubContainer(collidedID))
                    {
                        Audio.PlaySound(gameMain.se.select, 0, 1, 1, Audio.SoundType.Normal);
                    }
                }
            }
        }

        protected override bool DrawCallback()
        {
            if (pageImageOn == null || pageImageOff == null)
            {
                return false;
            }

            // Outside preview, with fewer than two pages, nothing is drawn when the item sets
            // hidePageMarkWhenOnlyOnePage; the preview always draws.
            if (!isPreview && pageSize < 2 && MenuItem.hidePageMarkWhenOnlyOnePage)
            {
                return false;
            }

            Microsoft.Xna.Framework.Vector2 pos = GetRenderPosition();
            Microsoft.Xna.Framework.Vector2 scale = GetRenderScale();
            Microsoft.Xna.Framework.Vector2 containerSize = GetScaledSize();
            float alpha = GetRenderAlpha();
            // The stored colour is scaled by the render alpha, so the markers fade with the panel.
            Microsoft.Xna.Framework.Color color = this.color * alpha;

            int width = (int)((Graphics.GetImageWidth(pageImageOn) + (float)(pageSize - 1) * Graphics.GetImageWidth(pageImageOff)) * scale.X);
            if(containerSize.X < width)
            {
                // For example, currentPage 2 and pageSize 5 draws "3/5".
                string drawString = (currentPage + 1).ToString() + "/" + pageSize.ToString();
                textDrawer.DrawStringSoloColor(font, drawString, pos, containerSize, TextDrawer.HorizontalAlignment.Center, TextDrawer.VerticalAlignment.Top, color, true, textScale * scale.X);
            }
            else
            {
                pos.X += (containerSize.X - width) * 0.5f;
                // The current page uses the on image. Each marker is drawn from its full source
                // image at scaled size, and the next one starts where it ends.
                for(int i = 0; i < pageSize; i++)
                {
                    Mellero.Common.Resource.Texture image = i == currentPage ? pageImageOn : pageImageOff;
                    Microsoft.Xna.Framework.Rectangle drawRect = new Microsoft.Xna.Framework.Rectangle((int)pos.X, (int)pos.Y, (int)(Graphics.GetImageWidth(image) * scale.X), (int)(Graphics.GetImageHeight(image) * scale.Y));
                    Graphics.DrawImage(image, drawRect, new Microsoft.Xna.Framework.Rectangle(0, 0, Graphics.GetImageWidth(image), Graphics.GetImageHeight(image)), IsClippingSelf(), 0, color);
                    pos.X += Graphics.GetImageWidth(image) * scale.X;
                }
            }
            // Returns false in every case.
            return false;
        }
    }
}
