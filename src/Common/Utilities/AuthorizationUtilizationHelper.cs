/*
 * Works out how many hours a worker may still log against payroll limits and care-plan
 * authorizations. Each method first picks a work-week window. In the AcrossAllProgramTypes
 * threshold mode, one worker-wide payroll work week and one hours total apply to every item.
 * Otherwise CDS items get per-client limits, and all non-CDS items share one limit and total that
 * are fetched once. Limits come from WorkerPayrollWorkWeek records and worked hours from
 * VisitFactory.GetHoursWorked, and both are written in place onto the passed clients or care
 * plans. The detail method then groups hour-based authorization records per care plan by time
 * period and returns one status per care plan.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Services.Database;
using U = IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;

namespace IxnoTo.EltaNix.Common.Utilities
{

    /// <summary>
    /// Groups the payroll-limit and authorization calculations; only
    /// CalculateAutnorizationUtilization needs an instance, and the other methods are static.
    /// </summary>
    public class AuthorizationUtilizationHelper
    {

        /// <summary>
        /// Writes allowed and worked hours onto each client that has exactly one admission. Clients
        /// whose AdmissionList is null, or holds any other count, are left untouched. Nothing is
        /// returned; all results land on the Client objects.
        /// </summary>
        public void CalculateAutnorizationUtilization(IDatabaseConnection database, MobileSupport enterprise, CurrentUser currentUser, Client[] clients)
        {
            // Set once the shared non-CDS limit and weekly total have been fetched, so later
            // non-CDS clients reuse them without more database calls.
            bool CDSAuthCalculated = false;
            // Shared non-CDS weekly limit; stays 0 when no matching work-week record exists, so
            // such clients get an allowed week of zero.
            decimal AllowedHoursWeekNonCDS = 0.0M;
            decimal CurrentHoursWorkedWeek = 0.0M;
            decimal CurrentHoursWorkedDay = 0.0M;
            WorkerPayrollWorkWeek? workerPayrollWorkWeek = null;
            // Milliseconds after midnight at which the work week and the administrative day begin;
            // 0 means midnight.
            int WorkWeekStartTime = 0;
            DayOfWeek WorkWeekStartDay = DayOfWeek.Sunday;

            // Get the users prepayroll work week

            if (enterprise.HourThresholdType == MobileSupport.HourThresholdTypes.AcrossAllProgramTypes)
            {
                // Only the first returned record is used. If the worker has none, nothing is
                // assigned, and the method ends without touching any client.
                WorkerPayrollWorkWeek[] workerPayrollWorkWeeks = WorkerPayrollWorkWeekFactory.GetForWorker(database, currentUser.EnterpriseUID, currentUser.WorkerUID);
                if (workerPayrollWorkWeeks.Length > 0)
                {
                    workerPayrollWorkWeek = workerPayrollWorkWeeks[0];
                    WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                    WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                    DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                    DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                    CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, true);
                    // The administrative day runs from today's start-time offset to the next
                    // midnight. A start time of 21600000 ms gives 06:00 today to 00:00 tomorrow,
                    // so hours before 06:00 today are not counted in the day total.
                    DateTime administrativeDayStart = DateTime.Today.AddMilliseconds(WorkWeekStartTime);
                    DateTime administrativeDayEnd = DateTime.Today.AddDays(+1);
                    CurrentHoursWorkedDay = VisitFactory.GetHoursWorked(database, administrativeDayStart, administrativeDayEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, true);
                    // Every single-admission client receives the same worker-wide limits and
                    // totals, whatever its program type.
                    foreach (Client client in clients)
                    {
                        if (client.AdmissionList?.Count == 1)
                        {
                            client.AllowedHoursDay = workerPayrollWorkWeek.MaximumHoursPerDay;
                            client.AllowedHoursWeek = workerPayrollWorkWeek.MaximumHoursPerWeek;
                            client.CurrentHoursWorkedDay = CurrentHoursWorkedDay;
                            client.CurrentHoursWorkedWeek = CurrentHoursWorkedWeek;
                        }
                    }

                    return;
                }
            }
            else
            {
                // Calculate Usage for each client being served.

                foreach (Client client in clients)
                {
                    if (client.AdmissionList?.Count == 1)
                    {
                        WorkWeekStartTime = 0; // Sunday at 12:00 AM
                        // Only the first admission's IsCDS decides the branch; the count check
                        // above guarantees that index 0 exists.
                        if (client.AdmissionList[0].IsCDS)
                        {
                            // Looks up a limit tied to this worker and this client; the weekly
                            // total below is also queried with this client's UID.
                            workerPayrollWorkWeek = WorkerPayrollWorkWeekFactory.GetForWorkerAndClient(database,
                                currentUser.EnterpriseUID, currentUser.WorkerUID, client.ClientUID);
                            // With no record, AllowedHoursWeek keeps whatever value the client
                            // already had, and the window falls back to Sunday at midnight.
                            if (workerPayrollWorkWeek != null)
                            {
                                client.AllowedHoursWeek = workerPayrollWorkWeek.MaximumHoursPerWeek;
                                int workWeekStartDay = workerPayrollWorkWeek.WorkWeekStartDay;
                                WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                                WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                            }
                            else
                            {
                                WorkWeekStartDay = DayOfWeek.Sunday;
                                WorkWeekStartTime = 0;
                            }
                            DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                            DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                            // CurrentHoursWorkedDay is not set for CDS clients in this method.
                            client.CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, client.ClientUID, true, false);
                        }
                        else
                        {
                            //all non CDS clients
                            if (!CDSAuthCalculated)
                            {
                                // The flag is set before the lookup, so even when no record is
                                // found the fallback values are computed only once and shared by
                                // all later non-CDS clients.
                                CDSAuthCalculated = true;
                                // Passing 0 instead of a client UID fetches the one record used
                                // for every non-CDS client.
                                workerPayrollWorkWeek = WorkerPayrollWorkWeekFactory.GetForWorkerAndClient(database, currentUser.EnterpriseUID, currentUser.WorkerUID, 0);

                                if (workerPayrollWorkWeek != null)
                                {
                                    AllowedHoursWeekNonCDS = workerPayrollWorkWeek.MaximumHoursPerWeek;
                                    int workWeekStartDay = workerPayrollWorkWeek.WorkWeekStartDay;
                                    WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                                    WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                                    WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                                }
                                else
                                {
                                    WorkWeekStartDay = DayOfWeek.Sunday;
                                    WorkWeekStartTime = 0;
                                }
                                DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                                DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                                CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, false);
                            }
                            // Assigned on every non-CDS client, including those after the first,
                            // from the values kept outside the loop.
                            client.CurrentHoursWorkedWeek = CurrentHoursWorkedWeek;
                            client.AllowedHoursWeek = AllowedHoursWeekNonCDS;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Get the Users Work Week Hours
        /// </summary>
        public static decimal GetHoursWorkedForWeek(IDatabaseConnection database, MobileSupport enterprise, CurrentUser currentUser)
        {
            // Stays 0 when the worker has no payroll work week.
            decimal CurrentHoursWorkedWeek = 0.0M;

            // Get the users prepayroll work week

            WorkerPayrollWorkWeek[] workerPayrollWorkWeeks =
                WorkerPayrollWorkWeekFactory.GetForWorker(database, currentUser.EnterpriseUID, currentUser.WorkerUID);
            if (workerPayrollWorkWeeks.Length > 0)
            {
                // Only the first work-week record is used, as in the worker-wide mode of the other
                // methods.
                WorkerPayrollWorkWeek workerPayrollWorkWeek = workerPayrollWorkWeeks[0];

                DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay, workerPayrollWorkWeek.WorkWeekStartTime);

                DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);

                // Uses the same query arguments as the worker-wide week total elsewhere in this
                // class, so the figures agree.
                CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, true);
            }

            return CurrentHoursWorkedWeek;
        }

        /// <summary>
        /// Fills limits and worked hours onto each care plan, then builds one
        /// AuthorizationCheckStatus per care plan in input order. Each status combines those worker
        /// limits with the plan's hour-based authorizations for the weekly and monthly periods.
        /// </summary>
        public static List<AuthorizationCheckStatus> CalculateAuthorizationUtializationDetail(IDatabaseConnection database, MobileSupport enterprise, CurrentUser currentUser, ICarePlan[] carePlans)
        {
            var carePlanAuthStatusList = new List<AuthorizationCheckStatus>();
            int WorkWeekStartTime = 0; // Sunday at 12:00 AM
            Admission? admission = null;
            WorkerPayrollWorkWeek? workerPayrollWorkWeek = null;
            bool CDSAuthCalculated = false;
            decimal AllowedHoursWeekNonCDS = 0.0M;
            // Shared non-CDS daily limit, set alongside AllowedHoursWeekNonCDS and reused by every
            // non-CDS care plan.
            decimal AllowedHoursDay = 0.0M;
            decimal CurrentHoursWorkedWeek = 0.0m;
            decimal CurrentHoursWorkedDay = 0.0M;
            DayOfWeek WorkWeekStartDay = DayOfWeek.Sunday;
            bool IsCDS = false;

            // Same worker-wide logic as the client version, except that control then falls through
            // to the authorization pass instead of returning.
            if (enterprise.HourThresholdType == MobileSupport.HourThresholdTypes.AcrossAllProgramTypes)
            {
                WorkerPayrollWorkWeek[] workerPayrollWorkWeeks = WorkerPayrollWorkWeekFactory.GetForWorker(database, currentUser.EnterpriseUID, currentUser.WorkerUID);
                if (workerPayrollWorkWeeks.Length > 0)
                {
                    workerPayrollWorkWeek = workerPayrollWorkWeeks[0];
                    WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                    WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                    DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                    DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                    DateTime administrativeDayStart = DateTime.Today.AddMilliseconds(WorkWeekStartTime);
                    DateTime administrativeDayEnd = DateTime.Today.AddDays(+1);
                    CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, true);
                    CurrentHoursWorkedDay = VisitFactory.GetHoursWorked(database, administrativeDayStart, administrativeDayEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, true);
                    // Unlike the client version, every care plan is updated, not only those with
                    // one admission.
                    foreach (ICarePlan carePlan in carePlans)
                    {
                        carePlan.AllowedHoursDay = workerPayrollWorkWeek.MaximumHoursPerDay;
                        carePlan.AllowedHoursWeek = workerPayrollWorkWeek.MaximumHoursPerWeek;
                        carePlan.CurrentHoursWorkedDay = CurrentHoursWorkedDay;
                        carePlan.CurrentHoursWorkedWeek = CurrentHoursWorkedWeek;
                    }

                }
            }
            else
            {
                // Calculate Usage for each client being served.
                foreach (ICarePlan carePlan in carePlans)
                {
                    // Reset per care plan so that an admission or CDS flag from the previous plan
                    // cannot leak into this one.
                    admission = null;
                    IsCDS = false;
                    WorkWeekStartTime = 0; // Sunday at 12:00 AM
                    // An AdmissionUID of 0 takes the flag from the care plan itself. In that case
                    // admission stays null, and the client UID passed below becomes 0.
                    if (carePlan.AdmissionUID == 0)
                    {
                        IsCDS = carePlan.IsCDS;
                    }
                    else
                    {
                        // If the admission is not found, IsCDS stays false and the plan is treated
                        // as non-CDS.
                        admission = AdmissionFactory.GetForAdmissionUID(database, carePlan.AdmissionUID, currentUser.EnterpriseUID);
                        if (admission != null)
                        {
                            IsCDS = admission.IsCDS;
                        }
                    }

                    if (IsCDS)
                    {
                        // admission?.ClientUID ?? 0 yields 0 when the flag came from the care
                        // plan, so that lookup uses the same 0 client key as the non-CDS path.
                        workerPayrollWorkWeek = WorkerPayrollWorkWeekFactory.GetForWorkerAndClient(database,
                            currentUser.EnterpriseUID, currentUser.WorkerUID, admission?.ClientUID ?? 0);
                        // Without a record, both allowed values keep whatever the care plan
                        // already held.
                        if (workerPayrollWorkWeek != null)
                        {
                            carePlan.AllowedHoursWeek = workerPayrollWorkWeek.MaximumHoursPerWeek;
                            carePlan.AllowedHoursDay = workerPayrollWorkWeek.MaximumHoursPerDay;
                            int workWeekStartDay = workerPayrollWorkWeek.WorkWeekStartDay;
                            WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                            WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                            WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                        }
                        else
                        {
                            WorkWeekStartDay = DayOfWeek.Sunday;
                            WorkWeekStartTime = 0;
                        }
                        DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                        DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                        carePlan.CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, admission?.ClientUID ?? 0, true, false);
                        // Unlike the worker-wide mode, the day window here runs from midnight to
                        // midnight and ignores the work-week start time.
                        carePlan.CurrentHoursWorkedDay = VisitFactory.GetHoursWorked(database, DateTime.Today, DateTime.Today.AddDays(+1), currentUser.WorkerUID, currentUser.EnterpriseUID, admission?.ClientUID ?? 0, true, false);
                    }
                    else
                    {
                        //all non CDS clients
                        if (!CDSAuthCalculated)
                        {
                            // Same once-only guard as in the client version, now also covering the
                            // shared daily limit and daily total.
                            CDSAuthCalculated = true;
                            workerPayrollWorkWeek = WorkerPayrollWorkWeekFactory.GetForWorkerAndClient(database, currentUser.EnterpriseUID, currentUser.WorkerUID, 0);

                            if (workerPayrollWorkWeek != null)
                            {
                                AllowedHoursWeekNonCDS = workerPayrollWorkWeek.MaximumHoursPerWeek;
                                AllowedHoursDay = workerPayrollWorkWeek.MaximumHoursPerDay;
                                int workWeekStartDay = workerPayrollWorkWeek.WorkWeekStartDay;
                                WorkWeekStartTime = workerPayrollWorkWeek.WorkWeekStartTime;
                                WorkWeekStartDay = (DayOfWeek)workerPayrollWorkWeek.WorkWeekStartDay;
                            }
                            else
                            {
                                WorkWeekStartDay = DayOfWeek.Sunday;
                                WorkWeekStartTime = 0;
                            }
                            DateTime WorkWeekDateStart = DateUtil.GetWorkWeekStartDate(DateTime.Today, WorkWeekStartDay, WorkWeekStartTime);
                            DateTime WorkWeekDateEnd = WorkWeekDateStart.AddDays(7);
                            CurrentHoursWorkedWeek = VisitFactory.GetHoursWorked(database, WorkWeekDateStart, WorkWeekDateEnd, currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, false);
                            // Day total uses a midnight-to-midnight window and the same flags as
                            // the weekly non-CDS query above.
                            CurrentHoursWorkedDay = VisitFactory.GetHoursWorked(database, DateTime.Today, DateTime.Today.AddDays(+1), currentUser.WorkerUID, currentUser.EnterpriseUID, 0, false, false);
                        }

                        // Keep in scope for next iteration of the for loop
                        carePlan.AllowedHoursDay = AllowedHoursDay;
                        carePlan.AllowedHoursWeek = AllowedHoursWeekNonCDS;
                        carePlan.CurrentHoursWorkedWeek = CurrentHoursWorkedWeek;
                        carePlan.CurrentHoursWorkedDay = CurrentHoursWorkedDay;
                    }
                }
            }

            #region Process Authorizations

            // Declared outside the loop because TryGetValue writes into it. Each record either
            // reuses the found summary or replaces it with a new one.
            AuthorizationUtilizationSummary? authSummary = null;
            string key = null;

            // Loop thru the CarePlans and AccountingCategories
            foreach (ICarePlan carePlan in carePlans)
            {
                // A fresh dictionary per care plan, so summaries never merge across care plans,
                // even though the key still carries CarePlanUID.
                var dictionary = new Dictionary<string, AuthorizationUtilizationSummary>();
                // Loads the utilization records for the plan's admission as of now, keeping only
                // those whose ServiceUID is in the plan's service list.
                foreach (AuthorizationUtilization authorizationUtilization in AuthorizationUtilizationFactory.GetForAdmissionUID(database, carePlan.AdmissionUID, currentUser.EnterpriseUID, DateTime.Now).Where(x => carePlan.ServiceUIDs.Contains(x.ServiceUID)).ToArray())
                {
                    // Only records whose translated unit is HR are summed; records in other units
                    // add nothing to the status.
                    if (authorizationUtilization.TranslatedUnitOfMeasure == "HR")
                    {

                        // Records with the same time period fold into one summary. For example,
                        // two WK records of 10 and 15 allowed hours give one WK summary of 25 when
                        // no factor applies.
                        key = $"{carePlan.CarePlanUID}_{authorizationUtilization.TimePeriodDescription}";

                        // Find or Add an Authorization
                        if (dictionary.TryGetValue(key, out authSummary))
                        {
                            // With a positive WeeklyHoursFactor, weekly allowed hours are divided
                            // by the factor and rounded to two places. The balance is then
                            // recomputed as that figure minus actual hours, rather than taken from
                            // TranslatedBalanceHours. Example: 40 allowed, factor 4.33 and 3
                            // actual give 9.24 allowed and a 6.24 balance. A factor of 0 or less
                            // skips the division.
                            if (enterprise.WeeklyHoursFactor > 0.0M && authorizationUtilization.TimePeriodDescription == "WK")
                            {
                                authSummary.AllowedHours += Math.Round(authorizationUtilization.TranslatedAllowedHours / enterprise.WeeklyHoursFactor, 2, MidpointRounding.AwayFromZero);
                                authSummary.Balance += Math.Round(authorizationUtilization.TranslatedAllowedHours / enterprise.WeeklyHoursFactor, 2, MidpointRounding.AwayFromZero) - authorizationUtilization.TranslatedActualHours;
                            }
                            else
                            {
                                authSummary.AllowedHours += authorizationUtilization.TranslatedAllowedHours;
                                authSummary.Balance += authorizationUtilization.TranslatedBalanceHours;
                            }
                        }
                        else
                        {
                            // A new summary starts at zero, so the same += arithmetic as in the
                            // found case yields the first record's values.
                            authSummary = new AuthorizationUtilizationSummary();
                            authSummary.Key = key;
                            authSummary.CarePlanUID = carePlan.CarePlanUID;
                            authSummary.AdmissionType = carePlan.AdmissionTypeAbbreviation;
                            authSummary.TimePeriod = authorizationUtilization.TimePeriodDescription;
                            authSummary.UnitOfMeasure = authorizationUtilization.TranslatedUnitOfMeasure;
                            if (enterprise.WeeklyHoursFactor > 0.0M && authorizationUtilization.TimePeriodDescription == "WK")
                            {
                                authSummary.AllowedHours += Math.Round(authorizationUtilization.TranslatedAllowedHours / enterprise.WeeklyHoursFactor, 2, MidpointRounding.AwayFromZero);
                                authSummary.Balance += Math.Round(authorizationUtilization.TranslatedAllowedHours / enterprise.WeeklyHoursFactor, 2, MidpointRounding.AwayFromZero) - authorizationUtilization.TranslatedActualHours;
                            }
                            else
                            {
                                authSummary.AllowedHours += authorizationUtilization.TranslatedAllowedHours;
                                authSummary.Balance += authorizationUtilization.TranslatedBalanceHours;
                            }
                            dictionary.Add(key, authSummary);
                        }
                    }
                }
                // Worker limits and worked hours are read from the care plan fields set in the
                // first pass, so that pass must run before this one.
                AuthorizationCheckStatus status = new AuthorizationCheckStatus();
                status.Summaries = dictionary.Values.ToList();
                status.DailyWorkerHoursAvailable = carePlan.AllowedHoursDay;
                status.DailyWorkerHoursUsed = carePlan.CurrentHoursWorkedDay;
                status.WeeklyWorkerHoursAvailable = carePlan.AllowedHoursWeek;
                status.WeeklyWorkerHoursUsed = carePlan.CurrentHoursWorkedWeek;

                // Only WK and MO summaries fill the dedicated fields; other periods appear only in
                // Summaries. When a period has no summary, its fields keep their defaults.
                foreach (AuthorizationUtilizationSummary summary in dictionary.Values)
                {
                    switch (summary.TimePeriod)
                    {
                        case "WK":
                            status.WeeklyAuthHoursAvailable = summary.AllowedHours;
                            status.WeeklyAuthHoursBalance = summary.Balance;
                            break;
                        case "MO":
                            status.MonthlyAuthHoursAvailable = summary.AllowedHours;
                            status.MonthlyAuthHoursBalance = summary.Balance;
                            break;
                    }
                }

                status.CarePlan = carePlan;

                carePlanAuthStatusList.Add(status);
            }

            #endregion
            // The list has one entry per care plan, in carePlans order, even when no authorization
            // records match.
            return carePlanAuthStatusList;
        }

        /// <summary>
        /// Passes every argument straight through to CalculateAuthorizationUtializationDetail, so
        /// both names give the same result.
        /// </summary>
        public static List<AuthorizationCheckStatus> CalculateAuthorizationUtialization(IDatabaseConnection database, MobileSupport enterprise, CurrentUser currentUser, ICarePlan[] carePlans)
        {
            return CalculateAuthorizationUtializationDetail(database, enterprise, currentUser, carePlans);
        }
    }

    /// <summary>
    /// Pairs a client with a care plan and a utilization record. Utilization has no access
    /// modifier, so it is private to this class.
    /// </summary>
    public class AuthorizationUtilizationDetail
    {
        public Client Client { get; set; }
        public ICarePlan CarePlan { get; set; }
        AuthorizationUtilization Utilization { get; set; }
    }
}
