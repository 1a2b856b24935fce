using System;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Common.Utilities
{
    /// <summary>
    /// Class to encapsulate a range of date/time values
    /// </summary>
    sealed class DateRange
    {
        /// <summary>
        /// The constructors build ranges whose end is the first instant after the range.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DateRange()
        {
        }

        /// <summary>
        /// Date range by value
        /// </summary>
        /// <param name="year"></param>
        public DateRange(int year)
        {
            // Ends at midnight on January 1 of the following year.
            StartDate = new DateTime(year, 1, 1);
            EndDate = StartDate.AddYears(1);
        }

        /// <summary>
        /// Date range by value
        /// </summary>
        /// <param name="year"></param>
        /// <param name="quarter"></param>
        public DateRange(int year, int quarter)
        {
            // Any quarter other than 2, 3 or 4, including 0 or 5, starts in January.
            var month = 1;

            switch (quarter)
            {
                case 2:
                    month = 4;
                    break;

                case 3:
                    month = 7;
                    break;

                case 4:
                    month = 10;
                    break;
            }

            StartDate = new DateTime(year, month, 1);
            // Quarter 3 gives July 1 up to, but not including, October 1.
            EndDate = StartDate.AddMonths(3);
        }

        /// <summary>
        /// Date range by value
        /// </summary>
        /// <param name="year"></param>
        /// <param name="quarter"></param>
        /// <param name="month"></param>
        public DateRange(int year, int quarter, int month)
        {
            // A positive month takes precedence over quarter. A month above 12 makes the DateTime
            // constructor throw.
            if (month > 0)
            {
                StartDate = new DateTime(year, month, 1);
                EndDate = StartDate.AddMonths(1);
            }
            else
            {
                month = 1;

                switch (quarter)
                {
                    case 2:
                        month = 4;
                        break;

                    case 3:
                        month = 7;
                        break;

                    case 4:
                        month = 10;
                        break;
                }

                StartDate = new DateTime(year, month, 1);
                EndDate = StartDate.AddMonths(3);
            }
        }

        /// <summary>
        /// Date range by object
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public DateRange(DateTime startDate, DateTime? endDate)
        {
            StartDate = startDate;

            // A null end means open-ended, stored as DateTime.MaxValue. An end before the start is
            // clamped to the start, giving a zero-length range.
            if (endDate.HasValue)
            {
                if (endDate.Value < startDate)
                    EndDate = startDate;
                else
                    EndDate = endDate.Value;
            }
            else
                EndDate = DateTime.MaxValue;
        }

        #endregion

        /// <summary>
        /// Returns the total duration of the range
        /// </summary>
        public TimeSpan Duration => EndDate - StartDate;

        /// <summary>
        /// Returns the hours within the range (never negative)
        /// </summary>
        public decimal Hours => Convert.ToDecimal(Math.Max(Duration.TotalHours, 0));

        #region Comparisons

        /// <summary>
        /// Determines if the start and end are equal
        /// </summary>
        /// <returns></returns>
        public bool AreEqual()
        {
            return StartDate.Equals(EndDate);
        }

        /// <summary>
        /// Determines if the range has an open end
        /// </summary>
        public bool IsOpenEnded()
        {
            // DateTime.MaxValue is the open-end marker set by the constructor for a null end.
            return EndDate.Equals(DateTime.MaxValue);
        }

        /// <summary>
        /// Determines if the start lies before the end (or on it, when allowed)
        /// </summary>
        /// <param name="allowEqual"></param>
        /// <returns></returns>
        public bool IsValid(bool allowEqual)
        {
            return allowEqual ? StartDate <= EndDate : StartDate < EndDate;
        }

        /// <summary>
        /// Determines if the specified range overlaps another
        /// </summary>
        /// <param name="range"></param>
        public bool Overlaps(DateRange range)
        {
            // Ends are exclusive, so a range ending at 10:00 does not overlap one starting at
            // 10:00.
            return !(range.EndDate <= StartDate || range.StartDate >= EndDate);
        }

        #endregion
    }
}
