/*
 * Records named intervals from one StopWatch as LogProperty entries in raw ticks. Each entry
 * carries the name given by the last Start or ReStart. The list is returned either as it is or
 * converted to seconds, milliseconds or nanoseconds.
 */
using System.Collections.Generic;
using Mellero.Common;

namespace Mellero.Engine
{
    public class ProcessingTimeLoger
    {
        private string currentName;
        private StopWatch stopWatch = new StopWatch( true );
        private List<LogProperty> log = new List<LogProperty>();

        public ProcessingTimeLoger()
        {
        }

        public void Start( string name )
        {
            currentName = name;
            stopWatch.Start();
        }

        /// <summary>
        /// The watch is not zeroed, so a later Start and Stop log the running total of both
        /// intervals unless a Reset or ReStart came between them.
        /// </summary>
        public double Stop()
        {
            long time = stopWatch.Stop();
            log.Add( new LogProperty( currentName, time ) );
            return time;
        }

        public double Reset()
        {
            double time = stopWatch.Reset();
            log.Add( new LogProperty( currentName, time ) );
            return time;
        }

        /// <summary>
        /// The finished interval is logged under the previous name before the new one takes over,
        /// so ReStart("b") after ReStart("a") logs the time in between as "a".
        /// </summary>
        public double ReStart( string name )
        {
            double time = stopWatch.ReStart();
            log.Add( new LogProperty( currentName, time ) );
            currentName = name;
            return time;
        }

        /// <summary>
        /// The conversions build new lists of new entries; GetLogAsTick returns the live list
        /// instead, which keeps growing until ClearLog.
        /// </summary>
        public List<LogProperty> GetLogAsSecond()
        {
            List<LogProperty> list = new List<LogProperty>();
            foreach( LogProperty prop in log )
            {
                double time = stopWatch.Tick2Second( prop.Time );
                list.Add( new LogProperty( prop.Name, time ) );
            }
            return list;
        }

        public List<LogProperty> GetLogAsMilliSecond()
        {
            List<LogProperty> list = new List<LogProperty>();
            foreach( LogProperty prop in log )
            {
                double time = stopWatch.Tick2MilliSecond( prop.Time );
                list.Add( new LogProperty( prop.Name, time ) );
            }
            return list;
        }

        public List<LogProperty> GetLogAsNanoSecond()
        {
            List<LogProperty> list = new List<LogProperty>();
            foreach( LogProperty prop in log )
            {
                double time = stopWatch.Tick2NanoSecond( prop.Time );
                list.Add( new LogProperty( prop.Name, time ) );
            }
            return list;
        }

        public List<LogProperty> GetLogAsTick()
        {
            return log;
        }

        public void ClearLog()
        {
            log.Clear();
        }
    }
}
