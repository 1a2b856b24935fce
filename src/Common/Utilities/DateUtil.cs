using System;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Common.Utilities
{
    class DateUtil
    {
        public static DateTime GetWorkWeekStartDate(DateTime dt, DayOfWeek startOfWeek, int time)
        {
            // Days back to the most recent startOfWeek, counting today. The 7 + keeps the value
            // non-negative because C# % keeps the sign: Wednesday with a Friday start gives (7 +
            // (3 - 5)) % 7 = 5.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            var today = dt.AddDays(-1 * diff).Date;
            // time is in milliseconds after midnight: 28,800,000 gives 8:00 AM. On the start day
            // diff is 0, so the result is today at that time even when that is later than dt.
            return today.AddMilliseconds(time);
        }

        public static DateRange DateIntersection(DateTime startDate1, DateTime? endDate1, DateTime startDate2, DateTime? endDate2, DateTime startDate3, DateTime? endDate3)
        {
            // Intersects the first two ranges, then intersects that result with the third.
            var val = DateIntersection(startDate1, endDate1, startDate2, endDate2);
            if (val == null)
                return null;
            return DateIntersection(val.StartDate, val.EndDate, startDate3, endDate3);
        }

		public static DateRange DateIntersection(DateTime startDate1, DateTime? endDate1, DateTime startDate2, DateTime? endDate2, DateTime startDate3, DateTime? endDate3, DateTime startDate4, DateTime? endDate4)
        {
            var val = DateIntersection(startDate1, endDate1, startDate2, endDate2);
            if (val == null)
                return null;
            return DateIntersection(val.StartDate, val.EndDate, startDate3, endDate3, startDate4, endDate4);
		}

		/// <summary>
		/// Returns no null here. Disjoint inputs produce a zero-length range at the later start
		/// because DateRange clamps the earlier end. For example, 1:00–2:00 and 3:00–5:00 give
		/// 3:00–3:00.
		/// </summary>
		public static DateRange DateIntersection(DateTime startDate1, DateTime? endDate1, DateTime startDate2, DateTime? endDate2)
        {
            // Local variables
            var cmpStart = DateTime.MinValue;
            // A null end on both inputs leaves this at DateTime.MaxValue, giving an open-ended
            // result.
            var cmpEnd = DateTime.MinValue;

            //For the 2 times given, this logic determines the "common period" between those start and end times

            // Determine common start date
            if (startDate1 < startDate2)
            {
                // If end date1 is before the start date2, then there is no intersection so return a non date range
                if (endDate1.HasValue && endDate1.Value < startDate2)
                    return new DateRange(startDate2, endDate1.Value);

                // Start date2 is the larger so use that
                cmpStart = startDate2;
            }
            else
            {
                // If end date2 is before the start date1, then there is no intersection so return a non date range
                if (endDate2.HasValue && endDate2.Value < startDate1)
                    return new DateRange(startDate1, endDate2.Value);

                // Start date1 is the larger so use that
                cmpStart = startDate1;
            }

            // Determine common end date
            if (endDate1.HasValue)
            {
                if (endDate2.HasValue)
                {
                    // If date1 is smaller, the the use it, otherwise use date2
                    if (endDate1.Value < endDate2.Value)
                        cmpEnd = endDate1.Value;
                    else
                        cmpEnd = endDate2.Value;
                }
                // Date1 has value while date2 doesn't
                else
                    cmpEnd = endDate1.Value;
            }
            else if (endDate2.HasValue)
                cmpEnd = endDate2.Value;
            else
                cmpEnd = DateTime.MaxValue;

            // If an input's own end precedes its start, the constructor clamps cmpEnd to cmpStart
            // here as well.
            return new DateRange(cmpStart, cmpEnd);
        }
    }
}
