/*
 * Draws a minimap inside a menu item: a map image scaled to fit the item's area and centred, with
 * a player icon placed over the player's tile. The constructor and UpdateCallback find the map and
 * hero from gameMain.mapScene. In preview they use the first map in the catalog instead, with the
 * player at its centre. When the map or the player's whole-tile position changes, they call
 * UpdateWorldMapData. That method loads the map image (a catalog texture, or a generated thumbnail
 * kept in a static per-map cache), loads the player icon once, and runs CalculateDrawParameters,
 * which computes the pixel rectangles DrawCallback uses. ClearCache unloads every cached thumbnail
 * shared by all instances.
 */
using Microsoft.Xna.Framework;
using SharpBrimeTix;
using System;
using System.Collections.Generic;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Texture = Mellero.Common.Resource.Texture;
using Color = Microsoft.Xna.Framework.Color;

namespace Mellero.Engine
{
    /// <summary>
    /// メニューアイテムのマップのレンダラー
    /// </summary>
    class MapRenderer : AbstractRenderObject
    {
        /// <summary>
        /// 外周の矩形の線の太さ
        /// </summary>
        private const int RECT_THICKNESS = 2;

        private GameMain gameMain;
        private Mellero.Common.Catalog catalog;
        /// <summary>
        /// Map last passed to UpdateWorldMapData outside preview; compared by reference, so null at
        /// start forces the first load.
        /// </summary>
        private Map currentMap;
        /// <summary>
        /// Last whole-tile position of the hero, with world X in X and world Z in Y; starts at
        /// zero.
        /// </summary>
        private Vector2 currentPlayerPos;

        private Vector2 offset;
        private Color color;

        /// <summary>
        /// World extent in tiles and its origin; replaced by the normalised display range when the
        /// map has no GameWorldMap texture, so they match the generated thumbnail.
        /// </summary>
        private int gameWorldWidth;
        private int gameWorldHeight;
        private int gameWorldMapStartX;
        private int gameWorldMapStartY;
        /// <summary>
        /// Player position from the last UpdateWorldMapData call; Y holds the world Z coordinate.
        /// </summary>
        private float playerPositionX;
        private float playerPositionY;
        private Texture mapImage;
        /// <summary>
        /// Static, so generated thumbnails are shared by every MapRenderer and outlive each
        /// instance until ClearCache runs.
        /// </summary>
        private static Dictionary<Guid, Texture> sMapImageCache = new Dictionary<Guid, Texture>();
        private SharpBrimeTix.Texture mapThumbnailTexture;

        private Vector2 mapImagePosition;
        private Vector2 mapImageSizeWithScale;
        
        private Icon.Ref playerIcon;
        private Texture playerIconTexure;
        private Vector2 playerPosition;
        private Vector2 rectStartPosition;
        private Vector2 playerIconPosition;
        private Vector2 playerIconSize;

        /// <summary>
        /// Scaled size used by the last layout; UpdateCallback compares against it to detect a
        /// resize.
        /// </summary>
        private Vector2 currentScaledSize;

