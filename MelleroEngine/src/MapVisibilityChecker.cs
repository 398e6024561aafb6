/*
 * Works out which map cells around the hero can be seen within a radius and records them as
 * visible in the party data. Sight holds a disc of cell offsets around the hero's cell, rebuilt
 * only when the radius changes, plus a grid that PlotLine marks as Checked cell by cell along a
 * line. RayTest finds disc cells that straight lines to the border miss, then casts a ray toward
 * every border and missed cell, stopping each line at its hit. At the end it saves the Checked
 * cells that lie on the map.
 */
using Mellero.Common;
using static Mellero.Common.Misc;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Engine
{
    public class MapVisibilityChecker
    {
        /// <summary>
        /// Size of the last map seen, used to drop checked cells that fall outside the map.
        /// </summary>
        private int mapSizeX = 0;
        private int mapSizeY = 0;
        private Guid currentGuid = Guid.Empty;

        private class Point
        {
            public int x;
            public int y;
            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Disc of cells in offsets from the hero's cell, with (0,0) as the centre. grid holds one
        /// PlotType per cell of the bounding box, stored row by row.
        /// </summary>
        private class Sight
        {
            public List<Point> circlePoints = new List<Point>();
            public float radius = 0;
            public MaxMin<int> rangeX = new MaxMin<int>();
            public MaxMin<int> rangeY = new MaxMin<int>();
            /// <summary>
            /// Leftmost and rightmost border x for each row y, used to fill in the disc.
            /// </summary>
            private Dictionary<int, MaxMin<int>> lines = new Dictionary<int, MaxMin<int>>();
            public List<PlotType> grid = new List<PlotType>();
            /// <summary>
            /// Copy of grid taken at the end of Create, which PopGrid puts back before each pass.
            /// </summary>
            public List<PlotType> keepGrid = null;

            public int Width
            {
                get { return rangeX.HasValue ? (rangeX.Max - rangeX.Min + 1) : 0; }
            }

            public int Height
            {
                get { return rangeY.HasValue ? (rangeY.Max - rangeY.Min + 1) : 0; }
            }

            public void Clear()
            {
                radius = 0;
                circlePoints.Clear();
                rangeX.Reset();
                rangeY.Reset();
                lines.Clear();
                grid.Clear();
            }

            /// <summary>
            /// Midpoint circle: starts at (0, radius rounded) and steps x upward, moving y one cell
            /// inward whenever the decision value d is not negative, and puts all eight mirror
            /// images. put drops duplicates, so radius 2 gives 12 distinct points with x and y in
            /// -2..2.
            /// </summary>
            private void CreateCircle(float radius)
            {
                if (radius <= 0)
                {
                    circlePoints.Clear();
                    return;
                }

                int cx = 0;
                int cy = (int)Math.Floor(radius + 0.5f);
                float d = 1.25f - radius;

                List<Point> list = new List<Point>();
                void put(float px, float py)
                {
                    int ix = (int)px;
                    int iy = (int)py;
                    if (!list.Any(e => e.x == ix && e.y == iy))
                    {
                        list.Add(new Point(ix, iy));
                    }
                }

                while (cx <= cy)
                {
                    put(cx, cy);
                    put(cy, cx);
                    put(-cx, cy);
                    put(-cy, cx);
                    put(cx, -cy);
                    put(cy, -cx);
                    put(-cx, -cy);
                    put(-cy, -cx);

                    if (d < 0)
                    {
                        d += 2 * cx + 3;
                    }
                    else
                    {
                        d += 2 * (cx - cy) + 5;
                        cy--;
                    }
                    cx++;
                }

                circlePoints = list;
            }

            public enum PlotType
            {
                None = 0,
                Inside = 1,
                Border = 2,
                Checked = 3,
                Center = -1,
            }

            /// <summary>
            /// Writes nothing and returns false when the offset lies outside the bounding box or no
            /// grid exists. Otherwise it writes at index (y - minY) * Width + (x - minX).
            /// </summary>
            public bool Plot(int x, int y, PlotType val)
            {
                if (grid.Count > 0 && x >= rangeX.Min && x <= rangeX.Max && y >= rangeY.Min && y <= rangeY.Max)
                {
                    x -= rangeX.Min;
                    y -= rangeY.Min;
                    grid[y * Width + x] = val;
                    return true;
                }
                return false;
            }

            public void Create(float rad)
            {
                Clear();
                radius = rad;
                CreateCircle(radius);

                foreach (Point p in circlePoints)
                {
                    rangeX.Set(p.x);
                    rangeY.Set(p.y);
                    if (!lines.ContainsKey(p.y))
                    {
                        lines[p.y] = new MaxMin<int>();
                    }
                    lines[p.y].Set(p.x);
                }

                if (rangeX.HasValue && rangeY.HasValue)
                {
                    int w = rangeX.Max - rangeX.Min + 1;
                    int h = rangeY.Max - rangeY.Min + 1;

                    grid = Enumerable.Repeat(PlotType.None, w * h).ToList();
                }

                // Order matters: each row is first filled with Inside between its border ends,
                // then border points are overwritten with Border and the origin with Center.
                for (int y = rangeY.Min; y <= rangeY.Max; y++)
                {
                    if (lines.ContainsKey(y))
                    {
                        MaxMin<int> lineRange = lines[y];
                        for (int x = lineRange.Min; x <= lineRange.Max; x++)
                        {
                            Plot(x, y, PlotType.Inside);
                        }
                    }
                }
                foreach (Point p in circlePoints)
                {
                    Plot(p.x, p.y, PlotType.Border);
                }
                Plot(0, 0, PlotType.Center);

                keepGrid = new List<PlotType>(grid);
            }

            /// <summary>
            /// Offsets outside the box read as None, so callers may scan past the disc.
            /// </summary>
            public PlotType GetPlot(int x, int y)
            {
                if (grid.Count > 0 && x >= rangeX.Min && x <= rangeX.Max && y >= rangeY.Min && y <= rangeY.Max)
                {
                    x -= rangeX.Min;
                    y -= rangeY.Min;
                    return grid[y * Width + x];
                }

                return PlotType.None;
            }

            public void PopGrid()
            {
                if (keepGrid != null)
                {
                    grid = new List<PlotType>(keepGrid);
                }
            }

            public void Dump(string msg)
            {
            }
        }

        private Sight sight = new Sight();

        public MapVisibilityChecker()
        {
        }

        /// <summary>
        /// Clear sets radius to 0, so the next UpdateSight rebuilds the disc for the new map.
        /// </summary>
        private void UpdateCurrentMap(Map map)
        {
            if (currentGuid != map.guId)
            {
                mapSizeX = map.Width;
                mapSizeY = map.Height;
                currentGuid = map.guId;
                sight.Clear();
            }
        }

        private void UpdateSight(float radius)
        {
            // A repeated radius reuses the existing disc and its saved copy of the grid.
            if (sight.radius != radius)
            {
                sight.Create(radius);
            }
        }

        /// <summary>
        /// Marks every cell crossed by the segment from startPos to endPos, using X and Z as the
        /// plane. The segment is mirrored so that both directions are positive, and its axes are
        /// swapped if it is steeper than 45 degrees. x then moves forward by whole cells while fsx
        /// builds up the fractional y, and plotQuad undoes the swap and mirroring before writing.
        /// </summary>
        private void PlotLine(MapScene mapScene, Vector3 startPos, Vector3 endPos)
        {
            float getFrac(float val)
            {
                // C# % keeps the sign of the left operand, so negative remainders are moved into
                // 0..1; -0.25 gives 0.75.
                float r = val % 1.0f;
                if (r < 0.0f)
                {
                    r += 1.0f;
                }
                return r;
            }

            float x1 = startPos.X;
            float y1 = startPos.Z;
            float x2 = endPos.X;
            float y2 = endPos.Z;

            int heroIX = (int)Math.Floor(x1);
            int heroIY = (int)Math.Floor(y1);

            bool isMinusX = false;
            bool isMinusY = false;

            if (x2 < x1)
            {
                isMinusX = true;
                x2 *= -1.0f;
                x1 *= -1.0f;
            }
            if (y2 < y1)
            {
                isMinusY = true;
                y2 *= -1.0f;
                y1 *= -1.0f;
            }
            float dx = (x2 - x1);
            float dy = (y2 - y1);

            bool isSwap = false;

            // Turns an absolute cell index into an offset from the hero's cell, the frame the
            // Sight grid uses.
            void plot(int x, int y)
            {
                sight.Plot(x - heroIX, y - heroIY, Sight.PlotType.Checked);
            }

            void plotQuad(int x, int y)
            {
                if (isSwap)
                {
                    Util.Swap(ref x, ref y);
                }

                // Undoes the mirroring of a floored index: cell 3 spans 3..4, which mirrors to
                // -4..-3 and floors to -4, and -(-4) - 1 gives 3 again.
                if (isMinusX)
                {
                    x *= -1;
                    x--;
                }
                if (isMinusY)
                {
                    y *= -1;
                    y--;
                }
                plot(x, y);
            }

            //
            // dx < dyではない場合、dxとdyを入れ替えて、xとyを入れ替える。
            // こうしないと、以降の斜め線は、描画が進められなくなる。
            //
            if (dy > dx)
            {
                Util.Swap(ref x1, ref y1);
                Util.Swap(ref x2, ref y2);
                Util.Swap(ref dx, ref dy);
                isSwap = true;
            }

            // After the swap the slope is at most 1, so y moves at most one row for each x step.
            float s = dy / dx;

            float depX = x2 - x1;

            int ix1 = (int)Math.Floor(x1);
            int iy1 = (int)Math.Floor(y1);
            int ix2 = (int)Math.Floor(x2);
            int iy2 = (int)Math.Floor(y2);

            float fsx = getFrac(y1);

            bool isCurrent = true;
            float current = 0;
            while (true)
            {
                if (depX <= 0)
                {
                    break;
                }

                //
                // 1. 描画
                //
                plotQuad(ix1, iy1);

                //
                // 2. 先端が0の場合はそのまま
                //
                if (isCurrent)
                {
                    // The first step only reaches the next x cell boundary, and later steps cover
                    // a whole cell. Both are capped by the distance left.
                    current = 1 - getFrac(x1);
                    isCurrent = false;
                }
                else
                {
                    current = 1;
                }
                //
                // 4. 残り値が各軸の距離より小さく納まる場合はその値
                //
                if (current >= depX)
                {
                    current = depX;
                }

                //
                // s*currentが算出する現在のY軸距離
                //   fxs + currentでfxsを起点に距離をのばしていく
                //
                fsx += current * s;
                depX -= current;

                // On entering the next row, the cell above is marked before x moves on, so the
                // marked cells always share an edge.
                if (fsx >= 1)
                {
                    iy1++;
                    fsx--;
                    plotQuad(ix1, iy1);
                }

                if (depX > 0)
                {
                    ix1++;
                }
            }
            //
            // 最後に終点を描く
            //
            plotQuad(ix2, iy2);
        }

        public void RayTest(MapScene mapScene, float radius, float height)
        {
            UpdateCurrentMap(mapScene.map);
            UpdateSight(radius);

            // Border points of the disc, as offsets from the hero's cell.
            List<Point> nearPoints = sight.circlePoints;

            Vector3 heroPos = mapScene.hero.getPosition();
            // Floor places negative positions in the correct cell, and the +0.5 below aims each
            // line at a cell centre.
            int heroX = (int)Math.Floor(heroPos.X);
            int heroZ = (int)Math.Floor(heroPos.Z);
            // 視界を中心を原点にして移動させて処理する
            sight.PopGrid();
            // First pass draws unblocked lines to every border cell. Any disc cell no line reaches
            // stays Inside or Border, and is collected below as an extra target.
            foreach (var p in nearPoints)
            {
                float x = heroX + p.x + 0.5f;
                float y = heroZ + p.y + 0.5f;
                PlotLine(mapScene, heroPos, new Vector3(x, 0, y));
            }

            List<Point> insidePoints = new List<Point>();
            for (int y = sight.rangeY.Min; y <= sight.rangeY.Max; y++)
            {
                for (int x = sight.rangeX.Min; x <= sight.rangeX.Max; x++)
                {
                    Sight.PlotType pt = sight.GetPlot(x, y);
                    if (pt == Sight.PlotType.Inside || pt == Sight.PlotType.Border)
                    {
                        insidePoints.Add(new Point(x, y));
                    }
                }
            }
            // Puts the disc back unmarked, so the ray pass starts with nothing Checked.
            sight.PopGrid();

            // 方向Vector3を使いまわす
            Vector3 direction = new Vector3(0, 0, 0);

            void RaySearch(List<Point> targetPoints)
            {
                foreach (var p in targetPoints)
                {
                    float x = heroX + p.x + 0.5f;
                    float y = heroZ + p.y + 0.5f;

                    direction.X = x - heroPos.X;
                    direction.Y = 0.0f;
                    direction.Z = y - heroPos.Z;

                    // 検査を除外する属性
                    ushort ignoreAttrib = 47;

                    // A hit position ends the line there, so cells behind the obstacle stay
                    // unmarked. With no hit, the line runs to the target cell centre.
                    Vector3? ret = mapScene.hero.rayCast(direction, ignoreAttrib, height);
                    if (ret.HasValue)
                    {
                        PlotLine(mapScene, heroPos, ret.Value);
                    }
                    else
                    {
                        PlotLine(mapScene, heroPos, new Vector3(x, 0, y));
                    }
                }
            }
            // Border cells first, then the cells the first pass missed.
            RaySearch(nearPoints);
            RaySearch(insidePoints);

            // Turns each Checked offset back into map coordinates before saving it.
            for (int y = sight.rangeY.Min; y <= sight.rangeY.Max; y++)
            {
                for (int x = sight.rangeX.Min; x <= sight.rangeX.Max; x++)
                {
                    if (sight.GetPlot(x, y) == Sight.PlotType.Checked)
                    {
                        int ax = heroX + x;
                        int ay = heroZ + y;

                        // 範囲外は記録しない
                        if (ax >= 0 && ax < mapSizeX &&
                            ay >= 0 && ay < mapSizeY)
                        {
                            // マス目の可視状態を記録する
                            mapScene.owner.data.party.SaveMapChipVisibles(mapScene.map, ax, ay);
                        }
                    }
                }
            }
        }
    }
}
