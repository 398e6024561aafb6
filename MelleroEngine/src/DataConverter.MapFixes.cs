/*
 * Migration passes that update a Catalog of older project data in place. One pass raises placed
 * objects and events so that they sit on top of stacked objects, for ROM versions 9 and below.
 * Others normalize terrain height scales, strip fades around cross-map moves, turn off deferred
 * rendering, renumber duplicate maps, and repair motion names. Most of the rest are gated on the
 * last editor version and rewrite layouts, tags and descriptions. The stacking pass reads the
 * per-map factors that convertMapHeightFactor records in sSgbHeightConvFactor, and uses 4 for any
 * map with no recorded factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Util;

namespace Mellero.Engine

{
    public partial class DataConverter
    {
        /// <summary>
        /// 旧形式のマップで積み上げられたオブジェクトの高さを求め、
        /// 配置オブジェクトとイベントの Y 座標へ反映する。
        /// ROM バージョン 9 以下のデータだけを対象とする。
        /// </summary>
        public static void applySgbObjectStackHeight(Catalog catalog)
        {
            // Only data loaded with ROM version 9 or lower is processed; higher versions leave
            // every map untouched.
            if (Catalog.sLoadRomVersion > 9)
            {
                return;
            }
            // The list is materialized so that the maps can be modified while they are iterated.
            var maps = catalog.getFilteredItemList(typeof(Map), true).Cast<Map>().ToList();
            // resolveMo searches moDict first and sysDict second, so a GUID present in both
            // resolves to the moDict entry.
            Dictionary<Guid, MapObject> moDict = MapObject.sStackHeightSource;
            Dictionary<Guid, MapObject> sysDict = getSgbSystemCollision();
            // With both sources empty, resolveMo would return null for every reference and no map
            // could qualify, so the pass exits early.
            if (moDict.Count == 0 && sysDict.Count == 0)
            {
                return;
            }
            // A single MapData is created lazily for the first qualifying map and reused for every
            // later one, then destroyed after the loop.
            MapData sharedTerrainMapData = null;
            foreach (Map map in maps)
            {
                // 当たり判定を持つ通常オブジェクトが無いマップは処理しない
                bool hasSimulatedObject = map.getMapObjects().Any(mr =>
                {
                    // A map qualifies only if at least one reference resolves to a non-foothold
                    // object that has a collision map; footholds alone never trigger processing.
                    MapObject mo = resolveMo(mr.guId);
                    return mo != null && !mo.isFoothold && mo.collisionMap != null;
                });
                if (!hasSimulatedObject)
                {
                    continue;
                }
                if (sharedTerrainMapData == null)
                {
                    sharedTerrainMapData = new MapData(null);
                }
                // This reloads the shared MapData with the current map, so that every
                // getTerrainHeight call below reads this map's terrain.
                sharedTerrainMapData.setRomWithoutGraphics(map);
                // footHeight holds terrain raised by footholds only, and collisionHeight holds
                // that grid raised further by the non-foothold objects.
                buildSgbStackedHeight(resolveMo, map, sharedTerrainMapData, out int[,] footHeight, out int[,] collisionHeight);
                // Grid values are in terrain units and are divided by this scale to give world Y.
                float heightScaleFactor = map.mapHeightScaleFactor;
                // Each collision object is lifted to the foothold surface under its cell but is
                // never lowered. Example: footHeight 8 with scale 4 gives 2, so Y 1 becomes 2
                // while Y 3 stays 3. footHeight is used so that an object is not lifted by its own
                // stamp, which is only in collisionHeight.
                foreach (Map.MapObjectRef r in map.getMapObjects())
                {
                    MapObject mo = resolveMo(r.guId);
                    if (mo != null && !mo.isFoothold && mo.collisionMap != null)
                    {
                        // Positions are truncated to grid cells; a cell outside the map reads as
                        // 0, which never lifts anything.
                        float gridHeight = getGridHeight(footHeight, (int)r.pos.X, (int)r.pos.Z) / heightScaleFactor;
                        if (gridHeight > r.pos.Y)
                        {
                            r.pos.Y = gridHeight;
                        }
                    }
                }
                // Events are shifted by how far the stacked surface rises above bare terrain, so
                // their existing Y offset is kept.
                foreach (Map.EventRef evRef in map.getEvents())
                {
                    int x = (int)evRef.pos.X;
                    int z = (int)evRef.pos.Z;
                    // Truncated to an integer so that it can be compared with the integer grid.
                    int terrainHeight = (int)sharedTerrainMapData.getTerrainHeight(x, z);
                    int gridHeight = getGridHeight(collisionHeight, x, z);
                    if (gridHeight > terrainHeight)
                    {
                        // Example: terrain 4, collision grid 12 and scale 4 give Y += 2.
                        evRef.pos.Y += (gridHeight - terrainHeight) / heightScaleFactor;
                        // Gravity is turned off for a raised event, so that it is not pulled back
                        // down to the terrain.
                        evRef.UseGravity = false;
                    }
                }
            }
            // The null check covers the case where no map qualified and no MapData was created.
            sharedTerrainMapData?.Destroy();

            // This local function captures moDict and sysDict and is passed to
            // buildSgbStackedHeight as a Func, so both steps resolve references the same way.
            MapObject resolveMo(Guid guid)
            {
                if (moDict.TryGetValue(guid, out MapObject found))
                {
                    return found;
                }
                if (sysDict.TryGetValue(guid, out MapObject sysFound))
                {
                    return sysFound;
                }
                return null;
            }
        }

        /// <summary>
        /// マップの地形高さを基準に、足場オブジェクトの高さを footholdHeight へ、
        /// さらにその上に当たり判定オブジェクトの高さを collisionHeight へ積み上げる。
        /// </summary>
        private static void buildSgbStackedHeight(Func<Guid, MapObject> resolveMo, Map map, MapData mapdata,
                                                  out int[,] footholdHeight, out int[,] collisionHeight)
        {
            // Both grids are indexed [x, z] with x below Width and z below Height.
            int width = map.Width;
            int height = map.Height;
            footholdHeight = new int[width, height];
            collisionHeight = new int[width, height];
            // Recorded by convertMapHeightFactor, or 4 if this map has no recorded factor.
            int convFactor = getSgbHeightConvFactor(map);
            // Start from the terrain heights, truncated to int, so that cells without objects keep
            // the ground level.
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < height; z++)
                {
                    footholdHeight[x, z] = (int)mapdata.getTerrainHeight(x, z);
                }
            }
            // Each foothold is based on the raw terrain at its own position, not on
            // footholdHeight, so footholds do not pile onto each other; where they overlap, the
            // highest value wins.
            foreach (Map.MapObjectRef r in map.getMapObjects())
            {
                MapObject mo = resolveMo(r.guId);
                // 足場オブジェクトは地形高さを基準に積み上げる
                if (mo != null && mo.isFoothold && mo.collisionMap != null)
                {
                    // Out-of-range positions are passed straight to MapData here, unlike the later
                    // reads, which go through getGridHeight.
                    int heightBase = (int)mapdata.getTerrainHeight((int)r.pos.X, (int)r.pos.Z);
                    stampSgbObjectHeight(map, mo, r, heightBase, convFactor, footholdHeight);
                }
            }
            // 足場の高さを当たり判定用グリッドの初期値にする
            Array.Copy(footholdHeight, collisionHeight, footholdHeight.Length);
            // collisionHeight has just been copied from footholdHeight, so cells that these
            // objects do not cover keep the foothold surface.
            foreach (Map.MapObjectRef r in map.getMapObjects())
            {
                MapObject mo = resolveMo(r.guId);
                // 足場以外のオブジェクトは足場の高さを基準に積み上げる
                if (mo != null && !mo.isFoothold && mo.collisionMap != null)
                {
                    // Based on the foothold surface at the object's cell. Because this reads
                    // footholdHeight and not collisionHeight, non-foothold objects sit on
                    // footholds but never on each other.
                    int objectFoothold = getGridHeight(footholdHeight, (int)r.pos.X, (int)r.pos.Z);
                    stampSgbObjectHeight(map, mo, r, objectFoothold, convFactor, collisionHeight);
                }
            }
        }

        /// <summary>
        /// オブジェクト 1 個の当たり判定を配置回転に合わせて回し、配置座標を中心に
        /// baseHeight + 判定高さ × 変換係数 をグリッドへ書き込む（大きい方の値を残す）。
        /// </summary>
        /// <param name="baseHeight">積み上げの基準となる高さ。</param>
        /// <param name="target">書き込み先のグリッド。</param>
        private static void stampSgbObjectHeight(Map map, MapObject mo, Map.MapObjectRef r, int baseHeight, int convFactor, int[,] target)
        {
            // Y rotation in degrees is rounded to quarter turns and masked to 0 to 3. Example: -90
            // gives -1 & 3 = 3, and 450 gives 5 & 3 = 1.
            int angle = ((int)Math.Round(r.rotate.Y / 90f)) & 3;
            MapObject.CollisionInfo[,] cmap = rotateSgbCollisionMap(mo.collisionMap, angle);
            // The footprint is centred on the object's cell using the first dimension only; the
            // loops cover 2*half cells per axis, for example -2..1 for a size of 4.
            int half = cmap.GetLength(0) / 2;
            int posX = (int)r.pos.X;
            int posZ = (int)r.pos.Z;
            int w = map.Width;
            int h = map.Height;
            for (int ix = -half; ix < half; ix++)
            {
                for (int iz = -half; iz < half; iz++)
                {
                    // Map cell that is covered by collision cell (ix + half, iz + half).
                    int gx = ix + posX;
                    int gz = iz + posZ;
                    if (gx < 0 || gx >= w || gz < 0 || gz >= h)
                    {
                        // 書き込み対象がマップ外になる場合はスキップ
                        continue;
                    }
                    MapObject.CollisionInfo info = cmap[ix + half, iz + half];
                    // The collision height is scaled into terrain units. Example: base 8, height 2
                    // and factor 4 give 16.
                    int addHeight = info.height * convFactor;
                    // Cells of height 0 leave the grid alone, and a cell is only ever raised, so
                    // overlapping objects keep the tallest stamp.
                    if (info.height > 0 && target[gx, gz] < baseHeight + addHeight)
                    {
                        target[gx, gz] = baseHeight + addHeight;
                    }
                }
            }
        }

        /// <summary>
        /// 当たり判定マップを 90 度単位で回す。
        /// </summary>
        private static MapObject.CollisionInfo[,] rotateSgbCollisionMap(MapObject.CollisionInfo[,] src, int angle)
        {
            // The output has the same dimensions as the source, and the pivot is derived from the
            // first dimension.
            int n = src.GetLength(0);
            int m = src.GetLength(1);
            var dst = new MapObject.CollisionInfo[n, m];
            // In each case the "- half + half" terms cancel. Case 3 reads src[z, 2*half - x], case
            // 2 reads src[2*half - x, 2*half - z], case 1 reads src[2*half - z, x], and angle 0
            // copies the source unchanged.
            int half = n / 2;
            for (int x = 0; x < n; x++)
            {
                for (int z = 0; z < m; z++)
                {
                    int sx, sz;
                    switch (angle)
                    {
                        case 3:
                            sx = z - half + half;
                            sz = -(x - half) + half;
                            break;
                        // Example: with n = 4 (half 2), dst[1, 1] takes src[3, 3].
                        case 2:
                            sx = -(x - half) + half;
                            sz = -(z - half) + half;
                            break;
                        case 1:
                            sx = -(z - half) + half;
                            sz = x - half + half;
                            break;
                        default:
                            sx = x;
                            sz = z;
                            break;
                    }
                    // Any destination cell whose source index falls outside the array keeps the
                    // default CollisionInfo value.
                    if (sx >= 0 && sx < n && sz >= 0 && sz < m)
                    {
                        dst[x, z] = src[sx, sz];
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// Bounds-safe read: a null grid or an out-of-range cell gives 0. Example: x = -1 returns
        /// 0.
        /// </summary>
        private static int getGridHeight(int[,] grid, int x, int z)
        {
            if (grid == null)
            {
                return 0;
            }
            if (x < 0 || x >= grid.GetLength(0) || z < 0 || z >= grid.GetLength(1))
            {
                return 0;
            }
            return grid[x, z];
        }

        /// <summary>
        /// Per event sheet, a fade-out followed later by a move to a different map is dropped,
        /// together with the next fade-in. Example: [fade out, MLOAD to another map, fade in, X]
        /// becomes [MLOAD, X].
        /// </summary>
        private static void removeScreenFadeFromMapMove(Catalog catalog)
        {
            var maps = catalog.getFilteredItemList(typeof(Map), true).Cast<Map>().ToList();
            foreach (var iter_map in maps)
            {
                foreach (Map.EventRef evRef in iter_map.getEvents())
                {
                    // Each event referenced on the map is looked up by GUID, and every sheet's
                    // script is rewritten.
                    var ev = catalog.getItemFromGuid(evRef.guId, false) as Event;
                    foreach (var sheet in ev.sheetList)
                    {
                        var s = catalog.getItemFromGuid(sheet.script, false) as Script;



                        // Kept commands are copied in order into a new list, which replaces the
                        // script's list at the end.
                        List<Script.Command> newCommands = new List<Script.Command>();
                        var cmdCount = s.commands.Count;
                        // Set when a fade-out has been removed, so that the next fade with a zero
                        // second attribute is also removed. It is reset for each script.
                        bool isFade = false;
                        for (var i = 0; i < cmdCount; i++)
                        {
                            if (s.commands[i].type == Script.Command.FuncType.EF_FADE)
                            {
                                // A non-zero second attribute marks a fade-out, and zero marks a
                                // fade-in.
                                if (s.commands[i].attrList[1].GetInt() != 0)
                                {
                                    // フェードアウトを検知。
                                    // フェードアウトのあとに続けて設定されているマップ移動を探す
                                    int j;
                                    // The forward search stops only at the next MLOAD, so any
                                    // commands in between, including other fades, are skipped over
                                    // in the search and are kept in the output.
                                    for (j = i + 1; j < cmdCount; j++)
                                    {
                                        if (s.commands[j].type == Script.Command.FuncType.MLOAD)
                                        {
                                            break;
                                        }
                                    }

                                    // 見つからなければ何も処理しない
                                    if (j < cmdCount)
                                    {
                                        // 別マップへ移動する場合は、このフェードアウトと次のフェードインを取り除く
                                        Script.SpotAttr sattr = s.commands[j].attrList[0] as Script.SpotAttr;
                                        // A move within the same map, a move with no SpotAttr, or
                                        // no later MLOAD at all leaves the fade-out in place.
                                        if (sattr != null && sattr.mapGuid != iter_map.guId)
                                        {
                                            // 目的マップが自マップと異なる場合のみ 
                                            isFade = true;
                                            // The fade-out is left out of newCommands.
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // A fade-in with no pending removed fade-out is kept.
                                    if (isFade)
                                    {
                                        // 取り除いたフェードアウトと対になるフェードインも取り除く
                                        isFade = false;
                                        continue;
                                    }
                                }
                            }

                            newCommands.Add(s.commands[i]);
                        }
                        // The script object is modified in place, so other sheets that reference
                        // the same script see the change.
                        s.commands = newCommands;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the factor that convertMapHeightFactor recorded for the map, or 4 when none was
        /// recorded.
        /// </summary>
        private static  int getSgbHeightConvFactor(Map map)
        {
            if (!sSgbHeightConvFactor.TryGetValue(map.guId, out int factor))
            {
                return 4;
            }
            return factor;
        }

        /// <summary>
        /// マップごとに高さ変換係数を記録し、地形の高さに係数を掛けたうえで
        /// 高さスケールを 4 に統一する。
        /// </summary>
        private static void convertMapHeightFactor(Catalog catalog)
        {
            // Cleared first so that the table holds only factors from this run.
            sSgbHeightConvFactor.Clear();
            foreach (Map map in catalog.getFilteredItemList(typeof(Map), true))
            {
                // The factor is derived from the map's current scale before that scale is
                // overwritten below.
                int factor = sgbHeightConvFactorFromScale(map.mapHeightScaleFactor);
                sSgbHeightConvFactor[map.guId] = factor;
                for (int x = 0; x < map.Width; x++)
                {
                    for (int y = 0; y < map.Height; y++)
                    {
                        // Every terrain cell is multiplied in place. Example: factor 2 turns
                        // height 3 into 6.
                        int h = map.getTerrainHeight(x, y) * factor;
                        map.setTerrainHeight(x, y, h);
                    }
                }
                // After this, all maps share scale 4, which is the divisor that
                // applySgbObjectStackHeight uses.
                map.mapHeightScaleFactor = 4;
            }
        }

        /// <summary>
        /// Turns off deferred rendering both on every map's render parameters and on every
        /// RenderSettings item.
        /// </summary>
        private static void disableDeferrdRendering(Catalog catalog)
        {
            // マップごとの遅延レンダリングを無効にする
            foreach (Map map in catalog.getFilteredItemList(typeof(Map), true))
            {
                map.renderParams.useDeferred = false;
            }
            // レンダリング設定の遅延レンダリングも無効にする
            foreach (RomItem ri in catalog.getFilteredItemList(typeof(RenderSettings), true))
            {
                ((RenderSettings)ri).useDeferred = false;
            }
        }

        /// <summary>
        /// マップの No. が重複している場合、2 件目以降に最大No.+1 以降を振り直す
        /// </summary>
        private static void resolveMapNumber(Catalog catalog)
        {
            // Groups maps by number and returns the highest existing number.
            Dictionary<int, List<Map>> mapDic = createMapDictionary(out int maxNumber, catalog);
            // checkDuplication is only a pre-scan; renumbering happens only when some number has
            // more than one map.
            if (checkDuplication(mapDic))
            {
                resolveDuplication(mapDic, maxNumber);
            }
            // True when any number is shared by two or more maps.
            bool checkDuplication(Dictionary<int, List<Map>> dic)
            {
                foreach (var pair in dic)
                {
                    if (pair.Value.Count > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            // The first map in each group keeps its number.
            void resolveDuplication(Dictionary<int, List<Map>> dic, int max)
            {
                foreach (var pair in dic)
                {
                    if (pair.Value.Count > 1)
                    {
                        // max is one running counter shared across all groups, so the new numbers
                        // never collide. Example: three maps with No. 3 and a maximum of 5 become
                        // 3, 6 and 7, and the next duplicate group continues from 8.
                        for (int i = 1; i < pair.Value.Count; ++i)
                        {
                            pair.Value[i].MapNumber = ++max;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.0.15.4 未満：モデル内のモーション名を MotionSet.Item の stackName に補完する
        /// ver.1.0.16.5 以下の 1.0.16 系：stackName から oldName を補完する
        /// </summary>
        private static void adjustCompatibleMotionNames(Catalog catalog)
        {
            // The first branch runs for versions lower than 1.0.15.4. The else branch runs only
            // for 1.0.16.x with a branch of 5 or less, and is never reached by data that took the
            // first branch.
            var editorVersion = getLastEditorVersion(catalog);
            if (isLowerEditorVersion(editorVersion, new EditorVersion(1, 0, 15, 4)))
            {
                foreach (MotionSet motionSet in catalog.getFilteredItemList<MotionSet>())
                {
                    // モデルごとに MotionSet.Item をまとめる
                    Dictionary<Model, List<MotionSet.Item>> itemByModel = new Dictionary<Model, List<MotionSet.Item>>();
                    // Items whose motion resource does not resolve to a Model are skipped and get
                    // no stackName.
                    foreach (var item in motionSet.items)
                    {
                        Model model = item.motionResource.getResource(null) as Model;
                        if (model == null)
                        {
                            continue;
                        }
                        if (!itemByModel.ContainsKey(model))
                        {
                            itemByModel.Add(model, new List<MotionSet.Item>());
                        }
                        itemByModel[model].Add(item);
                    }

                    bool is_builtin_ms = motionSet.isSystemResource();

                    // モデルからモーション情報を取り出す
                    foreach (var modelAndItem in itemByModel)
                    {
                        // Motion keys may carry a '|' separated prefix; the last segment is the
                        // base name. Example: "Armature|Walk" gives "Walk".
                        foreach (var motion in modelAndItem.Key.m_mdl.getMotion())
                        {
                            string motionName = motion.Key;
                            string[] buf = motionName.Split('|');
                            string baseName = buf[buf.Length - 1];

                            // baseName が一致する MotionSet.Item に、モデル内のモーション名を補完する
                            foreach (var modItem in modelAndItem.Value)
                            {
                                // Items whose stackName already equals this full motion name are
                                // left as they are.
                                if (modItem.stackName != motionName)
                                {
                                    // For a reserved name, stackName is set from each motion in
                                    // the model whose full name differs from the item name, so the
                                    // value left is the one from the last such motion visited.
                                    if (MotionSet.isReservedMotionName(modItem.name))
                                    {
                                        if (modItem.name != motionName)
                                        {
                                            modItem.stackName = motionName;
                                        }
                                        continue;
                                    }
                                    // Other items match when the base name equals their name or
                                    // current stackName. Example: name "Walk" with motion
                                    // "Armature|Walk" sets stackName to "Armature|Walk".
                                    if (baseName == modItem.name || baseName == modItem.stackName)
                                    {
                                        if (modItem.name != motionName)
                                        {
                                            modItem.stackName = motionName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (editorVersion.Major == 1 && editorVersion.Middle == 0 && editorVersion.Minor == 16 && editorVersion.Branch <= 5)
            {
                // oldName is derived from stackName. Example: with stackName "Armature|Run", name
                // "Run" gives "" and name "Dash" gives "Run". Items with no stackName are skipped.
                foreach (MotionSet motionSetItem in catalog.getFilteredItemList<MotionSet>())
                {
                    foreach (MotionSet.Item item in (motionSetItem as MotionSet).items)
                    {
                        if (!string.IsNullOrEmpty(item.stackName))
                        {
                            string[] buf = item.stackName.Split('|');
                            string baseName = buf[buf.Length - 1];
                            if (item.name == baseName)
                            {
                                // ベースモーションと同じ名前のモーションは自明なベース名として扱う
                                item.oldName = "";
                            }
                            else
                            {
                                // ベースモーションと名前が違う場合は、モデル内のモーション名を保持する。
                                item.oldName = baseName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.0.16.2 未満：レイアウトの会話の顔画像表示位置を画面サイズに合わせて変換
        /// </summary>
        private static void convertLayoutDialogueFacePosition(Catalog catalog)
        {
            // Each layout's face position is rescaled using the screen width and height from the
            // game settings.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 0, 16, 2)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.ConvertDialogueFacePosition(catalog.getGameSettings(true).screenWidth, catalog.getGameSettings(true).screenHeight);
                }
            }
        }

        /// <summary>
        /// ver.1.1.4.2 未満：レイアウトのメンバー入れ替えアクションを無効化
        /// </summary>
        private static void disableLayoutActionChangeMember(Catalog catalog)
        {
            // Disables the CHANGE_MEMBER action in the menu settings of every layout.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 1, 4, 2)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.DisableAction(MenuSettings.MenuItem.ActionType.CHANGE_MEMBER);
                }
            }
        }

        /// <summary>
        /// ver.1.2.1.0 未満：ユニットのアイテム一覧レイアウトのアイテム破棄アクションを、
        ///                   ゲームで使用するアイテムのバリエーション選択レイアウトに合わせて変換
        /// </summary>
        private static void convertItemTrashAction(Catalog catalog)
        {
            // The first in-game item variation layout found among all layouts becomes the
            // reference for the trash action.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 1, 0)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                LayoutProperties.LayoutNode itemVariationLayout = null;
                foreach (var p in layoutProperties.AllLayoutNodes)
                {
                    if (p.Usage == LayoutProperties.LayoutNode.UsageInGame.ItemVariationSelect && p.UseInGame)
                    {
                        itemVariationLayout = p;
                        break;
                    }
                }
                // Without an in-game variation layout, no layout is converted.
                if (itemVariationLayout != null)
                {
                    // Only user layouts used as a unit's item list are converted.
                    foreach (var p in layoutProperties.UserLayoutNodes)
                    {
                        if (p.Usage == LayoutProperties.LayoutNode.UsageInGame.ItemListForUnit)
                        {
                            p.MenuSettings.ConvertItemTrashAction(itemVariationLayout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.1.9 未満：ゲーム終了確認レイアウト以外のゲーム終了アクションを変換
        /// </summary>
        private static void convertExitGameAction(Catalog catalog)
        {
            // The title's game-end confirmation layout keeps its exit action; every other layout
            // is converted.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 1, 9)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    if (layout.Usage != LayoutProperties.LayoutNode.UsageInGame.TitleGameEndConfirm)
                    {
                        layout.MenuSettings.convertExitGameAction();
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.1.10 未満：選択肢レイアウトの SubContainer のサイズを変換
        /// </summary>
        private static void convertChoicesSubContainerSize(Catalog catalog)
        {
            // Only layouts used for choices are converted.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 1, 10)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.Choices)
                    {
                        layout.MenuSettings.convertChoicesSubContainerSize();
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.2.2 未満：選択肢レイアウトの Container のサイズを変換
        /// </summary>
        private static void convertChoicesMenuContainerSize(Catalog catalog)
        {
            // Only layouts used for choices are converted.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 2, 2)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.Choices)
                    {
                        layout.MenuSettings.convertChoicesMenuContainerSize();
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.2.3 未満：文字列入力レイアウトのボタンテクスチャをゲーム設定から反映
        /// </summary>
        private static void convertInputStringTextures(Catalog catalog)
        {
            // The seven button sprite GUIDs are copied from the game settings into each user
            // string input layout, replacing whatever it held.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 2, 3)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                var gameSettings = catalog.getGameSettings(true);
                foreach (var layout in layoutProperties.UserLayoutNodes)
                {
                    if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.StringInput)
                    {
                        layout.InputDecideTextureGuid = gameSettings.GraphicInputEndSprite;
                        layout.InputCancelTextureGuid = gameSettings.GraphicInputCancelSprite;
                        layout.InputDeleteTextureGuid = gameSettings.GraphicInputDeleteSprite;
                        layout.InputType0TextureGuid = gameSettings.GraphicInputType0Sprite;
                        layout.InputType1TextureGuid = gameSettings.GraphicInputType1Sprite;
                        layout.InputType2TextureGuid = gameSettings.GraphicInputType2Sprite;
                        layout.InputType3TextureGuid = gameSettings.GraphicInputType3Sprite;
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.2.4 未満：レイアウトのテキストパネルのエフェクト設定を変換
        /// </summary>
        private static void convertTextPanelEffect(Catalog catalog)
        {
            // Applies the text panel effect conversion to every layout, user and built-in.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 2, 4)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.convertTextPanelEffect();
                }
            }
        }

        /// <summary>
        /// ver.1.2.4.0 未満：アイテム・スキルの図鑑の参照先に自身を設定
        /// </summary>
        private static void convertDictionary(Catalog catalog)
        {
            // Each item and skill is set to reference itself in the picture book, overwriting any
            // existing reference.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 4, 0)))
            {
                foreach (RomItem item in catalog.getFilteredItemList<NItem>())
                {
                    NItem nitemItem = item as NItem;
                    if (nitemItem != null)
                    {
                        nitemItem.pictBookItem = nitemItem.guId;
                    }
                }
                foreach (RomItem item in catalog.getFilteredItemList<NSkill>())
                {
                    NSkill nskillItem = item as NSkill;
                    if (nskillItem != null)
                    {
                        nskillItem.pictBookSkill = nskillItem.guId;
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.2.4.3 未満：レイアウトの操作ロック・イベント停止・キャンセルで閉じる設定を用途に合わせて設定
        /// </summary>
        private static void convertContorlAndEventProperty(Catalog catalog)
        {
            // Unknown-usage layouts keep their control lock, and event suspension is made to match
            // it. Title cover layouts get lock, suspend and cancel-to-hide all on, and every other
            // usage gets all three off.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 2, 4, 3)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (LayoutProperties.LayoutNode layout in layoutProperties.AllLayoutNodes)
                {
                    if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.Unknown)
                    {
                        layout.SuspendEvents = layout.ShouldLockControl;
                    }
                    else if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.TitleCover)
                    {
                        // Title cover: all three settings on.
                        layout.ShouldLockControl = true;
                        layout.SuspendEvents = true;
                        layout.CanHideWithCancel = true;
                    }
                    else
                    {
                        // Every remaining usage: all three settings off.
                        layout.ShouldLockControl = false;
                        layout.SuspendEvents = false;
                        layout.CanHideWithCancel = false;
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.3.1.0 未満：位置指定タグを使ったテキストの表示位置を変換
        /// </summary>
        private static void convertPositionWithPositionTag(Catalog catalog)
        {
            // Applies the position tag conversion to every layout.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 3, 1, 0)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.convertPositionWithPositionTag();
                }
            }
        }

        /// <summary>
        /// ver.1.7.0.2 未満：バトルコマンドレイアウトの非表示設定を変換
        /// </summary>
        private static void convertHideSettingsForBattleCommand(Catalog catalog)
        {
            // Only battle command layouts are converted.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 7, 0, 2)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    if (layout.Usage == LayoutProperties.LayoutNode.UsageInGame.BattleCommand)
                    {
                        layout.MenuSettings.convertHideSettingsForBattleCommand();
                    }
                }
            }
        }

        /// <summary>
        /// ver.1.15.0.0 未満：テキストパネルの折り返し設定を変換
        /// </summary>
        private static void convertTextPanelWordWrap(Catalog catalog)
        {
            // Applies the word wrap conversion to every layout.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(1, 15, 0, 0)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.convertTextPanelWordWrap();
                }
            }
        }

        /// <summary>
        /// ver.1.16.0.0 未満の既存データ：ユーザーレイアウトのクリッピング設定を変換
        /// </summary>
        private static void convertLayoutUseClipping(Catalog catalog)
        {
            // Data flagged as new is skipped even if its version is below the threshold.
            EditorVersion ver = getLastEditorVersion(catalog);
            if (!ver.IsNewData && isLowerEditorVersion(ver, new EditorVersion(1, 16, 0, 0)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.UserLayoutNodes)
                {
                    layout.MenuSettings.convertLayoutUseClipping();
                }
            }
        }

        /// <summary>
        /// ver.2.0.1.0 未満：レイアウトのスクロールバーの初期値を変換
        /// </summary>
        private static void convertLayoutScrollBarInitialValue(Catalog catalog)
        {
            // Applies the scroll bar initial value conversion to every layout.
            if (isLowerEditorVersion(getLastEditorVersion(catalog), new EditorVersion(2, 0, 1, 0)))
            {
                var layoutProperties = catalog.getLayoutProperties();
                foreach (var layout in layoutProperties.AllLayoutNodes)
                {
                    layout.MenuSettings.convertLayoutScrollBarInitialValue();
                }
            }
        }

        /// <summary>
        /// タグ管理データの変換
        /// ・タグ管理データが無い場合、重複しているメニュー項目の GUID を振り直してから
        /// 　全アイテムのタグを収集する
        /// </summary>
        private static void convertManagedTagData(EditorVersion version, Catalog catalog, GameSettings gs)
        {
            // Runs only when the game settings have no tag manager yet; otherwise nothing,
            // including duplicate menu GUIDs, is changed.
            DateTime start = DateTime.Now;
            if (gs.TagManager == null)
            {
                // Tracks the first menu item seen for each GUID; any later item with the same GUID
                // is queued for renaming.
                Dictionary<Guid, MenuSettings.MenuItem> itemGuidDic = new Dictionary<Guid, MenuSettings.MenuItem>();
                List<MenuSettings.MenuItem> sameGuidMenuItemList = new List<MenuSettings.MenuItem>();
                var layoutPropertiesList = catalog.getFilteredItemList(typeof(LayoutProperties), true);
                // Only the first LayoutProperties item is scanned, and none means no GUIDs are
                // checked.
                var layoutProperties = layoutPropertiesList.Count > 0 ? layoutPropertiesList[0] as LayoutProperties : null;
                if (layoutProperties != null)
                {
                    foreach (var layout in layoutProperties.AllLayoutNodes)
                    {
                        // Only list-select and dialog layouts are checked for duplicate menu item
                        // GUIDs.
                        if (layout.NodeType == LayoutProperties.LayoutNode.NodeTypes.ListSelect || layout.NodeType == LayoutProperties.LayoutNode.NodeTypes.Dialog)
                        {
                            foreach (var item in layout.MenuSettings.items)
                            {
                                if (itemGuidDic.ContainsKey(item.guid))
                                {
                                    // 重複している場合は後で変換を行うリストに登録する
                                    sameGuidMenuItemList.Add(item);
                                }
                                else
                                {
                                    itemGuidDic.Add(item.guid, item);
                                }
                            }
                        }
                    }
                }
                // 重複している MenuItem は、新たに重複しない guid を生成する
                foreach (var item in sameGuidMenuItemList)
                {
                    // Renaming happens after the scan so that the dictionary is not affected
                    // mid-loop, and before tag collection so that the collected data sees the new
                    // GUIDs.
                    item.guid = Guid.NewGuid();
                }

                // A new manager collects the tags of every item in the catalog and is then stored
                // on the game settings.
                TagDataManager tagDataManager = new TagDataManager();
                foreach (RomItem item in catalog.getFullList())
                {
                    tagDataManager.CollectItemTags(item);
                }
                gs.TagManager = tagDataManager;
            }
            TimeSpan time = DateTime.Now - start;
        }

        /// <summary>
        /// キャラクター・アイテム・スキルのフレーバーテキストが空の場合、説明文を設定する
        /// </summary>
        private static void convertDescriptionExtension(Catalog catalog)
        {
            // The flavorTexts field is found by reflection whether it is public or not; if a type
            // has no such field, that type is skipped.
            var pi = typeof(Cast).GetField("flavorTexts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi != null)
            {
                foreach (RomItem item in catalog.getFilteredItemList(typeof(Cast), true))
                {
                    // Items whose field is null or is not a FlavorTexts are skipped.
                    FlavorTexts flavorTexts = pi.GetValue(item) as FlavorTexts;
                    // Only empty flavor texts are filled, and entry 0 receives the item's
                    // Description.
                    if (flavorTexts != null && flavorTexts.Count == 0)
                    {
                        flavorTexts[0] =  (item as Cast).Description;
                    }
                }
            }
            // The same fill for items.
            pi = typeof(NItem).GetField("flavorTexts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi != null)
            {
                foreach (RomItem item in catalog.getFilteredItemList(typeof(NItem), true))
                {
                    FlavorTexts flavorTexts = pi.GetValue(item) as FlavorTexts;
                    if (flavorTexts != null && flavorTexts.Count == 0)
                    {
                        flavorTexts[0] = (item as NItem).Description;
                    }
                }
            }
            // The same fill for skills.
            pi = typeof(NSkill).GetField("flavorTexts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi != null)
            {
                foreach (RomItem item in catalog.getFilteredItemList(typeof(NSkill), true))
                {
                    FlavorTexts flavorTexts = pi.GetValue(item) as FlavorTexts;
                    if (flavorTexts != null && flavorTexts.Count == 0)
                    {
                        flavorTexts[0] = (item as NSkill).Description;
                    }
                }
            }
        }
    }
}