        internal MapRenderer(GameMain gameMain, Mellero.Common.Catalog catalog, AbstractRenderObject parent, int insertIndex,
            MenuSettings.MenuItem menuItem, RenderProperty renderProperty, MenuSettings.MenuItem.Origin origin, bool isPreview, bool isThumbnail) :
            base(menuItem, Guid.Empty, parent, insertIndex, renderProperty, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.isPreview = isPreview;
            currentMap = null;
            currentPlayerPos = Vector2.Zero;
            Position = Vector2.Zero;
            scale = Vector2.One;
            offset = renderProperty.Offset;
            color = renderProperty.Color;

            playerIconPosition = Vector2.Zero;
            playerIconSize = Vector2.Zero;

            if (isPreview)
            {
                // Preview has no live scene, so the first map in the filtered catalog list is
                // shown with the player at its centre: a 40x30 map gives position (20, 0, 15) by
                // integer division.
                List<RomItem> maps = catalog.getFilteredItemList(typeof(Map), true);
                if (maps.Count > 0)
                {
                    Map map = catalog.getItemFromGuid(maps[0].guId) as Map;

                    UpdateWorldMapData(map, new Vector3(map.Width / 2, 0, map.Height / 2));
                }
            }
            else
            {
                // Returning here leaves mapImage null, so DrawCallback draws nothing until
                // UpdateCallback finds a scene and a hero.
                if (gameMain.mapScene == null)
                {
                    return;
                }

                Map map = gameMain.mapScene.map;
                MapCharacter player = gameMain.mapScene.hero;
                if (player == null)
                {
                    return;
                }

                if (null != map && currentMap != map)
                {
                    currentMap = map;
                    UpdateWorldMapData(map, player.pos);
                }

                // The cast truncates toward zero, so only movement across a tile boundary triggers
                // a rebuild, not every fractional step.
                int currentXIndex = (int)player.pos.X;
                int currentZIndex = (int)player.pos.Z;

                if (null != map)
                {
                    // currentPlayerPos is still zero after the map load above, so any hero tile
                    // other than (0,0) rebuilds the data again with the same position.
                    if (currentXIndex != currentPlayerPos.X || currentZIndex != currentPlayerPos.Y)
                    {
                        currentPlayerPos = new Vector2(currentXIndex, currentZIndex);
                        UpdateWorldMapData(map, player.pos);
                    }
                }
            }
        }

        /// <summary>
        /// Preview placement is ignored; the renderer always stays at the origin and relies on
        /// offset for its placement.
        /// </summary>
        public override void SetPositionForPreview(Vector2 position)
        {
            // ポジションは0に固定させる。
            Position = Vector2.Zero;
        }

        /// <summary>
        /// Each resource is released only if held and then nulled, so a second call does nothing
        /// for these fields.
        /// </summary>
        public override void Release()
        {
            if (mapImage != null)
            {
                Graphics.UnloadImage(mapImage);
                mapImage = null;
            }

            if (mapThumbnailTexture != null)
            {
                mapThumbnailTexture.removeRef();
                mapThumbnailTexture = null;
            }

            if (playerIconTexure != null)
            {
                Graphics.UnloadImage(playerIconTexure);
                playerIconTexure = null;
            }

            base.Release();
        }

        /// <summary>
        /// Repeats the constructor's tracking each frame. Unlike the constructor, a missing hero
        /// skips only the update rather than the whole method, so the resize check below still
        /// runs.
        /// </summary>
        protected override void UpdateCallback()
        {
            if (!isPreview)
            {
                if (gameMain.mapScene == null)
                {
                    return;
                }

                Map map = gameMain.mapScene.map;
                MapCharacter player = gameMain.mapScene.hero;
                if (null != map && null != player && currentMap != map)
                {
                    currentMap = map;
                    // As in the constructor, player is checked for null before this call.
                    UpdateWorldMapData(map, player.pos);
                }

                if (null != player)
                {
                    int currentXIndex = (int)player.pos.X;
                    int currentZIndex = (int)player.pos.Z;

                    if (null != map)
                    {
                        if (currentXIndex != currentPlayerPos.X || currentZIndex != currentPlayerPos.Y)
                        {
                            currentPlayerPos = new Vector2(currentXIndex, currentZIndex);
                            UpdateWorldMapData(map, player.pos);
                        }
                    }
                }
            }

            // A change in the item's scaled size, for example from a layout animation, recomputes
            // the image rectangle and player position without reloading textures.
            if (currentScaledSize.X != GetScaledSize().X || currentScaledSize.Y != GetScaledSize().Y)
            {
                CalculateDrawParameters();
            }
        }

