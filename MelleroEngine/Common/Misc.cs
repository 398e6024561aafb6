/*
 * Shared helpers for list index checks, experience progress within a level, rectangle clipping and
 * angle wrapping. Experience comes from a level table of cumulative totals, falls back to a
 * growth-rate formula past its end, and stops at the game's maximum level. The Mellero namespace
 * adds extension methods that forward to these helpers.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common.GameData;

namespace Mellero.Common
{
    public static class Misc
    {
        public class ExpInfo
        {
            public int currentLevelExp;
            public int currentLevelMaxExp;
            public int currentLevelRemainingExp;
        }

        /// <summary>
        /// False for a null list as well as for any index outside 0 to Count - 1.
        /// </summary>
        public static bool IsValidIndex<T>(IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }

        // Experience within the level (the hero's own level when none is given); null at the level cap.
        public static ExpInfo GetExpInfo(Hero hero, int? level = null)
        {
            return GetExpInfo(hero.rom.levelGrowthRate, hero.rom.LevelUpExpList, hero.exp, level ?? hero.level);
        }

        public static ExpInfo GetExpInfo(CastJob castJob, int level)
        {
            return GetExpInfo(castJob.rom.levelGrowthRate, castJob.rom.LevelUpExpList, castJob.exp, level);
        }

        /// <summary>
        /// Level L spans from table entry L - 2 to entry L - 1; for example, entries [10, 30, 60],
        /// level 3 and 45 total experience give from 30 and to 60, so 15 gained, a span of 30 and
        /// 15 remaining.
        /// </summary>
        static ExpInfo GetExpInfo(int growthRate, List<int> expList, int totalExp, int level)
        {
            // Levels at or above the catalog's maximum have no next level, so callers get null.
            if (level >= Catalog.sInstance.getGameSettings().MaxLevel)
                return null;
            int from = level < 2 ? 0 : totalExpAt(growthRate, expList, level - 2);
            int to = totalExpAt(growthRate, expList, level - 1);
            return new ExpInfo
            {
                currentLevelExp = totalExp - from,
                currentLevelMaxExp = to - from,
                currentLevelRemainingExp = to - totalExp,
            };
        }

        // Entry i of a level table is the total experience to reach level i + 2.
        internal static int totalExpAt(int growthRate, List<int> expList, int i)
        {
            // A missing or too short table falls back to Party.GetExp for that entry.
            return expList != null && i < expList.Count ? expList[i] : Party.GetExp(growthRate, i);
        }

        public static bool HasArea(Rectangle rect)
        {
            return rect.Width > 0 && rect.Height > 0;
        }

        // The part of rect inside (0, 0, width, height).
        public static Rectangle ClampRectangle(int width, int height, Rectangle rect)
        {
            int x = rect.X, y = rect.Y, w = rect.Width, h = rect.Height;
            ClampRectangle(width, height, ref x, ref y, ref w, ref h);
            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Intersects in place with the area from the origin to width by height; x = 90, w = 20 in
        /// width 100 gives w = 10, and a rect wholly outside gets size 0 and returns false.
        /// </summary>
        public static bool ClampRectangle(int width, int height, ref int x, ref int y, ref int w, ref int h)
        {
            int right = System.Math.Min(x + w, width);
            int bottom = System.Math.Min(y + h, height);
            x = System.Math.Max(x, 0);
            y = System.Math.Max(y, 0);
            w = System.Math.Max(right - x, 0);
            h = System.Math.Max(bottom - y, 0);
            return w > 0 && h > 0;
        }

        public static float ClampAngle360(float angle)
        {
            // The C# remainder keeps the dividend's sign, so -30 stays -30 and becomes 330, while
            // 720 becomes 0.
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }
    }
}

namespace Mellero
{
    public static class MiscExtensions
    {
        public static bool IsValidIndex<T>(this IList<T> list, int index)
        {
            return Common.Misc.IsValidIndex(list, index);
        }

        public static T Clamp<T>(this T value, T min, T max) where T : System.IComparable<T>
        {
            return Common.Util.Clamp(value, min, max);
        }
    }
}
