using System;
using System.Linq;

namespace IxnoTo.EltaNix.Common.Extensions
{
    /// <summary>
    /// Extensions on the DateTime struct.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Compares the DateTime to a maximum value, returning whichever is lower.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="maximum">The maximum.</param>
        /// <returns>DateTime.</returns>
        public static DateTime TakeLower(this DateTime dt, DateTime maximum)
        {
            // DateTime comparison uses only the tick count and ignores Kind. A Local value and a
            // Utc value are therefore compared as if they were in the same zone. Equal inputs
            // return that same value.
            return new[] { dt, maximum}.Min();
        }

        /// <summary>
        /// Compares the DateTime to a minimum value, returning whichever is higher.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="minimum">The minimum.</param>
        /// <returns>DateTime.</returns>
        public static DateTime TakeGreater(this DateTime dt, DateTime minimum)
        {
            return new[] { dt, minimum }.Max();
        }

        public static TimeSpan GetTimeSpan(this DateTime dt)
        {
            // Keeps only the time of day, with days fixed at 0. For example, 14:30:05.250 on any
            // date becomes the TimeSpan 14:30:05.250. Ticks finer than one microsecond are
            // dropped.
            return new TimeSpan(0, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, dt.Microsecond);
        }
    }
}