        protected override bool DrawCallback()
        {
            // Nothing is loaded yet (no scene, no hero, or no map in preview).
            if (mapImage == null)
            {
                return false;
            }

            Vector2 renderPos = GetRenderPosition();
            renderPos += offset;
            float renderAlpha = GetRenderAlpha();
            // Multiplying the colour by the alpha scales all four channels, so the icon tint fades
            // with the item.
            Color HSVColor = color * renderAlpha;

            Vector2 size = new Vector2(Graphics.GetImageWidth(mapImage), Graphics.GetImageHeight(mapImage));
            // The whole source image is stretched into the fitted rectangle computed by
            // CalculateDrawParameters, shifted by the item's render position plus offset.
            Graphics.DrawImage(mapImage, new Rectangle((int)(mapImagePosition.X + renderPos.X),
                                                       (int)(mapImagePosition.Y + renderPos.Y),
                                                       (int)mapImageSizeWithScale.X,
                                                       (int)mapImageSizeWithScale.Y),
                                         new Rectangle(0, 0, (int)size.X, (int)size.Y));

            // プレイヤーアイコンの描画
            Vector2 playerPos = renderPos + playerPosition;
            if (playerIconTexure != null)
            {
                Vector2 singleIconSize = new Vector2(Graphics.GetDivWidth(playerIconTexure), Graphics.GetDivHeight(playerIconTexure));

                // Subtracting half the icon's cell size centres the icon on the player's tile
                // centre.
                int x = (int)(playerPos.X - playerIconSize.X * 0.5f + playerIconPosition.X);
                int y = (int)(playerPos.Y - playerIconSize.Y * 0.5f + playerIconPosition.Y);

                // playerIcon.x and playerIcon.y select the cell within the divided icon texture;
                // the cell size comes from the texture's division size.
                Graphics.DrawChipImageSpecifiedSize(
                    playerIconTexure,
                    x,
                    y,
                    (int)playerIcon.x,
                    (int)playerIcon.y,
                    (int)singleIconSize.X,
                    (int)singleIconSize.Y,
                    HSVColor.R,
                    HSVColor.G,
                    HSVColor.B,
                    HSVColor.A,
                    true);
            }

            // Returns false on every path.
            return false;
        }

        protected override void ResetLayoutProperties()
        {
            this.Size = MenuItem.size;
        }

