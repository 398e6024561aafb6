/*
 * Wraps System.Diagnostics.Stopwatch behind an Enable switch and converts its raw ticks into
 * seconds, milliseconds or nanoseconds using Stopwatch.Frequency. While disabled, Start does
 * nothing, and Stop, Reset and ReStart return 0 without touching the watch.
 */
using System.Diagnostics;

namespace Mellero.Engine
{
    public class StopWatch
    {
        /// <summary>
        /// Turning this off while the watch runs leaves it running, but later calls no longer reach
        /// it.
        /// </summary>
        public bool Enable
        {
            get;
            set;
        }

        public long Frequency
        {
            get
            {
                return Stopwatch.Frequency;
            }

            private set
            {

            }
        }

        public double ElapsedSecond
        {
            get
            {
                return (double)ElapsedTick / Stopwatch.Frequency;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Unlike the other Elapsed properties, this comes from Stopwatch's own whole-millisecond
        /// count, not from ticks.
        /// </summary>
        public long ElapsedMilliSecond
        {
            get
            {
                return stopWatch.ElapsedMilliseconds;
            }
            private set
            {

            }
        }

        public double ElapsedNanoSecond
        {
            get
            {
                return ElapsedTick * 1000.0 * 1000.0 * 1000.0 / Stopwatch.Frequency;
            }
            private set
            {

            }
        }

        public long ElapsedTick
        {
            get
            {
                return stopWatch.ElapsedTicks;
            }
            private set
            {

            }
        }

        private Stopwatch stopWatch = new Stopwatch();

        public StopWatch()
        {
            Enable = true;
        }

        public StopWatch( bool enable )
        {
            Enable = enable;
        }
        
        public void Start()
        {
            if( Enable == false ) return;
            stopWatch.Start();
        }
        
        /// <summary>
        /// Returns the ticks accumulated since the last Reset or ReStart, not only those since the
        /// matching Start.
        /// </summary>
        public long Stop()
        {
            if( Enable == false ) return 0;
            stopWatch.Stop();
            return ElapsedTick;
        }
        
        public double Reset()
        {
            if( Enable == false ) return 0;
            double time = ElapsedTick;
            stopWatch.Reset();
            return time;
        }
        
        /// <summary>
        /// The elapsed ticks are read before Restart zeroes them, and Restart starts timing again
        /// at once.
        /// </summary>
        public double ReStart()
        {
            if( Enable == false ) return 0;
            double time = ElapsedTick;
            stopWatch.Restart();
            return time;
        }
        
        public double Tick2Second( double tick )
        {
            return tick / Stopwatch.Frequency;
        }
        
        /// <summary>
        /// At a frequency of 10,000,000 ticks per second, 166,667 ticks convert to 16.6667 ms.
        /// </summary>
        public double Tick2MilliSecond( double tick )
        {
            return tick * 1000.0 / Stopwatch.Frequency;
        }

        public double Tick2NanoSecond( double tick )
        {
            return tick * 1000.0 * 1000.0 * 1000.0 / Stopwatch.Frequency;
        }
    }
}
