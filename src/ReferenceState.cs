/*
 * A stopwatch packed into one long built from Stopwatch timestamps. While running, state holds a
 * virtual start timestamp, so elapsed ticks are the current timestamp minus state. While stopped,
 * state holds the negated elapsed ticks. Start and Stop add or subtract the current timestamp to
 * switch between the two forms, so they must alternate, beginning with Start on a stopped value.
 */
using System;
using System.Diagnostics;

internal struct ReferenceState
{
        private long state;
        private static readonly double SecondsPerTick = 1.0 / Stopwatch.Frequency;
        private static readonly double MillisecondsPerTick = 1000.0 / Stopwatch.Frequency;

        internal bool IsRunning
        {
            // A zero state, as in a default value, reads as stopped with no elapsed time.
            get { return this.state > 0; }
        }

        internal long ElapsedMilliseconds
        {
            // Milliseconds are rounded with Math.Round's default to-even midpoint rule. For
            // example, at a frequency of 1,000,000 ticks per second, 2,500 ticks is 2.5 ms and
            // reports 2.
            get { return (long)Math.Round(this.ElapsedTicks * MillisecondsPerTick); }
        }

        internal double ElapsedSeconds
        {
            get { return this.ElapsedTicks * SecondsPerTick; }
        }

        internal long ElapsedTicks
        {
            get
            {
                if (!this.IsRunning)
                    return -this.state;
                return CurrentTimestamp() - this.state;
            }
        }

        internal TimeSpan ToTimeSpan()
        {
            return TimeSpan.FromSeconds(this.ElapsedSeconds);
        }

        /// <summary>
        /// Builds a stopped value that already holds elapsedTicks.
        /// </summary>
        internal ReferenceState(long elapsedTicks)
        {
            this.state = -elapsedTicks;
        }

        internal static long CurrentTimestamp()
        {
            return Stopwatch.GetTimestamp();
        }

        internal static long TimestampFrequency()
        {
            return Stopwatch.Frequency;
        }

        internal static ReferenceState StartNew()
        {
            return new ReferenceState()
            {
                state = ReferenceState.CurrentTimestamp()
            };
        }

        internal void SubtractElapsed(ReferenceState other)
        {
            this.state -= other.ElapsedTicks;
        }

        /// <summary>
        /// On a stopped value with e elapsed ticks, adding the current timestamp now gives now - e:
        /// a start time pushed back so the earlier e ticks keep counting.
        /// </summary>
        internal void Start()
        {
            this.state += CurrentTimestamp();
        }

        /// <summary>
        /// On a running value this turns start into start - now, which is the negated elapsed
        /// ticks.
        /// </summary>
        internal void Stop()
        {
            this.state -= CurrentTimestamp();
        }

        /// <summary>
        /// Discards any accumulated time and starts running from the current timestamp.
        /// </summary>
        internal void Restart()
        {
            this.state = CurrentTimestamp();
        }
}