        /// <summary>
        /// Must run before any draw, because it sets mapImage and every field that
        /// CalculateDrawParameters reads. It first releases the previous image, then loads the new
        /// one, then lays out.
        /// </summary>
        private void UpdateWorldMapData(Map map, Vector3 playerPos)
        {
            gameWorldWidth = map.GameWorldWidth;
            gameWorldHeight = map.GameWorldHeight;
            gameWorldMapStartX = map.GameWorldMapStartX;
            gameWorldMapStartY = map.GameWorldMapStartY;
            playerPositionX = playerPos.X;
            // The map lies in the world X/Z plane, so the Z coordinate becomes the vertical
            // position on the 2D minimap.
            playerPositionY = playerPos.Z;

            // 現在の画像用テクスチャを破棄
            if (mapImage != null)
            {
                Graphics.UnloadImage(mapImage);
                mapImage = null;
            }
            if (mapThumbnailTexture != null)
            {
                mapThumbnailTexture.removeRef();
                mapThumbnailTexture = null;
            }

            // 画像用テクスチャを取得・生成する。
            mapImage = catalog.getItemFromGuid<Texture>(map.GameWorldMap);
            if (mapImage != null)
            {
                Graphics.LoadImage(mapImage);
            }
            else
            {
                // Without a world-map texture, the displayed area is the clamped display range,
                // and the tile extents are overwritten to match it.
                Rectangle rect = getNormalizedRect(map);

                gameWorldWidth = rect.Width;
                gameWorldHeight = rect.Height;
                gameWorldMapStartX = rect.X;
                gameWorldMapStartY = rect.Y;

                // Thumbnails are cached per map across instances, because building one draws the
                // whole map range. A cached texture is loaded again, and its matching SharpBrimeTix
                // texture is not kept in this instance, so Release does not remove its reference.
                if (sMapImageCache.ContainsKey(map.guId))
                {
                    mapImage = sMapImageCache[map.guId];
                    Graphics.LoadImage(mapImage);
                }
                else
                {
                    // Thumbnail pixels are copied into a new SharpBrimeTix texture. The reference
                    // added here belongs to this instance and is removed in Release or in the next
                    // UpdateWorldMapData.
                    System.Drawing.Bitmap image = createMapThumbnail(map);

                    mapThumbnailTexture = new SharpBrimeTix.Texture();
                    mapThumbnailTexture.create(image.Width, image.Height);
                    mapThumbnailTexture.addRef();
                    mapThumbnailTexture.enableWrite();
                    uint[] colorBuffer = Mellero.Common.Util.createColorBuffer(image);
                    mapThumbnailTexture.storeSubPixel2D(0, 0, image.Width, image.Height, colorBuffer, default(SharpBrimeTix.TEXTUREFFORMAT), 0, 0, image.Width, 0);
                    mapThumbnailTexture.apply();

                    mapImage = new Texture();
                    mapImage.attachTexture(mapThumbnailTexture);
                    sMapImageCache.Add(map.guId, mapImage);
                    Graphics.LoadImage(mapImage);
                }
            }

            // プレイヤーアイコン用テクスチャを取得・生成する
            if (playerIconTexure == null)
            {
                playerIcon = catalog.getGameSettings(true).GraphicMapPlayerIconSprite;
                if (playerIcon != null)
                {
                    Guid guId = playerIcon.guId;
                    playerIconTexure = catalog.getItemFromGuid(guId) as Texture;
                    if (playerIconTexure != null)
                    {
                        Graphics.LoadImage(playerIconTexure);
                        playerIconSize = new Vector2(Graphics.GetDivWidth(playerIconTexure), Graphics.GetDivHeight(playerIconTexure));
                    }
                    // The icon's extra drawing offset is reset to zero whenever the icon setting
                    // exists, even if its texture could not be found.
                    playerIconPosition = new Vector2(0f, 0f);
                }
            }

            CalculateDrawParameters();
        }

        /// <summary>
        /// Fits the image inside the scaled area while keeping its aspect ratio, centres it, and
        /// maps the player's tile to pixels. Example: area 200x100 and image 100x100 give ratios
        /// (2, 1). 100x100 times 2 is 200x200, which is too tall, so the Y ratio gives 100x100. The
        /// image is then centred at (50, 0).
        /// </summary>
        private void CalculateDrawParameters()
        {
            Vector2 scaledSize = GetScaledSize();

            currentScaledSize = scaledSize;

            // 位置・サイズなどの描画用のパラメータを算出する
            Vector2 imageSize = new Vector2(Graphics.GetImageWidth(mapImage), Graphics.GetImageHeight(mapImage));
            Vector2 refSize = new Vector2(scaledSize.X, scaledSize.Y);
            // A zero area side is treated as 1 pixel, so the ratio is not zero on that axis.
            refSize.X = refSize.X == 0 ? 1 : refSize.X;
            refSize.Y = refSize.Y == 0 ? 1 : refSize.Y;
            refSize.X /= imageSize.X;
            refSize.Y /= imageSize.Y;

            this.mapImageSizeWithScale = Vector2.Zero;
            this.mapImageSizeWithScale = imageSize * refSize.X;
            // The width-based fit is tried first and replaced by the height-based one if it
            // overflows on either axis.
            if (this.mapImageSizeWithScale.X > scaledSize.X || this.mapImageSizeWithScale.Y > scaledSize.Y)
            {
                this.mapImageSizeWithScale = imageSize * refSize.Y;
            }

            mapImagePosition = new Vector2(scaledSize.X, scaledSize.Y);
            mapImagePosition *= 0.5f;
            mapImagePosition -= mapImageSizeWithScale * 0.5f;

            // Pixels per world tile on each axis.
            Vector2 imageScale = new Vector2(mapImageSizeWithScale.X, mapImageSizeWithScale.Y);
            imageScale.X /= gameWorldWidth;
            imageScale.Y /= gameWorldHeight;
            playerPosition = new Vector2(mapImagePosition.X, mapImagePosition.Y);
            // Adds half a tile so the icon sits at the tile's centre, then the tile offset from
            // the world origin. Example: image at X 50, 100 px wide, world 50 tiles wide, start X
            // 5, player X 10.7. That gives 2 px per tile, and 50 + 1 + 2 × (10 − 5) = 61.
            playerPosition += imageScale * 0.5f;
            playerPosition.X += imageScale.X * ((int)playerPositionX - gameWorldMapStartX);
            playerPosition.Y += imageScale.Y * ((int)playerPositionY - gameWorldMapStartY);

            Vector2 imageSizeWithScale = new Vector2(imageScale.X, imageScale.Y);
            imageSizeWithScale.X *= gameWorldWidth;
            imageSizeWithScale.Y *= gameWorldHeight;
            imageSizeWithScale.X += RECT_THICKNESS;
            imageSizeWithScale.Y += RECT_THICKNESS;

            // Border origin one thickness up and to the left of the image.
            rectStartPosition = new Vector2(mapImagePosition.X, mapImagePosition.Y);
            rectStartPosition.X -= RECT_THICKNESS;
            rectStartPosition.Y -= RECT_THICKNESS;
        }

