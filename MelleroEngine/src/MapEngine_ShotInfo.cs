/*
 * Tracks one action button's shot burst. init loads the shot event with its interval, count and
 * rapid-fire flag. update queues a burst on a press, or while the button is held with rapid fire,
 * then fires one event from the hero every interval until the burst is spent. removeLastQueue
 * cancels a burst queued in the previous update.
 */
using System;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using Mellero.Common.GameData;
using static Mellero.Common.Rom.Script.Command;
using static Mellero.Common.Rom.Script.Order;

namespace Mellero.Engine
{
    public partial class MapEngine
    {
        public class ShotInfo
        {
            /// <summary>
            /// Shots still to fire in the current burst; presses are ignored while it is above 0.
            /// </summary>
            private int castNum;
            private int shotNum;
            /// <summary>
            /// Value of castNum before the last queue, restored by removeLastQueue.
            /// </summary>
            private int prevCastNum;
            private bool castInPrevFrame;
            private float restInterval;
            private Event shotEvent;
            private Catalog catalog;
            public void update(MapCharacter hero, Input.KeyStates key, string parentName)
            {
                // Without a loaded shot event or a hero, nothing happens, not even the interval
                // countdown.
                if (shotEvent == null || hero == null) { return; }

                restInterval -= GameMain.getElapsedTime();
                castInPrevFrame = false;

                if (castNum == 0)
                {
                    if ((!shotContinuously && Input.KeyTest(Input.StateType.TRIGGER, key, Input.GameState.WALK)) ||
                        (shotContinuously && Input.KeyTest(Input.StateType.DIRECT, key, Input.GameState.WALK)))
                    {
                        prevCastNum = castNum;
                        castNum = shotNum;
                        castInPrevFrame = true;
                    }
                    // While idle, a negative interval is clamped to 0, so the first shot of a new
                    // burst fires on the next update.
                    if (restInterval < 0)
                    {
                        restInterval = 0;
                    }
                }
                else
                {
                    if (restInterval < 0)
                    {
                        // Fires one shot from the hero under the given parent name, then restarts
                        // the interval.
                        hero.CreateEvent(shotEvent.guId, MoveType.ONCE, MoveType.STOP, false, 0f, parentName, null);
                        restInterval = shotInterval;
                        castNum--;
                    }
                }
            }

            internal void init(System.Guid guid, Catalog catalog)
            {
                this.catalog = catalog;
                var e = catalog.getItemFromGuid(guid) as Mellero.Common.Rom.Event;
                if (e == null) { return; }
                shotEvent = e;
                shotInterval = e.BulletShotInterval;
                // Each press fires at least one shot, even if the event sets 0.
                shotNum = Math.Max(1, e.BulletShotNum);
                shotContinuously = e.BulletRapidFire;
            }

            /// <summary>
            /// Only undoes a burst queued in the update just before. Once another update has run,
            /// castInPrevFrame is false and this does nothing.
            /// </summary>
            internal void removeLastQueue(MapCharacter hero, Input.KeyStates key)
            {
                if (this.castInPrevFrame)
                {
                    castInPrevFrame = false;
                    this.castNum = this.prevCastNum;
                }
            }

            float shotInterval;
            bool shotContinuously;
        }
    }
}
