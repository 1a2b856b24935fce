/*
 * Holds a worker's allowed hours for a client (daily and weekly, each with hours used) and
 * authorization balances (weekly and monthly, set by the caller), and answers questions about
 * them: whether a limit is exceeded, how many hours remain, which period limits most, and a
 * display summary. A period counts only when its available value is above zero, so a null or zero
 * limit is treated as absent. GetLowestHoursInformation walks the configured periods and keeps the
 * one GetLowestHoursType picks as smallest. AuthorizizationSummary formats that result and also
 * sets AuthorizationSummaryPeriod.
 */
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Common.Utilities
{
    public class AuthorizationCheckStatus
    {
        public decimal? DailyWorkerHoursAvailable { get; set; } //For Regular, total hours available for worker/client 
        public decimal? WeeklyWorkerHoursAvailable { get; set; }  //For Regular, total hours available for worker/client 

        public decimal? DailyAuthHoursAvailable { get; set; } //How many total hours available for worker
        public decimal? WeeklyAuthHoursAvailable { get; set; }
        public decimal? MonthlyAuthHoursAvailable { get; set; }

        /// <summary>
        /// Null available or used counts as 0, so with nothing set the balance is 0; 8 available
        /// and 9.5 used gives -1.5.
        /// </summary>
        public decimal DailyWorkHoursBalance => (DailyWorkerHoursAvailable ?? 0) - (DailyWorkerHoursUsed ?? 0);
        public decimal? DailyWorkerHoursUsed { get; set; }
        public decimal WeeklyWorkHoursBalance => (WeeklyWorkerHoursAvailable ?? 0) - (WeeklyWorkerHoursUsed ?? 0);
        public decimal? WeeklyWorkerHoursUsed { get; set; }

        public decimal? DailyAuthHoursUsed { get; set; }
        public decimal? WeeklyAuthHoursBalance { get; set; }
        public decimal? MonthlyAuthHoursBalance { get; set; }
        public Client? Client { get; set; }
        public ICarePlan? CarePlan { get; set; }

        public bool HasAllowedHours => HasWeeklyAllowedHours || HasDailyAllowedHours;
        public bool HasWeeklyAllowedHours => WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable > 0;
        public bool HasDailyAllowedHours => DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0;
        /// <summary>
        /// The daily limit is over only when its balance is negative, while the weekly limit is
        /// over at zero or below: 40 available with 40 used is over for the week, but 8 with 8 used
        /// is not over for the day. The weekly test runs only when the daily one fails.
        /// </summary>
        public bool IsOverWorkedHours()
        {
			var isOver = false;
			if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0 && DailyWorkHoursBalance < 0)
			{
				isOver = true;
			}
			else if (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable.Value > 0 && WeeklyWorkHoursBalance <= 0)
			{
				isOver = true;
			}

			return isOver;
        }

        /// <summary>
        /// Uses the same tests in the same order as IsOverWorkedHours, so an empty string here
        /// matches false there.
        /// </summary>
        public string IsOverWorkedTimePeriod()
        {
            string period = "";
            if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0 && DailyWorkHoursBalance < 0)
            {
                period = "Daily";
            }
            else if (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable.Value > 0 && WeeklyWorkHoursBalance <= 0)
            {
                period = "Weekly";
            }
            return period;
        }

        /// <summary>
        /// True when the request would use up the rest of a configured period: daily 8 available
        /// with 6 used leaves 2, so a request of 2 is close to the end. A request of zero or less
        /// gives false.
        /// </summary>
        public bool IsRemainingHoursCloseToEnd(decimal requestedHours)
        {
			var isCloseToEnd = false;
			if (requestedHours > 0)
			{
				if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0 && DailyWorkHoursBalance <= requestedHours)
				{
					isCloseToEnd = true;
				}
				else if (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable > 0 && WeeklyWorkHoursBalance <= requestedHours)
				{
					isCloseToEnd = true;
				}
            }
            return isCloseToEnd;
        }

		/// <summary>
		/// Takes the smaller balance of the configured periods and clamps it at 0: daily 8 - 6 = 2
		/// and weekly 40 - 39 = 1 give 1. With neither period configured, the -1 marker is clamped
		/// as well, so the result is 0.
		/// </summary>
		public decimal RemainingWorkHours(decimal requestedHours)
        {
			var hoursBalance = 0M;

			if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0)
            {
				if (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable.Value > 0)
				{
					if (DailyWorkHoursBalance < WeeklyWorkHoursBalance)
						hoursBalance = DailyWorkHoursBalance;
					else
						hoursBalance = WeeklyWorkHoursBalance;
				}
				else
					hoursBalance = DailyWorkHoursBalance;
            }
			else if (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable.Value > 0)
            {
				hoursBalance = WeeklyWorkHoursBalance;
            }
			else
            {
				hoursBalance = -1;
            }

			if (hoursBalance < 0)
				hoursBalance = 0;

			return hoursBalance;
        }

        /// <summary>
        /// Compares the full daily allowance, not the daily balance, with the weekly balance: daily
        /// 8 against 40 - 20 = 20 gives Day, and against 40 - 35 = 5 gives Week. Without a daily
        /// limit the answer is Week. RemainingWorkTimePeriod and RemainingWorkNextTimePeriod apply
        /// the same test.
        /// </summary>
        public string AllowedWorkTimePeriod()
        {
            if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0)
            {
                if (DailyWorkerHoursAvailable.Value < WeeklyWorkHoursBalance)
                {
                    return "Day";
                }
            }
            return "Week";
        }

        public string RemainingWorkTimePeriod()
        {
			if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0)
			{
				if (DailyWorkerHoursAvailable.Value < WeeklyWorkHoursBalance)
				{
					return "Daily";
				}
			}
			return "Weekly";
        }

		public string RemainingWorkNextTimePeriod()
		{
			if (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0)
			{
				if (DailyWorkerHoursAvailable.Value < WeeklyWorkHoursBalance)
				{
					return "tomorrow";
				}
			}
			return "next week";
		}

		/// <summary>
		/// The weekly limit is over only below zero and the monthly limit at zero or below. The
		/// balance of each configured period must be set, because .Value throws on null.
		/// </summary>
		public bool IsOverAuthHours()
		{
			var isOver = false;
			if (WeeklyAuthHoursAvailable != null && WeeklyAuthHoursAvailable.Value > 0 && WeeklyAuthHoursBalance!.Value < 0)
				isOver = true;
			else if (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0 && MonthlyAuthHoursBalance!.Value <= 0)
				isOver = true;

			return isOver;
		}

		/// <summary>
		/// Returns the smaller balance of the configured auth periods without clamping, so a
		/// negative balance comes back as it is. When neither period is configured the result is
		/// -1.
		/// </summary>
		public decimal AuthHoursAvailable()
		{
			var hoursBalance = 0M;

			if (WeeklyAuthHoursAvailable != null && WeeklyAuthHoursAvailable.Value > 0)
			{
				if (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0)
				{
					// A lifted comparison is false when either balance is null, so the monthly
					// branch is taken.
					if (WeeklyAuthHoursBalance < MonthlyAuthHoursBalance)
						hoursBalance = WeeklyAuthHoursBalance!.Value;
					else
						hoursBalance = MonthlyAuthHoursBalance!.Value;
				}
				else
					hoursBalance = WeeklyAuthHoursBalance!.Value;
			}
			else if (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0)
			{
				hoursBalance = MonthlyAuthHoursBalance!.Value;
			}
			else
			{
				hoursBalance = -1;
			}

			return hoursBalance;
		}

		public string OverAuthTimePeriod()
		{
			var period = "";
			if (WeeklyAuthHoursAvailable != null && WeeklyAuthHoursAvailable.Value > 0 && WeeklyAuthHoursBalance!.Value < 0)
				period = "week";
			else if (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0 && MonthlyAuthHoursBalance!.Value <= 0)
				period = "month";

			return period;
		}

		public string OverAuthNextTimePeriod()
		{
			var period = "";
			if (WeeklyAuthHoursAvailable != null && WeeklyAuthHoursAvailable.Value > 0 && WeeklyAuthHoursBalance!.Value < 0)
				period = "next week";
			else if (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0 && MonthlyAuthHoursBalance!.Value <= 0)
				period = "next month";

			return period;
		}
		public class LowestHoursInformation
		{
			public LowestHours LowestHoursType { get; set; }
			public decimal Hours { get; set; }
		}
		public enum LowestHours
        {
			None,
			DayWorked,
			WeekWorked,
			WeekAuth,
			MonthAuth
		}

		/// <summary>
		/// A candidate yields a balance only when its period is configured and null otherwise. With
		/// includeDayWorked true, daily 8 - 2 = 6, weekly 40 - 30 = 10, a weekly auth balance of 12
		/// and no monthly limit, DayWorked wins with 6.
		/// </summary>
		public LowestHoursInformation GetLowestHoursInformation(bool includeDayWorked)
		{
			// Only for comparison, a daily balance above 24 is capped at 24, while result.Hours
			// keeps the real value. A daily balance of 30 against a weekly balance of 26 therefore
			// still selects DayWorked and reports 30.
			const int maxDayWorkedHours = 24;
			var result = new LowestHoursInformation();

			try
			{
				var lowestHoursTypes = new List<LowestHours>();
				if (includeDayWorked)
					lowestHoursTypes.Add(LowestHours.DayWorked);
				lowestHoursTypes.Add(LowestHours.WeekWorked);
				lowestHoursTypes.Add(LowestHours.WeekAuth);
				lowestHoursTypes.Add(LowestHours.MonthAuth);

				var lowestHoursType = LowestHours.None;

				decimal? lowestHours = null, localHours;
				foreach (var lowestHoursTypeItem in lowestHoursTypes)
				{
					switch (lowestHoursTypeItem)
					{
						case LowestHours.DayWorked:
							localHours = (DailyWorkerHoursAvailable != null && DailyWorkerHoursAvailable.Value > 0)
								? DailyWorkHoursBalance
								: null;
							break;
						case LowestHours.WeekWorked:
							localHours = (WeeklyWorkerHoursAvailable != null && WeeklyWorkerHoursAvailable.Value > 0)
								? WeeklyWorkHoursBalance
								: null;
							break;
						case LowestHours.WeekAuth:
							localHours = (WeeklyAuthHoursAvailable != null && WeeklyAuthHoursAvailable.Value > 0)
								? WeeklyAuthHoursBalance
								: null;
							break;
						case LowestHours.MonthAuth:
							localHours = (MonthlyAuthHoursAvailable != null && MonthlyAuthHoursAvailable.Value > 0)
									? MonthlyAuthHoursBalance
									: null;
							break;
						default:
							localHours = null;
							break;
					}

					// lowestHours must hold the current winner's balance before the next pass, so
					// the switch below refreshes it on every pass.
					lowestHoursType = GetLowestHoursType(lowestHoursType, lowestHours, lowestHoursTypeItem, localHours);
					result.LowestHoursType = lowestHoursType;

					switch (lowestHoursType)
					{
						case LowestHours.DayWorked:
							result.Hours = DailyWorkHoursBalance;
							lowestHours = result.Hours;
							if (lowestHours != null && lowestHours.Value > maxDayWorkedHours)
								lowestHours = maxDayWorkedHours;
							break;
						case LowestHours.WeekWorked:
							result.Hours = WeeklyWorkHoursBalance;
							lowestHours = WeeklyWorkHoursBalance;
							break;
						case LowestHours.WeekAuth:
							if (WeeklyAuthHoursBalance != null)
							{
								result.Hours = WeeklyAuthHoursBalance.Value;
								lowestHours = WeeklyAuthHoursBalance.Value;
							}
							else
							{
								result.Hours = 0;
								lowestHours = 0;
							}
							break;
						case LowestHours.MonthAuth:
							if (MonthlyAuthHoursBalance != null)
							{
								result.Hours = MonthlyAuthHoursBalance.Value;
								lowestHours = MonthlyAuthHoursBalance.Value;
							}
							else
							{
								result.Hours = 0;
								lowestHours = 0;
							}
							break;
					}
				}
				// A negative winning balance is reported as 0 hours, while LowestHoursType still
				// names the period.
				if (lowestHours != null && lowestHours.Value < 0)
					result.Hours = 0;
			}
			catch (Exception ex)
			{
				// On any failure the error is logged and the result is reset to None with 0 hours.
				ExceptionHandler.TrackError(ex, "Method", "AuthorizationUtilizationHelper.GetLowestHoursInformation");
				result.Hours = 0;
				result.LowestHoursType = LowestHours.None;
			}

			return result;
		}

		public List<AuthorizationUtilizationSummary> Summaries { get; set; } = new List<AuthorizationUtilizationSummary>();

		/// <summary>
		/// Set only as a side effect of reading AuthorizizationSummary, so read the summary first.
		/// It keeps its old value when no period is found.
		/// </summary>
		public string AuthorizationSummaryPeriod { get; set; }
		/// <summary>
		/// Leaves daily worked hours out of the search. With the pattern ##,##0.00, a weekly auth
		/// balance of 1234.5 gives "1,234.50 authorized hours" and the period "remaining this
		/// week". The result is empty when no period is configured.
		/// </summary>
		public string AuthorizizationSummary
		{
			get
			{
				string summary = null;
				var lowestHours = GetLowestHoursInformation(false);

				try
				{ 
					if (lowestHours.LowestHoursType != LowestHours.None)
					{
						switch (lowestHours.LowestHoursType)
						{
							case LowestHours.DayWorked:
								summary = $"{lowestHours.Hours.ToString("##,##0.00")} allowed hours";
								AuthorizationSummaryPeriod = "remaining today";
								break;
							case LowestHours.WeekWorked:
								summary = $"{lowestHours.Hours.ToString("##,##0.00")} allowed hours";
								AuthorizationSummaryPeriod = "remaining this week";
								break;
							case LowestHours.WeekAuth:
								summary = $"{lowestHours.Hours.ToString("##,##0.00")} authorized hours";
								AuthorizationSummaryPeriod = "remaining this week";
								break;
							case LowestHours.MonthAuth:
								summary = $"{lowestHours.Hours.ToString("##,##0.00")} authorized hours";
								AuthorizationSummaryPeriod = "remaining this month";
								break;
							default:
								break;
						}
					}
					else
					{
						summary = "";
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.TrackError(ex, "Method", "AuthorizationUtilizationHelper.AuthorizationSummary");
					summary = "";
				}
				return summary;
			}
		}

		/// <summary>
		/// Picks the type with the smaller value and treats a null value as absent: (WeekWorked,
		/// 10, WeekAuth, 12) gives WeekWorked. Equal values give type2, and two nulls give None.
		/// </summary>
		public LowestHours GetLowestHoursType(LowestHours type1, decimal? value1, LowestHours type2, decimal? value2)
		{
			if (value1 != null)
			{
				if (value2 != null)
				{
					if (value1.Value < value2.Value)
						return type1;

					return type2;
				}

				return type1;
			}
			if (value2 != null)
				return type2;

			return LowestHours.None;
		}
	}
}
