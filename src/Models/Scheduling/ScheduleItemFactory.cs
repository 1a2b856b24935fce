/*
 * Reads, saves and prunes ScheduleItem rows in the local SQLite store through the passed
 * IDatabaseConnection. The class keeps no state of its own. All methods except
 * GetForScheduleItemUID catch failures, track them through ExceptionHandler, and return an empty
 * list, null or nothing instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class ScheduleItemFactory
    {
        public static List<ScheduleItem> GetWorkerSchedule(IDatabaseConnection database, int workerUID, int enterpriseUID, DateTime startDate, DateTime endDate)
        {
            List<ScheduleItem> objects = new List<ScheduleItem>();

            try
            {
                // Worker, enterprise and the half-open range from startDate up to but excluding
                // endDate are filtered in SQL. ToArray then materializes the rows, so the Deleted
                // filter and the ordering by StartDate, then ClientName, run in memory.
                foreach (ScheduleItem o in database.Connection.Table<ScheduleItem>().Where(x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.StartDate >= startDate && x.StartDate < endDate).ToArray().Where(x => x.ScheduleStatus != ScheduleItem.ScheduleStatuses.Deleted).OrderBy(x => x.StartDate).ThenBy(x => x.ClientName))
                {
                    objects.Add(o);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.TrackError(e);
            }

            return objects;
        }

        public static ScheduleItem GetForScheduleItemID(IDatabaseConnection database, Guid id)
        {
            ScheduleItem scheduleItem = null;

            try
            {
                scheduleItem = database.Connection.Get<ScheduleItem>(id);
            }
            catch
            {
            }

            return scheduleItem;
        }

        public static ScheduleItem GetForScheduleItemUID(IDatabaseConnection database, int enterpriseUID, long scheduleItemUID)
        {
            // Returns the first match or null; unlike the other methods here, it lets exceptions
            // propagate.
            return database.Connection.Table<ScheduleItem>().Where(si => si.ScheduleItemUID == scheduleItemUID && si.EnterpriseUID == enterpriseUID).FirstOrDefault();
        }

        public static void Save(IDatabaseConnection database, ScheduleItem scheduleItem)
        {
            try
            {
                // Update changes only an existing row with this primary key; an item that was
                // never inserted is not added.
                database.Connection.Update(scheduleItem);
            }
            catch (Exception e)
            {
                ExceptionHandler.TrackError(e);
            }
        }

        /// <summary>
        /// Always returns a new empty list, whether or not the table was emptied.
        /// </summary>
        public static List<ScheduleItem> DeleteAll(IDatabaseConnection database)
        {
            var objects = new List<ScheduleItem>();

            try
            {
                database.Connection.DeleteAll<ScheduleItem>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return objects;
        }

        public static void DeleteOlderThanOneMonth(IDatabaseConnection database)
        {
            var objects = new List<ScheduleItem>();

            try
            {
                // The cutoff is midnight today minus one calendar month. AddMonths clamps to the
                // last valid day, so the 31st maps back to the last day of a shorter month.
                var dt = DateTime.Today.AddMonths(-1);

                foreach (var scheduleItem in database.Connection.Table<ScheduleItem>().Where(x => x.StartDate < dt))
                {
                    objects.Add(scheduleItem);
                }

                // Rows are collected first, so the deletes do not run while the query is still
                // being read.
                foreach (var scheduleItem in objects)
                {
                    database.Connection.Delete(scheduleItem);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }
    }
}
