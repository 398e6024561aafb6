/*
 * Draws a minimap of the current map. It builds a texture with one pixel for each terrain cell of
 * the map's display range, coloured walkable, non-walkable or unrevealed. Each frame it shows the
 * part of that texture around the hero in the middle of the control, fills any space outside the
 * map with the unrevealed colour, and draws event icons and the player icon on top. UpdateCallback
 * rebuilds the texture when the map changes. When the hero moves to a new cell it recolours and
 * uploads only the cells around the hero. A static terrain cache, keyed by terrain attribute, is
 * shared by all instances and emptied when the map's guid changes. In preview mode the first map
 * in the catalog is shown with no hero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using static Mellero.Common.Misc;
using Mellero.Common.Resource;
using static Mellero.Common.Resource.Icon;
using RectangleF = System.Drawing.RectangleF;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    class MiniMapRenderer2 : AbstractRenderObject
    {
        private GameMain gameMain;

        private Catalog catalog;

        private Map currentMap;

        private MapCharacter currentHero;

        /// <summary>
        /// Cell the hero was last seen in (X and Z only). UpdateCallback compares against it so the
        /// cells around the hero are recoloured only after a move to another cell.
        /// </summary>
        private Vector3Int observerPosition = Vector3Int.Zero;

        private Ref playerIcon;

        private Texture playerIconTexture;

        private List<Ref> eventIcons;

        /// <summary>
        /// Event icon textures by guid, loaded on first use in GetEventImage; a null value records
        /// a guid that resolved to no texture, so the lookup is not repeated.
        /// </summary>
        private Dictionary<Guid, Texture> eventImages;

        /// <summary>
        /// The three colours are kept twice: as Color with RGB premultiplied by alpha, used for the
        /// fill rectangles in DrawCallback, and packed into uint below, used in mapColorBuffer.
        /// </summary>
        private Microsoft.Xna.Framework.Color mapMovableColor;

        private Microsoft.Xna.Framework.Color mapNonMovableColor;

        private Microsoft.Xna.Framework.Color mapInvisibleColor;

        private uint colorMovable;

        private uint colorNonMovable;

        private uint colorInvisible;

        private Texture mapTexture;

        /// <summary>
        /// One uint for each cell of displayRange, with rows stored in reverse order (display row y
        /// goes to buffer row Height - 1 - y). It is the CPU copy that the map texture is uploaded
        /// from.
        /// </summary>
        private uint[] mapColorBuffer;

        /// <summary>
        /// Map area in cells that the texture covers; X and Y are subtracted from map coordinates
        /// to get texture coordinates.
        /// </summary>
        private Rectangle displayRange;

        /// <summary>
        /// When set, cells and events the party has not revealed are drawn in the unrevealed colour
        /// or hidden, and the texture is patched as the hero walks.
        /// </summary>
        private bool useAutoMapping;

        /// <summary>
        /// Set through SetClip; only read by GetClipRectangle.
        /// </summary>
        private bool isClipping;

        internal MiniMapRenderer2(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuSettings.MenuItem menuItem, RenderProperty renderProperty, MenuSettings.MenuItem.Origin origin, bool isPreview, bool isThumbnail)
            : base(menuItem, System.Guid.Empty, parent, insertIndex, renderProperty, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.isPreview = isPreview;
            Position = Microsoft.Xna.Framework.Vector2.Zero;
            scale = Microsoft.Xna.Framework.Vector2.One;
            currentMap = null;
            if (isPreview)
            {
                // Preview has no running scene, so it shows the first map the catalog lists.
                var mapList = catalog.getFilteredItemList(typeof(Map), true);
                if (mapList.Count > 0)
                {
                    Map map = catalog.getItemFromGuid(mapList[0].guId) as Map;
                    currentMap = map;
                }
            }
            else
            {
                // Without a map scene or a hero, icons, colours and the texture are still set up;
                // a later map change rebuilds the texture.
                if (gameMain?.mapScene != null)
                {
                    currentMap = gameMain.mapScene.map;
                    currentHero = gameMain.mapScene.hero;
                }
            }
            if(currentMap != null)
            {
                // Without a map, displayRange keeps its default value and the later HasArea checks
                // stop drawing.
                displayRange = currentMap.GetCalculatedDisplayRange2();
            }
            if(playerIconTexture == null)
            {
                playerIcon = catalog.getGameSettings().GraphicMapPlayerIconSprite;
                if(playerIcon != null)
                {
                    Guid id = playerIcon.guId;
                    playerIconTexture = catalog.getItemFromGuid(id) as Texture;
                    if(playerIconTexture != null)
                    {
                        Graphics.LoadImage(playerIconTexture);
                    }
                }
            }
            // The colours and useAutoMapping must be set before CreateMapTexture runs, since
            // filling the colour buffer reads them.
            eventIcons = catalog.getGameSettings().GraphicEventIconSprites;
            eventImages = new Dictionary<Guid, Texture>();
            mapMovableColor = createColor(catalog.getGameSettings().MapMovableColor);
            mapNonMovableColor = createColor(catalog.getGameSettings().MapNonMovableColor);
            mapInvisibleColor = createColor(catalog.getGameSettings().MapInvisibleColor);
            colorMovable = getColorRGBA(mapMovableColor);
            colorNonMovable = getColorRGBA(mapNonMovableColor);
            colorInvisible = getColorRGBA(mapInvisibleColor);
            useAutoMapping = catalog.getGameSettings().UseAutoMapping;
            CreateMapTexture();
        }

        private Microsoft.Xna.Framework.Color createColor(System.Drawing.Color col)
        {
            // Scales RGB by alpha, giving premultiplied colour. For example (200, 100, 50, 128): a
            // is about 0.502, so the result is (100, 50, 25, 128).
            float a = col.A / 255.0f;
            return new Microsoft.Xna.Framework.Color((byte)(col.R * a), (byte)(col.G * a), (byte)(col.B * a), col.A);
        }

        private uint getColorRGBA(Microsoft.Xna.Framework.Color color)
        {
            // Packs A into the top byte, then B, G and R into the lowest byte. For example R=0x10,
            // G=0x20, B=0x30, A=0xFF gives 0xFF302010.
            var res = (uint)(color.A << 24 | color.B << 16 | color.G << 8 | color.R);
            return res;
        }

        public override void Release()
        {
            // Frees the player icon and map texture loaded by this instance before the base
            // release.
            if (playerIconTexture != null)
            {
                Graphics.UnloadImage(playerIconTexture);
                playerIconTexture = null;
            }
            playerIcon = null;
            if (mapTexture != null)
            {
                Graphics.UnloadImage(mapTexture);
                mapTexture = null;
            }
            base.Release();
        }

        private Rectangle GetClipRectangle()
        {
            var result = GetRendererRectangle();
            // The grandparent's clip area is applied only when SetClip(true) was called and the
            // parent is a SpecialTextRenderer. Otherwise the renderer's own rectangle is used
            // unchanged.
            if (isClipping && Parent is SpecialTextRenderer && Parent.Parent != null)
            {
                result = Rectangle.Intersect(result, Parent.Parent.GetClipAreaRectangle());
            }
            return result;
        }

        protected override void UpdateCallback()
        {
            // Preview keeps the map and texture built in the constructor and never follows a
            // scene.
            if (isPreview)
            {
                return;
            }
            if(gameMain.mapScene == null)
            {
                return;
            }
            Map nowMap = gameMain.mapScene.map;
            // 表示するマップが変わったらマップ再構築
            if (nowMap != null && currentMap != nowMap)
            {
                currentMap = nowMap;
                displayRange = currentMap.GetCalculatedDisplayRange2();
                // マップが変わったら、地形キャッシュを消去する
                if (sCachedMapGuid != currentMap.guId)
                {
                    ClearCache();
                    sCachedMapGuid = currentMap.guId;
                }
                // Rebuilds the buffer and texture for the whole new display range, so UpdateAround
                // is not needed for this map change.
                CreateMapTexture();
            }
            MapCharacter heroChara = gameMain.mapScene.hero;
            if (heroChara != null)
            {
                // A null hero keeps the last known one rather than clearing it.
                currentHero = heroChara;
            }
            if (currentMap == null)
            {
                return;
            }
            // プレイヤー位置取得
            Vector3Int pos = Vector3Int.Zero;
            if (currentHero != null)
            {
                // Floor rather than a cast, so a position of -0.5 gives cell -1 instead of 0.
                pos.X = (int)Math.Floor(currentHero.pos.X);
                pos.Z = (int)Math.Floor(currentHero.pos.Z);
            }
            else
            {
                // プレイヤー非表示時は固定位置
                pos.X = currentMap.Width / 2;
                pos.Z = currentMap.Height / 2;
            }
            if (observerPosition != pos)
            {
                observerPosition = pos;
                // Only a change of cell triggers the partial texture update. Movement inside one
                // cell costs nothing.
                UpdateAround();
            }
        }

        protected override bool DrawCallback()
        {
            if (currentMap == null)
            {
                return false;
            }
            if (mapTexture == null)
            {
                return false;
            }
            // Every early exit here returns false, the same value as a full draw, so the return
            // value does not report whether anything was drawn.
            if (!HasArea(displayRange))
            {
                return false;
            }
            // Outside preview, the map is drawn only once the party has an entry for it in
            // MapProperties.
            if (!isPreview && !gameMain.data.party.MapProperties.ContainsKey(currentMap.guId))
            {
                return false;
            }
            var drawPosition = GetRenderPosition();
            // Position and size are snapped to whole pixels so the map and the fill bands meet
            // without gaps.
            drawPosition = new Vector2((float)Math.Floor(drawPosition.X), (float)Math.Floor(drawPosition.Y));
            Vector2 baseScaledSize;
            baseScaledSize = GetScaledSize();
            baseScaledSize = new Vector2((float)Math.Floor(baseScaledSize.X), (float)Math.Floor(baseScaledSize.Y));
            var renderScale = GetRenderScale();
            var renderAlpha = GetRenderAlpha();
            float terrainSize = catalog.getGameSettings().terrainSize;
            // Guards the divisions by terrainSize below.
            if (terrainSize <= 0.0f)
            {
                return false;
            }
            Rectangle clipRect = GetClipRectangle();
            if (!HasArea(clipRect))
            {
                return false;
            }
            // Every path after this push must call PopClip, including the early return below.
            PushClip(clipRect);
            
            Vector2 center = Vector2.Zero;
            // The view is centred on the hero's exact position, not its cell, so the map scrolls
            // smoothly. Preview centres on the middle of the map.
            if (currentHero != null)
            {
                center.X = currentHero.pos.X;
                center.Y = currentHero.pos.Z;
            }
            else
            {
                center.X = currentMap.Width * 0.5f;
                center.Y = currentMap.Height * 0.5f;
            }
            Vector2 range = Vector2.Zero;
            // Unscaled Size divided by cell size gives the window width in cells. l, r, t and b
            // are the window edges in texture pixels, since one pixel is one cell. For example,
            // with terrainSize 8, Size 160×120, the hero at (5.5, 30.2) and displayRange at the
            // origin: range is 20×15, l=-4.5, r=15.5, t=22.7 and b=37.7.
            range.X = Size.X / terrainSize;
            range.Y = Size.Y / terrainSize;
            float l = center.X - displayRange.X - range.X * 0.5f;
            float r = center.X - displayRange.X + range.X * 0.5f;
            float t = center.Y - displayRange.Y - range.Y * 0.5f;
            float b = center.Y - displayRange.Y + range.Y * 0.5f;
            // The window lies wholly left of or above the texture, so there is nothing to sample.
            if (r <= 0 || b <= 0)
            {
                PopClip();
                return false;
            }
            float mapTextureWidth = Graphics.GetImageWidth(mapTexture);
            float mapTextureHeight = Graphics.GetImageHeight(mapTexture);
            Vector2 rectPadding = Vector2.Zero;
            // A window edge before the texture start becomes on-screen padding. In the example,
            // l=-4.5 gives a 4.5-cell padding on the left and l becomes 0.
            if (l < 0.0f)
            {
                rectPadding.X = -l;
                l = 0.0f;
            }
            if (t < 0.0f)
            {
                rectPadding.Y = -t;
                t = 0.0f;
            }
            // The right and bottom edges are clipped to the texture, so only real pixels are
            // sampled. The rest of the control is left to the fill bands.
            if ( r > mapTextureWidth)
            {
                r = mapTextureWidth;
            }
            if (b > mapTextureHeight)
            {
                b = mapTextureHeight;
            }

            // Converts the padding and sampled span to screen pixels. In the example, at scale 1,
            // l2 = 4.5*8 = 36 and w2 = 15.5*8 = 124.
            float l2 = rectPadding.X * terrainSize * renderScale.X;
            float t2 = rectPadding.Y * terrainSize * renderScale.Y;
            float w2 = (r - l) * terrainSize * renderScale.X;
            float h2 = (b - t) * terrainSize * renderScale.Y;
            float imgX = l;
            float imgY = t;
            float imgW = (r - l);
            float imgH = (b - t);
            
            // 描画域外ドットによる座標誤差回避処理
            l2 = (float)Math.Floor(l2);
            t2 = (float)Math.Floor(t2);
            w2 = (float)Math.Floor(w2);
            h2 = (float)Math.Floor(h2);

            // Fills one band with the unrevealed colour, relative to drawPosition; bands with no
            // width or height are skipped.
            System.Action<float,float,float,float> invisibleArea = (float x, float y, float w, float h) =>
            {
                if (w <= 0.0f || h <= 0.0f)
                {
                    return;
                }
                x += drawPosition.X;
                y += drawPosition.Y;
                Graphics.DrawFillRect((int)x, (int)y, (int)w, (int)h, mapInvisibleColor.R, mapInvisibleColor.G, mapInvisibleColor.B, mapInvisibleColor.A, true);
            };
            // 不可視描画
            invisibleArea(0, 0, baseScaledSize.X, t2);
            invisibleArea(0, t2 + h2, baseScaledSize.X, baseScaledSize.Y - (t2 + h2));
            invisibleArea(0, t2, l2, h2);
            invisibleArea(l2 + w2, t2, baseScaledSize.X - (l2 + w2), h2);

            l2 += drawPosition.X;
            t2 += drawPosition.Y;
            // Draws the sampled texture area at the padded offset. The texture uses nearest
            // filtering, so each cell appears as a solid block.
            Graphics.DrawImage(mapTexture, new RectangleF(l2, t2, w2, h2), new RectangleF(imgX, imgY, imgW, imgH), true);
            if(!isPreview && gameMain.mapScene != null)
            {
                //OBJ描画
                foreach (var mapChara in gameMain.mapScene.mapCharList.Where(x => x.IsEvent).OrderBy(x => { int tx = (int)x.pos.X; int ty = (int)x.pos.Z; return tx + currentMap.Width * ty; }).ThenBy(x => x.pos.Y))
                {
                    var currentEvent = mapChara.getCurrentSheet();
                    if (currentEvent == null)
                    {
                        continue;
                    }
                    var eventImage = GetEventImage(currentEvent.mapIconImageID);
                    if (eventImage.Item1 == null)
                    {
                        continue;
                    }
                    int mapX = (int)Math.Floor(mapChara.pos.X);
                    int mapY = (int)Math.Floor(mapChara.pos.Z);
                    // With auto-mapping, an event on an unrevealed cell is hidden unless
                    // HittedEvent reports it for that event's guid.
                    if(!isPreview && useAutoMapping && !gameMain.data.party.IsMapChipVisible(currentMap, mapX, mapY) && !gameMain.data.party.HittedEvent(currentMap, mapChara.guId))
                    {
                        continue;
                    }
                    Vector2 imageSize = new Vector2(Graphics.GetDivWidth(eventImage.Item1), Graphics.GetDivHeight(eventImage.Item1)) * renderScale;
                    // Places the icon at the centre of its cell. The offset from the view centre,
                    // in cells, is scaled to pixels and added to the middle of the control.
                    float x = (baseScaledSize.X * 0.5f) + (mapX + 0.5f - center.X) * terrainSize * renderScale.X + drawPosition.X;
                    float y = (baseScaledSize.Y * 0.5f) + (mapY + 0.5f - center.Y) * terrainSize * renderScale.Y + drawPosition.Y;
                    float x2 = x - imageSize.X * 0.5f;
                    float y2 = y - imageSize.Y * 0.5f;
                    // The Ref's x and y pick the chip inside the icon texture; its size is the
                    // texture's division size times renderScale.
                    Graphics.DrawChipImageSpecifiedSize(eventImage.Item1, (int)x2, (int)y2, (int)eventImage.Item2.x, (int)eventImage.Item2.y, (int)imageSize.X, (int)imageSize.Y,
                        Microsoft.Xna.Framework.Color.White.R, Microsoft.Xna.Framework.Color.White.G, Microsoft.Xna.Framework.Color.White.B, Microsoft.Xna.Framework.Color.White.A, true);
                }

            }
                
            //プレイヤー描画
            if(playerIconTexture != null)
            {
                // The icon is scaled so its longer side fills one cell, then by renderScale. For
                // example, a 32×16 chip with terrainSize 8 gives scale 0.25 and an 8×4 icon.
                var iconSize = new Vector2(Graphics.GetDivWidth(playerIconTexture), Graphics.GetDivHeight(playerIconTexture));
                Vector2 drawSize = iconSize;
                float max = Math.Max(drawSize.X, drawSize.Y);
                float scale = (terrainSize / max);
                drawSize = iconSize * scale * renderScale;
                // The hero is always at the view centre, so the icon is centred on the control
                // rather than placed by map coordinates.
                Vector2 playerPos = (drawPosition + (baseScaledSize * 0.5f)) + new Vector2(drawSize.X, drawSize.Y) * -0.5f;
                float rotation = 0.0f;
                if (gameMain.catalog.getGameSettings().rotateMiniMapPlayerIcon && currentHero != null)
                {
                    // Negated Y rotation of the hero, so the icon turns the same way as the hero,
                    // applied only when the game setting asks for it.
                    rotation = -currentHero.getRotation().Y;
                }
                Graphics.DrawChipImageSpecifiedSize(playerIconTexture, (int)playerPos.X, (int)playerPos.Y,
                    (int)playerIcon.x, (int)playerIcon.y,
                    (int)drawSize.X, (int)drawSize.Y,
                    rotation,
                    Microsoft.Xna.Framework.Color.White.R, Microsoft.Xna.Framework.Color.White.G, Microsoft.Xna.Framework.Color.White.B, Microsoft.Xna.Framework.Color.White.A, true);
            }

            PopClip();
            return false;
        }

        private bool UpdateColorBuffer(Rectangle rect)
        {
            if (currentMap == null)
            {
                return false;
            }
            if(mapColorBuffer == null)
            {
                return false;
            }
            if (!HasArea(displayRange))
            {
                return false;
            }
            // 作業エリアをクランプする
            rect = ClampRectangle(displayRange.Width, displayRange.Height, rect);
            if (!HasArea(rect))
            {
                return false;
            }
            bool changed = false;
            for(int hi = 0; hi < rect.Height; ++hi)
            {
                for(int hw = 0; hw < rect.Width; ++hw)
                {
                    int x = displayRange.X + hw + rect.X;
                    int y = displayRange.Y + hi + rect.Y;
                    // 地形情報の色データ取得
                    uint color = colorInvisible;
                    // Unrevealed cells get the unrevealed colour without any terrain lookup.
                    if (!isPreview && useAutoMapping && !gameMain.data.party.IsMapChipVisible(currentMap, x, y))
                    {
                        color = colorInvisible;
                    }
                    else
                    {
                        MapChip mapChip = null;
                        int attr = currentMap.getTerrainAttrib(x, y, 0);
                        // Chips found are stored in the static cache by attribute. A null chip is
                        // not cached, and its cell is skipped with its buffer value left as it
                        // was.
                        if (sTerrainCache.ContainsKey(attr))
                        {
                            mapChip = sTerrainCache[attr];
                        }
                        else
                        {
                            if (isPreview)
                            {
                                // Preview has no map drawer, so the attribute is used as an index
                                // into the map's chip list and resolved through the catalog.
                                Guid guid = currentMap.getChipList()[attr];
                                mapChip = catalog.getItemFromGuid<MapChip>(guid);
                            }
                            else
                            {
                                mapChip = gameMain.mapScene.mapDrawer.getTerrainInfo(attr);
                            }
                            if (mapChip != null)
                            {
                                sTerrainCache.Add(attr, mapChip);
                            }
                        }
                        if (mapChip == null)
                        {
                            continue;
                        }
                        if (mapChip.walkable)
                        {
                            color = colorMovable;
                        }
                        else
                        {
                            color = colorNonMovable;
                        }
                    }
                    // 地形情報をバッファに格納する
                    int index = (displayRange.Height - (hi + rect.Y) - 1) * displayRange.Width + hw + rect.X;
                    // Only real changes set the result, so UpdateAround uploads to the GPU only
                    // when some cell's colour differs.
                    if (mapColorBuffer[index] != color)
                    {
                        mapColorBuffer[index] = color;
                        changed = true;
                    }
                }
            }
            return changed;
        }

        private bool UpdateColorBuffer(int x, int y, int w, int h)
        {
            return UpdateColorBuffer(new Rectangle(x, y, w, h));
        }

        // マップ全体が収まる画像を生成する
        private void CreateMapTexture()
        {
            // The old texture is freed first, so each early return below leaves mapTexture null
            // and DrawCallback draws nothing.
            if (mapTexture != null)
            {
                Graphics.UnloadImage(mapTexture);
                mapTexture = null;
            }
            if (currentMap == null)
            {
                return;
            }
            if (!HasArea(displayRange))
            {
                return;
            }
            if (!isPreview)
            {
                // At runtime the colour buffer needs the scene's map drawer to resolve terrain.
                if (gameMain.mapScene?.mapDrawer == null)
                {
                    return;
                }
            }

            int w = displayRange.Width;
            int h = displayRange.Height;
            // マップ全体のテクスチャフォーマットデータを生成する
            mapColorBuffer = new uint[w * h];
            // Fills the whole buffer before the texture exists; the upload at the end sends all of
            // it.
            UpdateColorBuffer(0, 0, w, h);
            // フォーマットデータからテクスチャを生成する
            SharpBrimeTix.TEXTUREFFORMAT format = SharpBrimeTix.TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32;
            SharpBrimeTix.Texture texture = new SharpBrimeTix.Texture();
            texture.create(w, h, format, 0);
            mapTexture = new Texture();
            // Nearest filtering keeps cell edges sharp when scaled. Clamp wrapping stops samples
            // at the border from taking colour from the opposite edge.
            mapTexture.magFilter = Texture.Filter.Nearest;
            mapTexture.minFilter = Texture.Filter.Nearest;
            mapTexture.fillType = Texture.FillType.none;
            mapTexture.wrapU = Texture.Wrap.Clamp;
            mapTexture.wrapV = Texture.Wrap.Clamp;
            mapTexture.wrapW = Texture.Wrap.Clamp;
            mapTexture.attachTexture(texture);
            mapTexture.applyToEntity();
            mapTexture.getTexture()?.storeSubPixel2D(0, 0, w, h, mapColorBuffer, format, 0, 0, w, 0);
        }

        // プレイヤー近辺の画像を更新する
        private void UpdateAround()
        {
            if (!HasArea(displayRange))
            {
                return;
            }
            if (!isPreview)
            {
                if (gameMain.mapScene?.mapDrawer == null)
                {
                    return;
                }
            }

            // Without auto-mapping nothing is revealed over time, so the texture built in
            // CreateMapTexture stays valid.
            if (!useAutoMapping)
            {
                return;
            }
            // around=1 gives a 3×3 block centred on the hero's cell, in displayRange-relative
            // coordinates.
            int around = 1;
            int w = displayRange.Width;
            int h = displayRange.Height;
            int x = observerPosition.X - displayRange.X - around;
            int y = observerPosition.Z - displayRange.Y - around;
            int rw = around * 2 + 1;
            int rh = around * 2 + 1;
            // 作業エリアをクランプする
            if (!ClampRectangle(w, h, ref x, ref y, ref rw, ref rh))
            {
                return;
            }
            // テクスチャフォーマットデータを生成する
            if (UpdateColorBuffer(x, y, rw, rh))
            {
                // フォーマットデータからテクスチャを生成する
                SharpBrimeTix.TEXTUREFFORMAT format = SharpBrimeTix.TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32;
                // Converts the block's top row to the reversed buffer row order. For example,
                // h=20, y=5 and rh=3 give remapY=12, so buffer rows 12–14 hold display rows 7–5.
                int remapY = h - 1 - y - (rh - 1);
                // Uploads only the changed block, with the buffer width w as the row length.
                mapTexture.getTexture()?.storeSubPixel2D(x, remapY, rw, rh, mapColorBuffer, format, x, remapY, w, 0);
            }
        }

        private ValueTuple<Texture, Common.Resource.Icon.Ref> GetEventImage(int eventImageID)
        {
            // -1, a missing list, an index past the end, a null entry or an empty guid all yield
            // (null, null), and the event is skipped.
            if (eventImageID == -1)
            {
                return new ValueTuple<Texture, Ref>(null, null);
            }
            if (eventIcons == null)
            {
                return new ValueTuple<Texture, Ref>(null, null);
            }
            if (eventImageID >= eventIcons.Count)
            {
                return new ValueTuple<Texture, Ref>(null, null);
            }
            if (eventIcons[eventImageID] == null)
            {
                return new ValueTuple<Texture, Ref>(null, null);
            }
            Guid id = eventIcons[eventImageID].guId;
            if (id == Guid.Empty)
            {
                return new ValueTuple<Texture, Ref>(null, null);
            }
            // Each texture is loaded once per guid; later calls reuse the cached entry.
            if (!eventImages.ContainsKey(id))
            {
                Texture tex = catalog.getItemFromGuid(id) as Texture;
                if (tex != null)
                {
                    Graphics.LoadImage(tex);
                }
                eventImages.Add(id, tex);
            }
            // The Ref is returned with the texture because its x and y select the chip to draw.
            return new ValueTuple<Texture, Ref>(eventImages[id], eventIcons[eventImageID]);
        }

        public override void SetPositionForPreview(Vector2 position)
        {
        }

        public void SetClip(bool clip)
        {
            isClipping = clip;
        }

        protected override void ResetLayoutProperties()
        {
        }

        #region キャッシュ
        /// <summary>
        /// Static, so all minimap instances share one terrain cache; sCachedMapGuid is the map that
        /// cache was filled for.
        /// </summary>
        private static Guid sCachedMapGuid = Guid.Empty;
        private static Dictionary<int, MapChip> sTerrainCache = new Dictionary<int, MapChip>();

        /// <summary>
        /// Empties the cache and forgets its map. The next map seen in UpdateCallback then counts
        /// as new and is cached from scratch.
        /// </summary>
        internal static void ClearCache()
        {
            sCachedMapGuid = Guid.Empty;
            sTerrainCache.Clear();
        }
        #endregion
    }
}
