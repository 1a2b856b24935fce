/*
 * Queries and persists Visit rows in the local SQLite database for one worker and enterprise:
 * recent and current visits, visits awaiting sync or completion, and a payable-hours total.
 * GetHoursWorked combines Visit rows with VisitDetailFactory details, preferring detail lines when
 * a completed visit has them. Insert and Update write the visit first and then its task codes and
 * group clients with the visit's Id as their VisitID. Most readers trap errors through
 * ExceptionHandler and return empty results; Insert, Update and Delete let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Common;
using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitFactory
    {
        /// <summary>
        /// sqlite-net's Get throws when no row has this key, so both a missing visit and any other
        /// failure come back as null.
        /// </summary>
        public static Visit GetVisitForTransactionID(IDatabaseConnection database, Guid transactionID)
        {
            try
            {
                return database.Connection.Get<Visit>(transactionID);
            }
            catch {
                return null;
            }
        }

        public static List<Visit> GetMostRecentVisits(IDatabaseConnection database, int workerUID, int enterpriseUID, int count)
        {
            List<Visit> visits = new List<Visit>();

            try
            {
                // The window is the last 24 hours in UTC, compared as raw ticks because
                // StartTimeUTC is a tick count; for example, a visit started 30 hours ago is
                // excluded.
                var dt = DateTime.UtcNow;
                dt = dt.AddDays(-1);

                long fromTime = dt.Ticks;

                // The filter runs as SQL, but ToList comes before OrderByDescending, so the
                // SortDate ordering happens in memory, newest first.
                foreach (Visit v in database.Connection.Table<Visit>()
                                                    .Where(x => x.WorkerUID == workerUID
                                                    && x.EnterpriseUID == enterpriseUID
                                                    && x.StartTimeUTC >= fromTime)
                                                    .ToList().OrderByDescending(x => x.SortDate))
                {
                    // Cancelled, loading and other states are skipped, so the result holds only
                    // visits that have started, are ending, await a signature or are complete.
                    switch (v.EVVState)
                    {

                        case Visit.EVVStates.Started:
                        case Visit.EVVStates.Ending:
                        case Visit.EVVStates.PendingClientSignature:
                        case Visit.EVVStates.PendingWorkerSignature:
                        case Visit.EVVStates.Completed:
                            visits.Add(v);
                            break;
                    }

                    // Stops once the requested number is collected, so with count 3 the three
                    // newest qualifying visits are returned.
                    if (visits.Count >= count)
                    {
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visits;
        }

        public static Visit GetCurrentVisit(IDatabaseConnection database, int workerUID, int enterpriseUID, bool includePendingSignature)
        {
            Visit visit = null;

            try
            {
                var dt = DateTime.UtcNow;
                dt = dt.AddDays(-1);

                long fromTime = dt.Ticks;

                foreach (Visit v in database.Connection.Table<Visit>()
                                                    .Where(x => x.WorkerUID == workerUID
                                                    && x.EnterpriseUID == enterpriseUID
                                                    && x.StartTimeUTC >= fromTime)
                                                    .ToList().OrderByDescending(x => x.SortDate))
                {
                    // Visits are scanned newest first, and the first Started or Ending visit wins;
                    // a visit pending client or worker signature counts only when
                    // includePendingSignature is true. If nothing qualifies, the result is null.
                    switch (v.EVVState)
                    {

                        case Visit.EVVStates.Started:
                        case Visit.EVVStates.Ending:
                            visit = v;
                            break;

                        case Visit.EVVStates.PendingClientSignature:
                        case Visit.EVVStates.PendingWorkerSignature:
                          if (includePendingSignature)
                          {
                              visit = v;
                          }
                          break;
                    }

                    if (visit != null)
                    {
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visit;
        }

        public static List<Visit> GetPendingSync(IDatabaseConnection database, int workerUID, int enterpriseUID)
        {
            List<Visit> visits = new List<Visit>();

            try
            {
                // A workerUID of zero or less drops the worker filter and returns every unsynced
                // visit in the enterprise; a visit is unsynced while SyncVersion is below
                // CurrentVersion.
                if (workerUID > 0)
                {
                    foreach (Visit v in database.Connection.Table<Visit>().Where(x => (x.SyncVersion < x.CurrentVersion) && (x.WorkerUID == workerUID) && (x.EnterpriseUID == enterpriseUID)))
                    {
                        visits.Add(v);
                    }
                }
                else
                {
                    foreach (Visit v in database.Connection.Table<Visit>().Where(x => (x.SyncVersion < x.CurrentVersion) && (x.EnterpriseUID == enterpriseUID)))
                    {
                        visits.Add(v);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visits;
        }

        public static List<Visit> GetIncomplete(IDatabaseConnection database, int workerUID, int enterpriseUID)
        {
            List<Visit> visits = new List<Visit>();

            try
            {
                // First pass: visits with no end time (EndTimeUTC 0) that are not Cancelled, NoEVV
                // or Loading.
                foreach (Visit v in database.Connection.Table<Visit>().Where(x => x.EndTimeUTC == 0 && x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.EVVState != Visit.EVVStates.Cancelled && x.EVVState != Visit.EVVStates.NoEVV && x.EVVState != Visit.EVVStates.Loading))
                {
                    visits.Add(v);
                }

                // Second pass: ended visits still waiting for a signature; EndTimeUTC > 0 here
                // versus 0 above keeps the two passes from returning the same visit twice.
                foreach (Visit v in database.Connection.Table<Visit>().Where(x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.EndTimeUTC > 0 && (x.EVVState == Visit.EVVStates.PendingClientSignature || x.EVVState == Visit.EVVStates.PendingWorkerSignature)))
                {
                    visits.Add(v);
                }

                // If either query throws, this sort is skipped and the partly filled list is
                // returned as gathered.
                visits = visits.OrderByDescending(x => x.StartTimeUTC).ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visits;
        }

        public static List<Visit> GetAll(IDatabaseConnection database, int workerUID, DateTime startDate, int enterpriseUID)
        {
            List<Visit> visits = new List<Visit>();

            try
            {
                // Only visits starting on or after startDate are read, then ordered by SortDate
                // descending in memory.
                foreach (Visit v in database.Connection.Table<Visit>().Where(x => x.WorkerUID == workerUID && x.VisitStart >= startDate && x.EnterpriseUID == enterpriseUID).ToList().OrderByDescending(x => x.SortDate))
                {
                    visits.Add(v);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visits;
        }

        public static List<Visit> GetAll(IDatabaseConnection database)
        {
            List<Visit> visits = new List<Visit>();

            try
            {
                visits = database.Connection.Table<Visit>().ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return visits;
        }

        /// <summary>
        /// Sums hours within the startDate–endDate window for the chosen visits, skipping cancelled
        /// visits and visits without an effective start. A completed visit contributes its payable,
        /// active detail lines, or its own effective span when it has no details. A visit with no
        /// effective end contributes time up to now only if it began less than 26 hours ago. Query
        /// errors here are not caught.
        /// </summary>
        public static decimal GetHoursWorked(IDatabaseConnection database, DateTime startDate, DateTime endDate, int workerUID, int enterpriseUID, int clientUID, bool isCDS, bool acrossAllPrograms)
        {
            decimal hoursWorked = 0;

            Expression<Func<Visit, bool>> expression;
            // acrossAllPrograms ignores both isCDS and clientUID; otherwise CDS visits are limited
            // to this client, and non-CDS visits are taken for any client.
            if (acrossAllPrograms)
            {
                expression = x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.VisitStart < endDate;
            }
            else if (isCDS)
            {
                expression = x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.VisitStart < endDate && x.IsCDS && x.ClientUID == clientUID;
            }
            else 
            {
                expression = x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.VisitStart < endDate && !x.IsCDS;
            }

            foreach (Visit v in database.Connection.Table<Visit>().Where(expression).ToList())
            {
                // Cancelled and never-started visits add nothing.
                if (v.EVVState == Visit.EVVStates.Cancelled)
                {
                    continue;
                }

                if (v.EffectiveVisitStart == null)
                {
                    continue;
                }

                if (v.EffectiveVisitEnd != null)
                {
                    // Visits that have ended but carry a status other than these four completed
                    // statuses add no hours.
                    switch (v.VisitStatus)
                    {
                        case Visit.STATUS_COMPLETE_PAYABLE:
                        case Visit.STATUS_COMPLETE_NONPAYABLE:
                        case Visit.STATUS_COMPLETE_PAYABLE_NOT_BILLABLE:
                        case Visit.STATUS_COMPLETE_NONPAYABLE_NOT_BILLABLE:
                            {
                                List<VisitDetail> details = VisitDetailFactory.GetForTransactionID(database, enterpriseUID, v.Id);

                                // Per-detail time is preferred: only active, payable details
                                // count, and detail time outside the window is discarded when the
                                // intersection is not valid.
                                if (details?.Count > 0)
                                {
                                    foreach (VisitDetail detail in details)
                                    {
                                        if (detail.Status == ActiveStatus.Active && detail.IsPayable)
                                        {
                                            if (detail.StartTime != null && detail.EndTime != null)
                                            {
                                                DateRange dr = DateUtil.DateIntersection(startDate, endDate, (DateTime)detail.StartTime, (DateTime)detail.EndTime);
                                                if (!dr.IsValid(true))
                                                {
                                                    continue;
                                                }
                                                hoursWorked += dr.Hours; 
                                            }
                                            else
                                            {
                                                // A detail without both a start and an end time adds
                                                // its Quantity directly as hours, without clipping
                                                // to the window.
                                                hoursWorked += detail.Quantity;                                                
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no detail rows, the visit's own effective span clipped
                                    // to the window is used; the DateTime.Now fallback cannot
                                    // apply here, since this branch needs EffectiveVisitEnd.
                                    DateRange dr = DateUtil.DateIntersection(startDate, endDate, (DateTime)v.EffectiveVisitStart, v.EffectiveVisitEnd ?? DateTime.Now);
                                    if (dr.IsValid(true))
                                    {
                                        hoursWorked += dr.Hours;
                                    }
                                }
                            }

                            break;
                    }
                }
                else if (((DateTime)v.EffectiveVisitStart).AddHours(26) > DateTime.Now)
                {
                    // An open visit counts from its start to now only if it began within the last
                    // 26 hours; for example, one started 25 hours ago is counted, but one started
                    // 30 hours ago is treated as abandoned and ignored.
                    DateRange dr = DateUtil.DateIntersection(startDate, endDate, (DateTime)v.EffectiveVisitStart, DateTime.Now);
                    if (dr.IsValid(true))
                    {
                        hoursWorked += dr.Hours;
                    }
                }
            }

            // The total is rounded to two decimals with midpoints away from zero, so 7.125 becomes
            // 7.13.
            return Math.Round(hoursWorked, 2, MidpointRounding.AwayFromZero);
        }

        public static void DeleteOlderThanOneMonth(IDatabaseConnection database)
        {
            try
            {
                // The cutoff is 31 days before local midnight today, compared against VisitStart.
                DateTime deleteThreshold = DateTime.Today.AddDays(-31);
                List<Visit> itemsToDelete = new List<Visit>();
                foreach (Visit v in database.Connection.Table<Visit>().Where(x => x.VisitStart < deleteThreshold))
                {
                    itemsToDelete.Add(v);
                }
                foreach (Visit v in itemsToDelete)
                {
                    database.Connection.Delete(v);
                }

                // Old group client and task rows are pruned after the visits; an exception
                // anywhere is swallowed, leaving earlier deletions in place.
                VisitGroupClientFactory.DeleteOldRecords(database);
                VisitTaskFactory.DeleteOldRecords(database);
               
            }
            catch { }
        }

        public static void Insert(IDatabaseConnection database, Visit visit)
        {
            // The Id is assigned before the insert so that the task codes and group clients
            // written next can carry it as their VisitID.
            if (visit.Id == Guid.Empty)
            {
                visit.Id = Guid.NewGuid();                
            }

            database.Connection.Insert(visit);

            // Children are written only when the visit reports it has task codes or group clients.
            if (visit.HasTaskCodes())
            {
                foreach (VisitTask tc in visit.TaskCodes)
                {
                    tc.VisitID = visit.Id;
                    VisitTaskFactory.InsertOrUpdate(database, tc);
                }
            }

            if (visit.HasGroupClients())
            {
                foreach (VisitGroupClient client in visit.GroupClients!)
                {
                    client.VisitID = visit.Id;
                    VisitGroupClientFactory.Insert(database, client);
                }
            }
        }

        public static void UpdateSignature(IDatabaseConnection database, Visit visit)
        {
            try
            {
                // Writes only the visit row; task codes and group clients are not touched, and
                // failures are tracked instead of thrown.
                database.Connection.Update(visit);
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        public static void Update(IDatabaseConnection database, Visit visit)
        {
            // A visit that was never saved (empty Id) is routed to Insert, so Update works for
            // both new and existing visits.
            if (visit.Id == Guid.Empty)
            {
                Insert(database, visit);
                return;
            }

            database.Connection.Update(visit);
            
            if (visit.HasTaskCodes())
            {
                // Score tasks are excluded from saving on update, though Insert writes them.
                foreach (VisitTask tc in visit.TaskCodes.Where(tc => !tc.IsScore))
                {
                    tc.VisitID = visit.Id;
                    VisitTaskFactory.InsertOrUpdate(database, tc);
                }
            }

            if (visit.HasGroupClients())
            {
                // Group clients are updated in place; their VisitID is not reassigned here, unlike
                // in Insert.
                foreach (VisitGroupClient client in visit.GroupClients!)
                {
                    VisitGroupClientFactory.Update(database, client, false);
                }
            }
        }

        public static void Delete(IDatabaseConnection database, Visit visit)
        {
            // Task rows come from visit.TaskCodes and are deleted before the visit row itself.
            foreach (VisitTask tc in visit.TaskCodes)
            {
                database.Connection.Delete(tc);
            }
            database.Connection.Delete(visit);
        }
    }
}
