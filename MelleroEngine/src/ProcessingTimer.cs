/*
 * Gives the whole engine one shared set of three ProcessingTimeLoger instances, for total, update
 * and draw time, through static calls that forward to the matching logger. PerformanceDrawer sums
 * update entries by UpdateCategoly names, so names passed to StartUpdateTime and ReStartUpdateTime
 * must be those names. Each logger holds a single current name, so starting a second interval on
 * the same logger before stopping the first one replaces the name.
 */
using System.Collections.Generic;

namespace Mellero.Engine
{
    public static class ProcessingTimer
    {
        public static bool IsTestPlayMode = false;

        private static ProcessingTimeLoger totalTimeLoger = new ProcessingTimeLoger();

        
        public enum UpdateCategoly
        {
            System,
            Event,
            Character,
            Player,
            Battle,
            Menu,
            ETC
        }
        private static ProcessingTimeLoger updateTimeLoger = new ProcessingTimeLoger();

        public enum DrawCategoly
        {
            Base,
            Terrain,
            MapObject,
            Effect,
            Event
        }
        private static ProcessingTimeLoger drawTimeLoger = new ProcessingTimeLoger();


        public static void StartTotalTime( string name )
        {
            totalTimeLoger.Start( name );
        }

        public static void StartUpdateTime( string name )
        {
            updateTimeLoger.Start( name );
        }

        public static void StartDrawTime( string name )
        {
            drawTimeLoger.Start( name );
        }

        public static void StopTotalTime()
        {
            totalTimeLoger.Stop();
        }

        public static void StopUpdateTime()
        {
            updateTimeLoger.Stop();
        }

        public static void StopDrawTime()
        {
            drawTimeLoger.Stop();
        }

        public static void ResetTotalTime()
        {
            totalTimeLoger.Reset();
        }

        public static void ResetUpdateTime()
        {
            updateTimeLoger.Reset();
        }

        public static void ResetDrawTime()
        {
            drawTimeLoger.Reset();
        }

        public static void ReStartTotalTime( string name )
        {
            totalTimeLoger.ReStart( name );
        }

        public static void ReStartUpdateTime( string name )
        {
            updateTimeLoger.ReStart( name );
        }

        public static void ReStartDrawTime( string name )
        {
            drawTimeLoger.ReStart( name );
        }

        public static List<LogProperty> GetTotalTimeAsMilliSecond()
        {
            return totalTimeLoger.GetLogAsMilliSecond();
        }

        public static List<LogProperty> GetUpdateTimeAsMilliSecond()
        {
            return updateTimeLoger.GetLogAsMilliSecond();
        }

        public static List<LogProperty> GetDrawTimeAsMilliSecond()
        {
            return drawTimeLoger.GetLogAsMilliSecond();
        }

        /// <summary>
        /// Returns the logger's own list rather than a copy, so any change made by the caller
        /// alters the log itself.
        /// </summary>
        public static List<LogProperty> GetDrawTimeAsTick()
        {
            return drawTimeLoger.GetLogAsTick();
        }

        /// <summary>
        /// Logs shrink only through these clear calls; without them, entries keep accumulating and
        /// the sums PerformanceDrawer reads keep growing.
        /// </summary>
        public static void ClearAll()
        {
            totalTimeLoger.ClearLog();
            updateTimeLoger.ClearLog();
            drawTimeLoger.ClearLog();
        }

        public static void ClearTotalTime()
        {
            totalTimeLoger.ClearLog();
        }

        public static void ClearUpdateTime()
        {
            updateTimeLoger.ClearLog();
        }

        public static void ClearDrawTime()
        {
            drawTimeLoger.ClearLog();
        }
    }
}