        /// <summary>
        /// マップのサムネイルを作成
        /// </summary>
        /// <param name="rom">マップデータ</param>
        /// <returns>サムネイルのビットマップ</returns>
        private System.Drawing.Bitmap createMapThumbnail(Map rom)
        {
            Rectangle rect = getNormalizedRect(rom);

            System.Drawing.Bitmap image = new System.Drawing.Bitmap(rect.Width, rect.Height);
            ChipSetInfo chipset = new ChipSetInfo();
            SharpBrimeTix.Texture textureBG, textureBG2, textureChipIndexes;
            chipset.build(rom, out textureBG, out textureBG2, out textureChipIndexes, false);

            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image);

            MapUtil.drawMapThumbnail(chipset, rect.Width, rect.Height, graphics, rom, 0, 0, rect.Width, rect.Height, rect.X, rect.Y, rect.Width, rect.Height, false);

            chipset.Reset();
            textureBG.Release();
            textureBG2.Release();
            textureChipIndexes.Release();

            return image;
        }

        /// <summary>
        /// 表示域を走査して画像範囲を正規化する
        /// </summary>
        /// <param name="rom">マップROMデータ</param>
        /// <returns>正規化された描画矩形</returns>
        private Rectangle getNormalizedRect(Map rom)
        {
            int left, top, w, h;

            left = rom.mapDisplayRange.X;
            top = rom.mapDisplayRange.Y;
            w = rom.mapDisplayRange.Width;
            h = rom.mapDisplayRange.Height;

            if (left < 0)
            {
                left = 0;
            }
            else if (left >= rom.Width - 1)
            {
                left = rom.Width - 2;
            }

            if (top < 0)
            {
                top = 0;
            }
            else if (top >= rom.Height - 1)
            {
                top = rom.Height - 2;
            }

            // A zero or negative size means the whole map dimension, before trimming to fit.
            if (w <= 0)
            {
                w = rom.Width;
            }

            if (h <= 0)
            {
                h = rom.Height;
            }

            if ((left + w) > rom.Width)
            {
                w = rom.Width - left;
            }

            if ((top + h) > rom.Height)
            {
                h = rom.Height - top;
            }

            return new Rectangle(left, top, w, h);
        }

        /// <summary>
        /// Unloads every cached thumbnail and empties the cache, so the next UpdateWorldMapData for
        /// any map without a world-map texture builds a new thumbnail.
        /// </summary>
        internal static void ClearCache()
        {
            foreach (Texture t in sMapImageCache.Values)
            {
                Graphics.UnloadImage(t);
            }
            sMapImageCache.Clear();
        }
    }
}
