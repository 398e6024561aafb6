/*
 * Paints a scaled overview of a map onto a Graphics target. Each cell becomes one filled
 * rectangle, coloured by its terrain chip and made lighter or darker by its height. The short
 * overload calls the full one with the whole map as the grid. The full one works out a cell size
 * from the target area and the grid count, and can letterbox so that cells stay square. Chip
 * colours are cached on each MapChip, and a temporary ChipSetInfo is built only when a colour is
 * missing and none was passed in.
 */
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class MapUtil
    {
        /// <summary>
        /// マップのサムネイルを描画する
        /// </summary>
        /// <param name="chips">マップ描画のキャッシュ情報</param>
        /// <param name="areaWidth">描画先の矩形領域の横幅</param>
        /// <param name="areaHeight">描画先の矩形領域の縦幅</param>
        /// <param name="g">描画したいグラフィック</param>
        /// <param name="currentRom">描画するマップ</param>
        /// <param name="startX">マップからサムネイル化する左上座標</param>
        /// <param name="startY">マップからサムネイル化する左上座標</param>
        /// <param name="width">マップからサムネイル化する横幅</param>
        /// <param name="height">マップからサムネイル化する縦幅</param>
        public static void drawMapThumbnail(ChipSetInfo chips, int areaWidth, int areaHeight, System.Drawing.Graphics g, Map currentRom, int startX, int startY, int width, int height, bool keepAR = true)
        {
            // Passes a zero lookup offset and the map's full size as the grid count, so the cell
            // size fits the whole map even when only a sub-rectangle is painted.
            drawMapThumbnail(chips, areaWidth, areaHeight, g, currentRom, startX, startY, width, height, 0, 0, currentRom.Width, currentRom.Height, keepAR);
        }
        /// <summary>
        /// マップのサムネイルを描画する
        /// </summary>
        /// <param name="chips">マップ描画のキャッシュ情報</param>
        /// <param name="areaWidth">描画先の矩形領域の横幅</param>
        /// <param name="areaHeight">描画先の矩形領域の縦幅</param>
        /// <param name="g">描画したいグラフィック</param>
        /// <param name="currentRom">描画するマップ</param>
        /// <param name="startX">マップからサムネイル化する左上座標</param>
        /// <param name="startY">マップからサムネイル化する左上座標</param>
        /// <param name="width">マップからサムネイル化する横幅</param>
        /// <param name="height">マップからサムネイル化する縦幅</param>
        /// <param name="mapX">マップの描画されるサムネイル位置</param>
        /// <param name="mapY">マップの描画されるサムネイル位置</param>
        /// <param name="mapWidth">マップのマス目数</param>
        /// <param name="mapHeight">マップのマス目数</param>
        public static void drawMapThumbnail(ChipSetInfo chips, int areaWidth, int areaHeight, System.Drawing.Graphics g, Map currentRom, int startX, int startY, int width, int height, int mapX, int mapY, int mapWidth, int mapHeight, bool keepAR)
        {
            SharpBrimeTix.Texture textureA = null;
            SharpBrimeTix.Texture textureB = null;
            SharpBrimeTix.Texture textureC = null;
            bool needDispose = false;

            float areaW = areaWidth;
            float areaH = areaHeight;
            float mapW = mapWidth;
            float mapH = mapHeight;

            // Cell size per axis: a 200x100 area over a 20x20 grid gives cellW 10 and cellH 5.
            float cellW = areaW / mapW;
            float cellH = areaH / mapH;
            float objOffsetX = 0.0f;
            float objOffsetY = 0.0f;
            if (keepAR)
            {
                // Tests whether the smaller cell size fits on both axes. In the example above,
                // keepARWidth is 20*5 = 100, which fits in 200, so cells become 5x5 and objOffsetX
                // = 50 centres the image. If neither test passes, the cells stay stretched.
                int keepARWidth = (int)(mapW * cellH);
                int keepARHeight = (int)(mapH * cellW);
                if (keepARWidth <= areaW)
                {
                    objOffsetX = (areaW - keepARWidth) / 2;
                    cellW = cellH;
                }
                else if (keepARHeight <= areaH)
                {
                    objOffsetY = (areaH - keepARHeight) / 2;
                    cellH = cellW;

                }
                // Black fills the margins left by centring. Without keepAR, nothing is cleared
                // first.
                g.FillRectangle(System.Drawing.Brushes.Black, 0, 0, areaW, areaH);
            }

            // Maps each chip key of the map to its MapChip through the catalog. Keys that resolve
            // to null are skipped below, so those cells are left unpainted.
            var terrainBank = currentRom.getChipList().ToDictionary(x => x.Key, x => Catalog.sInstance.getItemFromGuid<MapChip>(x.Value));
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
            {
                for (int i = startX; i < (startX + width); i++)
                {
                    for (int j = startY; j < (startY + height); j++)
                    {
                        // mapX and mapY shift only which terrain cell is read, not where it is
                        // drawn.
                        int val = currentRom.getTerrainAttrib(i + mapX, j + mapY, Map.AttribDir.UP);
                        if (terrainBank.ContainsKey(val) && terrainBank[val] != null)
                        {
                            MapChip terrainData = terrainBank[val];

                            // The colour is stored on the shared MapChip, so it is worked out at
                            // most once per chip and reused by later calls.
                            if (terrainData.cachedColor == null)
                            {
                                // A chip set is built only the first time a colour is missing and
                                // the caller passed none. needDispose records that it belongs to
                                // this call.
                                if (chips == null)
                                {
                                    chips = new ChipSetInfo();
                                    chips.build(currentRom, out textureA, out textureB, out textureC, false);
                                    needDispose = true;
                                }
                                terrainData.cachedColor = chips.getTerrainReplesentativeColor(terrainBank[val].guId);
                            }
                            var c = terrainData.cachedColor.Value;
                            // Height 4 leaves the colour unchanged, and each level above or below
                            // adds or subtracts 3 (height 10 adds 18). Each channel is then
                            // clamped to 0..255.
                            int lumnance = (currentRom.getTerrainHeight(i + mapX, j + mapY) - 4) * 3;
                            int cr = System.Math.Max(c.R + lumnance, 0);
                            int cg = System.Math.Max(c.G + lumnance, 0);
                            int cb = System.Math.Max(c.B + lumnance, 0);
                            if (cr > 255) cr = 255;
                            if (cg > 255) cg = 255;
                            if (cb > 255) cb = 255;
                            brush.Color = System.Drawing.Color.FromArgb(cr, cg, cb);
                            g.FillRectangle(brush, objOffsetX + (i * cellW), objOffsetY + (j * cellH), cellW, cellH);
                        }
                    }
                }
            }
            // Releases only what was built above; a chip set passed in by the caller is left as it
            // was.
            if (needDispose)
            {
                chips.Reset();
                textureA.Release();
                textureB.Release();
                textureC.Release();
            }
        }
    }
}
