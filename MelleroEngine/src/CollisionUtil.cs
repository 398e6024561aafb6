/*
 * Gives collision helpers: it inverts a collision type's 16-bit value and hands out shared integer
 * ids. Events from the same cast guid get one id when they ignore same-type collisions. Ids
 * persist in static state across all calls.
 */
using System;
using System.Collections.Generic;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class CollisionUtil
    {
        static Dictionary<Guid, int> fellowIdDic = new Dictionary<Guid, int>();
        static int nextFellowId = 0;

        public static ushort getInverted(CollisionType col)
        {
            return getInvertedImpl(col);
        }

        internal static ushort getInvertedImpl(CollisionType col)
        {
            // Flips every bit, so a value of 0x0001 becomes 0xFFFE.
            return (ushort)~(ushort)col;
        }

        /// <summary>
        /// 同種判定用IDの取得
        /// </summary>
        /// <param name="rom">呼び出し元のRomData</param>
        /// <returns>同種とみなすID 同種の衝突を無視しない場合は -1 を返す</returns>
        public static int getFellowId(Mellero.Common.Rom.Event rom)
        {
            // A null rom and a false flag both fall through to -1.
            if (rom?.BulletIgnoreSameTypeCollision == true)
            {
                if (fellowIdDic.ContainsKey(rom.CastGuid))
                {
                    return fellowIdDic[rom.CastGuid];
                }
                // New guids take the next counter value, so the first gets 0 and the second 1.
                fellowIdDic[rom.CastGuid] = nextFellowId++;
                return fellowIdDic[rom.CastGuid];
            }

            return -1;
        }
    }
}
